/*
 * Base class for popup windows. Show fills in the text and avatar, activates the window and its
 * background, and calls a ShowAnimation step that subclasses provide. Hide reverses the
 * visibility, clears the popup manager's showing flag and drops the UI selection. The manager is
 * resolved in Awake, so Awake must run before Hide. Confirm, cancel and fade behavior are empty
 * virtual members for subclasses to fill in.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using VContainer;

namespace NORDEVEX
{
    public class PopupWindowBase : MonoBehaviour, IPopupWindow, IConfirmWindow
    {
        [Header("Base Properties")]
        [SerializeField] protected Button B_cancel;
        [SerializeField] protected TextMeshProUGUI onlyMessageText;
        [SerializeField] protected RectTransform titleHolder;
        [SerializeField] protected TextMeshProUGUI titleText;
        [SerializeField] protected TextMeshProUGUI messageText;
        [SerializeField] protected Image avatar;
        [SerializeField] protected RectTransform main;
        [SerializeField] protected Image BG;
        [SerializeField] protected PopupType type;
        [SerializeField] protected float statScale = 0.3f;
        [SerializeField] protected float durationAnim = 0.3f;
        [SerializeField] protected float durationFade = 0.3f;
        private IPopUpManager popUpManager;
        

        public PopupType Type => type;

        protected void Awake()
        {
            popUpManager = CoreLifetimeScope.SharedContainer.Resolve<IPopUpManager>();
        }

        public virtual void Hide()
        {
            if (BG != null)
            {
                BG.gameObject.SetActive(false);
            }

            popUpManager.IsShowing = false;
            gameObject.SetActive(false);
            EventSystem.current.SetSelectedGameObject(null);
        }

        public virtual PopupWindowBase Show(string message = "", string title = null, Sprite avatar = null, Action OnClickPopup = null)
        {
            // A null title switches to the single-message layout; an empty string still uses the
            // title layout, just with an empty title.
            titleHolder.gameObject.SetActive(title != null);
            onlyMessageText.gameObject.SetActive(title == null);
            // Alpha is reset to 1 on every show, so the window starts fully opaque whatever value
            // the CanvasGroup held.
            main.GetComponent<CanvasGroup>().alpha = 1.0f;
            gameObject.SetActive(true);
            ShowAnimation();

            // A null avatar keeps the sprite the image already shows.
            if (avatar != null)
            {
                this.avatar.sprite = avatar;
            }

            if (BG != null)
            {
                BG.gameObject.SetActive(true);
            }

            if (title != null)
            {
                titleText.text = title;
                messageText.text = message;
            }
            else
            {
                onlyMessageText.text = message;
            }

            // Returns itself so callers can chain further setup on the shown window.
            return this;
        }

        protected virtual void OnDisable()
        {
            // Every listener on the cancel button is dropped whenever the window is disabled, so
            // listeners have to be added again for each show.
            B_cancel.onClick.RemoveAllListeners();
        }

        public virtual void GetEvent(Action OnConfirm, Action OnCancel)
        {
        }

        protected virtual void ShowAnimation()
        {
        }

        protected virtual void Fade()
        {
        }

        public virtual void Cancel()
        {
        }
    }
}
