using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Tracks whether the pointer is over this element and tells listeners when it enters and
    /// leaves. Controller navigation sets IsHover directly to show the same highlight.
    /// </summary>
    public class UIHandlePointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject highlight;

        private bool _isHover;

        public event Action OnEnter;
        public event Action OnExit;

        public bool IsHover
        {
            get => _isHover;
            set
            {
                _isHover = value;
                if (highlight != null) highlight.SetActive(value);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHover = true;
            OnEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHover = false;
            OnExit?.Invoke();
        }

        private void OnDisable()
        {
            if (_isHover) IsHover = false;
        }
    }
}
