/*
 * Runs one main-menu button. Pointer enter and move pass it to
 * UIMainMenuScreenMovement.SetButtonSelected, and ShowHover shows or hides its arrow while a
 * DOTween tween slides the hover graphic sideways. Awake caches the Button and adds the click
 * sound, and OnEnable caches the scale feedback, so EmitOnclick and PlayFeedbacks rely on both
 * having run. StopTweenArrow and PlayTweenArrow switch selection, the click sound and the arrow
 * animation off and on together.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MoreMountains.Feedbacks;
using VContainer;
using NORDEVEX;

namespace NORDEVEX.UI
{
    public class UIMainScreenButton : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler
    {
        [SerializeField] UIMainScreenButtonType buttonType;
        [SerializeField] private MMFeedbacks feedbacks;
        [SerializeField] private RectTransform hover;
        [SerializeField] private GameObject arrow;
        [SerializeField] private DOTweenAnimation tween;
        [SerializeField] private Ease hoverEase = Ease.Linear;
        private MMFeedbackScale feedbackScale;
        private ISoundPlayer _soundPlayer;
        private Button btn;
        /// <summary>
        /// Starts true and, after SetInteractable, holds the button's interactable value.
        /// </summary>
        private bool disableButton = true;
        /// <summary>
        /// Cleared by StopTweenArrow; while false the pointer handlers don't select this button.
        /// </summary>
        private bool canSelect = true;
        public bool DisableButton { get => disableButton; }
        public UIMainScreenButtonType ButtonType { get => buttonType; }
        private Tween _tween;
        private void Awake()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            btn = GetComponent<Button>();
            btn.onClick.AddListener(PlaySoundClick);
        }
        public void SetInteractable(bool isInteractable)
        {
            // Looks the Button up here instead of using the cached field, so this works even if
            // Awake has not run yet.
            Button btn = GetComponent<Button>();
            btn.interactable = isInteractable;
            disableButton = btn.interactable;
        }

        public void EmitOnclick()
        {
            btn.onClick?.Invoke();
        }

        public void OnEnable()
        {
            feedbacks.Initialization();
            // The feedbacks must contain an MMFeedbackScale labelled "Scale". Each enable resets
            // its duration to 0.5 s, undoing any value set by PlayFeedbacks.
            feedbackScale = feedbacks.Feedbacks.Find(fb => fb.Label == "Scale") as MMFeedbackScale;
            feedbackScale.AnimateScaleDuration = 0.5f;
        }
        public void PlayFeedbacks(float durationScale)
        {
            // The new duration holds for this and later plays until the next OnEnable resets it.
            feedbackScale.AnimateScaleDuration = durationScale;
            feedbacks.PlayFeedbacks();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer selection only counts while the cursor manager is in Gameplay control.
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.Gameplay)
                return;

            if (!canSelect)
                return;

            UIMainMenuScreenMovement.Instance.SetButtonSelected(this);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.Gameplay && !canSelect)
                return;

            if (!canSelect)
                return;

            UIMainMenuScreenMovement.Instance.SetButtonSelected(this);
        }
        public void ShowHover(bool isShow, float timeShowHover)
        {
            // The hover's width serves as the hidden x offset. With a width of 200, showing slides
            // x from 200 to 0 and hiding slides it from 0 to 200.
            float startValue = hover.sizeDelta.x;
            arrow.SetActive(isShow);
            if (isShow)
            {
                TransitionHover(startValue, 0, timeShowHover);
                // No hover sound plays while IsStartMenu is set.
                if (!UIMainMenuScreenMovement.Instance.IsStartMenu)
                    _soundPlayer.PlayUISound(GameSoundID.MenuHover);
            }
            else
            {
                TransitionHover(0, startValue, timeShowHover);
            }
        }

        public void TransitionHover(float start, float end, float duration)
        {
            // The getter always returns the fixed start, so the tween runs from start to end
            // rather than from the current position.
            _tween = DOTween.To(() => start, valueTmp =>
            {
                hover.anchoredPosition = new Vector2(valueTmp, hover.anchoredPosition.y);
            }, end, duration).SetEase(hoverEase);
        }

        private void PlaySoundClick()
        {
            _soundPlayer.PlayUISound(GameSoundID.MenuSelect);
        }

        public void StopTweenArrow()
        {
            // Removes the click sound and PlayTweenArrow adds it back, so calling the two in turn
            // keeps one sound per click.
            btn.onClick.RemoveListener(PlaySoundClick);
            canSelect = false;
            arrow.GetComponentInChildren<DOTweenAnimation>().DOPause();

        }
        public void PlayTweenArrow()
        {
            btn.onClick.AddListener(PlaySoundClick);
            canSelect = true;
            arrow.GetComponentInChildren<DOTweenAnimation>().DOPlay();
        }

        private void OnDestroy()
        {
            KillTween();
        }

        private void KillTween()
        {
            // Kill(false) stops the tween without jumping to its end value.
            if (_tween != null)
            {
                _tween.Kill(false);
                _tween = null;
            }
        }
    }
}
