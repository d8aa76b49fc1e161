// Stand-in for UnityEngine.GameObject (Unity engine): components, hierarchy activation, tags, layers, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool inScene;          // false for assets made by the Resources loader
        internal bool activeNotified;   // the activeInHierarchy state that messages were last sent for
        Transform transformField;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
            : this(name, true, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            Host.AddRoot(this);
            activeNotified = true;
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool inScene, bool rect)
        {
            objectName = name ?? "";
            this.inScene = inScene;
            transformField = rect ? new RectTransform() : new Transform();
            transformField.go = this;
            components.Add(transformField);
        }

        public Transform transform => transformField;
        internal void ReplaceTransform(Transform t)
        {
            var old = transformField;
            t.go = this;
            t.CopyFrom(old);
            old.ReplaceWith(t);
            components[components.IndexOf(old)] = t;
            transformField = t;
        }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted and CompareTag only compares strings; Unity rejects a tag that is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => inScene ? SceneManager.GetActiveScene() : default;
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformField; t != null; t = t.parentField)
                    if (!t.go.activeSelfField) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Host.Refresh(this);
        }

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                if (!(transformField is RectTransform)) ReplaceTransform(new RectTransform());
                return transformField;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return transformField;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (inScene && activeNotified) Host.Wake(new List<Component> { c });
            return c;
        }

        internal IEnumerable<Component> Live(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Live(type).FirstOrDefault();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => Live(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live(typeof(T)).Cast<T>()); }
        public Component[] GetComponents(Type type) => Live(type).ToArray();

        IEnumerable<GameObject> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var go in transformField.SelfAndDescendants(includeInactive)) yield return go;
        }
        IEnumerable<GameObject> Above(bool includeInactive)
        {
            for (var t = transformField; t != null; t = t.parentField)
                if (includeInactive || t.go.activeInHierarchy) yield return t.go;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        // The object the call is made on is searched whatever its state; its children only when active.
        public Component GetComponentInChildren(Type type, bool includeInactive)
            => Live(type).FirstOrDefault() ?? Below(includeInactive).SelectMany(g => g.Live(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Below(includeInactive).SelectMany(g => g.Live(typeof(T))).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
            => Below(includeInactive).SelectMany(g => g.Live(type)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
            => Above(includeInactive).SelectMany(g => g.Live(type)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
            => Above(includeInactive).SelectMany(g => g.Live(typeof(T))).Cast<T>().ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
            => Above(includeInactive).SelectMany(g => g.Live(type)).ToArray();

        // Finding: active scene objects only, by name or by path "A/B".
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Host.SceneRoots)
                {
                    if (root.destroyed || root.name != parts[0]) continue;
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var root in Host.SceneRoots)
                foreach (var go in root.transform.SelfAndDescendants(false))
                    if (!go.destroyed && go.name == name) return go;
            return null;
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Only a Cube gets a BoxCollider here and every other shape a MeshCollider; Unity
            // gives a Sphere a SphereCollider and a Capsule or Cylinder a CapsuleCollider.
            var go = new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
            go.AddComponent(type == PrimitiveType.Cube ? typeof(BoxCollider) : typeof(MeshCollider));
            return go;
        }
    }
}
