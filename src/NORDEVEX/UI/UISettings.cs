/*
 * Root of the settings screen: it shows and hides itself and reports whether it is active. The
 * back button goes through a hover-feedback component, which is handed the request to hide
 * settings on the game manager. It also holds a shared helper that setting rows use to disable
 * arrow buttons at the ends of their lists.
 */
using UnityEngine;
using UnityEngine.UI;


namespace NORDEVEX.UI
{
    public class UISettings : UIScreenBase
    {
        [SerializeField]
        Button btnBack;

        UISettingsHoverButtonBack _hoverButtonBack;
        public UISettingsHoverButtonBack HoverButtonBack 
        {
            get
            {
                if (_hoverButtonBack == null)
                {
                    // Fetched from btnBack on first access and reused after that.
                    _hoverButtonBack = btnBack.GetComponent<UISettingsHoverButtonBack>();
                }
                return _hoverButtonBack;
            } 
        }
        public static void SetVisibleButton(int currentNumber, int maxNumber, Button left, Button right)
        {
            // Example: with 3 items, index 0 disables left and index 2 disables right; with 1 item
            // both are disabled.
            left.interactable = currentNumber != 0;
            right.interactable = currentNumber != maxNumber - 1;
        }

        void Start()
        {
            btnBack.onClick.AddListener(() =>
            {
                // Hiding is passed to OnFeedback as a callback instead of being run directly in
                // the click handler.
                HoverButtonBack.OnFeedback(() => { TAGameManager.Instance.HideUISettings(); });
            });
        }

        public void HideSelf()
        {
            gameObject.SetActive(false);
        }

        public void ShowSelf()
        {
            gameObject.SetActive(true);
        }

        public bool IsShown()
        {
            return gameObject.activeSelf;
        }

    }
}
