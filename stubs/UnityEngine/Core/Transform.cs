// Stand-in for UnityEngine.Transform (Unity engine): hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;

        // Hierarchy
        public Transform parent { get => parentField; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentField)) return;
            for (var t = p; t != null; t = t.parentField)
                if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: a transform can't be parented to its own child"); return; }
            Vector3 pos = position, scl = lossyScale;
            Quaternion rot = rotation;
            Detach();
            parentField = p;
            if (p != null) p.children.Add(this);
            else if (go.inScene) Host.AddRoot(go);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scl.x, ps.x), Div(scl.y, ps.y), Div(scl.z, ps.z));
            }
            hasChanged = true;
            Host.Refresh(go);
        }
        internal void Detach()
        {
            if (parentField != null) parentField.children.Remove(this);
            else Host.RemoveRoot(go);
            parentField = null;
        }
        internal void ReplaceWith(Transform t)
        {
            t.parentField = parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (var c in children) c.parentField = t;
            children.Clear();
        }
        internal void CopyFrom(Transform t) { localPos = t.localPos; localRot = t.localRot; localScl = t.localScl; }

        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                var next = part == ".." ? t.parentField : t.children.Find(c => c.name == part);
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentField) if (ReferenceEquals(t, p)) return true;
            return false;
        }

        List<Transform> Siblings => parentField != null ? parentField.children : null;
        public int GetSiblingIndex() => Siblings != null ? Siblings.IndexOf(this) : Host.RootIndex(go);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) { Host.SetRootIndex(go, index); return; }
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive = true)
        {
            if (!includeInactive && !go.activeSelfField) yield break;
            yield return go;
            foreach (var c in children.ToArray())
                foreach (var g in c.SelfAndDescendants(includeInactive)) yield return g;
        }

        // Local values
        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        // World values
        public Vector3 position
        {
            get => parentField != null ? parentField.TransformPoint(localPos) : localPos;
            set => localPosition = parentField != null ? parentField.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentField != null ? parentField.rotation * localRot : localRot;
            set => localRotation = parentField != null ? Quaternion.Inverse(parentField.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplied axis by axis, ignoring rotations, while Unity derives lossyScale from the
        /// world matrix. For example, a child turned 90° about z under a parent scaled (2, 1, 1)
        /// gives (2, 1, 1) here but about (1, 2, 1) in Unity.
        /// </summary>
        public Vector3 lossyScale => parentField != null ? Vector3.Scale(parentField.lossyScale, localScl) : localScl;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentField != null ? parentField.localToWorldMatrix * m : m;
            }
        }

        // Conversions between local and world space
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        static Vector3 Unscale(Vector3 v, Vector3 s) => new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentField != null ? parentField.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentField != null ? parentField.InverseTransformPoint(p) : p;
            return Unscale(Quaternion.Inverse(localRot) * (v - localPos), localScl);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v)
        {
            var r = localRot * Vector3.Scale(localScl, v);
            return parentField != null ? parentField.TransformVector(r) : r;
        }

        // Movement
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }
}
