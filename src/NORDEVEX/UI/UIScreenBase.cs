using System;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A full screen that ScreenManager (or its owner) shows and hides; subclasses hook OnShow and
    /// OnHide for the work that goes with each.
    /// </summary>
    public class UIScreenBase : MonoBehaviour
    {
        [SerializeField] private ScreenID screenID;

        public ScreenID ScreenID => screenID;

        public event Action OnShow;
        public event Action OnHide;

        public virtual void Show()
        {
            gameObject.SetActive(true);
            OnShow?.Invoke();
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
            OnHide?.Invoke();
        }
    }
}
