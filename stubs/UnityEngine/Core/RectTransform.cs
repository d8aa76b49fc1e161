// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot and size kept; rect and anchoredPosition computed.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        internal RectTransform() { }

        /// <summary>
        /// No anchorMin or anchorMax property sets these, unlike Unity, so anchors stay at the
        /// parent's centre and rect size always equals sizeDelta.
        /// </summary>
        Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f);
        Vector2 pivotField = new Vector2(0.5f, 0.5f), sizeDeltaField = new Vector2(100f, 100f);

        public Vector2 pivot { get => pivotField; set { pivotField = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => sizeDeltaField; set { sizeDeltaField = value; hasChanged = true; } }

        Rect ParentRect => parentField is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        // The point in the parent that anchoredPosition is measured from: the anchors' pivot-weighted point.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                float ax = anchorMinField.x + (anchorMaxField.x - anchorMinField.x) * pivotField.x;
                float ay = anchorMinField.y + (anchorMaxField.y - anchorMinField.y) * pivotField.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference; var p = localPosition; return new Vector2(p.x - r.x, p.y - r.y); }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = sizeDeltaField.x + (anchorMaxField.x - anchorMinField.x) * pr.width;
                float h = sizeDeltaField.y + (anchorMaxField.y - anchorMinField.y) * pr.height;
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            if (axis == Axis.Horizontal)
                sizeDelta = new Vector2(size - (anchorMaxField.x - anchorMinField.x) * pr.width, sizeDeltaField.y);
            else
                sizeDelta = new Vector2(sizeDeltaField.x, size - (anchorMaxField.y - anchorMinField.y) * pr.height);
        }
        // Bottom-left, top-left, top-right, bottom-right of rect, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null or short array throws here; Unity logs an error and returns instead.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
