using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Keeps the unlocked part of a growing grid centred: after a cell unlocks the grid's
    /// container slides so the unlocked cells stay centred where they were first laid out.
    /// </summary>
    public class InventoryExpansionBehavior : MonoBehaviour
    {
        [SerializeField] private InventoryGrid inventoryGrid;
        [SerializeField] private Transform layoutTarget;
        [SerializeField] private float duration = 0.3f;
        [SerializeField] private Ease ease = Ease.OutCubic;

        private Vector3 _basePosition;
        private Vector3 _baseCenter;
        private bool _hasBasePosition;
        private Tween _tween;

        private Transform Target => layoutTarget != null ? layoutTarget : inventoryGrid.transform;

        /// <summary>
        /// Slides to the new layout, then runs onCellUnlockCallback.
        /// </summary>
        public void Expand(Action onCellUnlockCallback)
        {
            _tween?.Kill();
            _tween = Target.DOLocalMove(GetLayoutPosition(), duration).SetEase(ease)
                .OnComplete(() => onCellUnlockCallback?.Invoke());
        }

        public void UpdateLayout()
        {
            _tween?.Kill();
            Target.localPosition = GetLayoutPosition();
        }

        private Vector3 GetLayoutPosition()
        {
            var grid = inventoryGrid.Grid;
            var min = new Vector2Int(int.MaxValue, int.MaxValue);
            var max = new Vector2Int(int.MinValue, int.MinValue);
            foreach (var cell in grid.AllCells())
            {
                if (grid[cell].IsLocked) continue;
                min = Vector2Int.Min(min, cell);
                max = Vector2Int.Max(max, cell);
            }

            if (min.x > max.x) return Target.localPosition;

            var center = (inventoryGrid.GetRelativePosition(min.x, min.y) +
                          inventoryGrid.GetRelativePosition(max.x + 1, max.y + 1)) / 2f;
            // The first layout is taken as centred; later ones move by how far the centre of the
            // unlocked cells has moved since.
            if (!_hasBasePosition)
            {
                _basePosition = Target.localPosition;
                _baseCenter = center;
                _hasBasePosition = true;
            }

            return _basePosition - Vector3.Scale(center - _baseCenter, Target.localScale);
        }

        private void OnDestroy()
        {
            _tween?.Kill();
        }
    }
}
