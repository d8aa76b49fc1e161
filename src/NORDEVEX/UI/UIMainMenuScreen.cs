/*
 * Sets a build label on Awake and routes the Start and Options buttons through one helper that
 * plays the selected button's feedback and then runs the action after a short DOTween delay. The
 * selected button comes from the UIMainMenuScreenMovement component on the same object. While the
 * screen is enabled, it listens to the main menu hover-animation event, which starts or stops the
 * arrow tweens on the child buttons and sets isShowOptions. While that flag is set, clicks are
 * dropped.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIMainMenuScreen : UIScreenBase
    {
        [SerializeField] private TextMeshProUGUI txtVersion;

        [SerializeField] private Transform groupButton;

        [SerializeField] private float buttonClickDelay = 0.05f;
        [SerializeField] private float buttonAnimationDuration = 0.15f;

        [SerializeField] private UICredits _uiCredits;

        private IMainMenuManager _mainMenuManager;

        private UIMainMenuScreenMovement _movement;
        private bool isShowOptions;
        public bool IsShowOptions => isShowOptions;

        private void Awake()
        {
            var gameConfig = Resources.Load<GameConfig>("GameConfig");
            _mainMenuManager = CoreLifetimeScope.SharedContainer.Resolve<IMainMenuManager>();

            _movement = GetComponent<UIMainMenuScreenMovement>();
            // A beta config gives a label such as "Beta Build v" followed by Application.version.
            var version = gameConfig.isBetaBuild ? "Beta Build" : "Build";
            txtVersion.text = version + " v" + Application.version;

        }

        /// <summary>
        /// This always returns false, so the Continue button is always disabled.
        /// </summary>
        public bool CheckDataGame()
        {
            return false;
        }

        /// <summary>
        /// Credits are hidden at once, but the manager's StartGame runs only after the click delay.
        /// </summary>
        public void StartGame()
        {  
            // Ignored until a button is selected, and while a start is already under way.
            if (_movement.CurrentSelectedButton == null || _mainMenuManager.IsStartGame) return;

            OnClickAction(() =>
            {
                _mainMenuManager.StartGame();

            });
            _uiCredits.Hide(true);
        }

        public void OptionsGame()
        {
            // Unlike StartGame, there is no check for a start already under way.
            if (_movement.CurrentSelectedButton == null) return;

            OnClickAction(() =>
            {
                TAGameManager.Instance.ShowUISettings();
            });
            _uiCredits.Hide(true);
        }

        public void ContinueGame()
        {
            
        }

        public void ExitGame()
        {
            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }

        /// <summary>
        /// Feedback plays first; the action runs after buttonClickDelay so the click animation can
        /// be seen.
        /// </summary>
        private void OnClickAction(TweenCallback callback = null)
        {
            if (callback == null) return;
            // While the arrows are off, the click is dropped before any feedback plays, so the
            // callback never runs.
            if (isShowOptions) return;
            _movement.CurrentSelectedButton.PlayFeedbacks(buttonAnimationDuration);

            // With the default 0.05 delay, the callback runs 50 ms after the feedback starts.
            DOTween.Sequence()
                .AppendInterval(buttonClickDelay)
                .AppendCallback(callback);
        }

        private void OnTweenArrow(bool isOn)
        {
            // The arrow-off state also blocks clicks and menu navigation through isShowOptions.
            isShowOptions = !isOn;
            // Buttons are collected again on every toggle. By default, inactive children are
            // skipped.
            var buttons = groupButton.GetComponentsInChildren<UIMainScreenButton>();
            if (buttons.Length>0)
            {
                foreach(var button in buttons)
                {
                    if(isOn)
                    button.PlayTweenArrow();
                    else
                    button.StopTweenArrow();

                }
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled screen ignores the
        /// hover event.
        /// </summary>
        private void OnEnable()
        {
            TAGameManager.Instance.eventOnMainMenuHoverAnimation += OnTweenArrow;
        }

        private void OnDisable()
        {
            TAGameManager.Instance.eventOnMainMenuHoverAnimation -= OnTweenArrow;
        }
    }
}
