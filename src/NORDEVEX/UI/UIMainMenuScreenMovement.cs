/*
 * Drives vertical keyboard and gamepad navigation over the main menu buttons that are children of
 * groupButton. Start disables Continue when there is no saved game and selects the Start button.
 * Update moves the selection up or down with wrap-around, then blocks further moves for a delay
 * that shrinks from the normal value to the hold value the longer the direction is held. Select
 * clicks the highlighted button and Back hides the credits. SetButtonSelected is public so other
 * code can change the selection while this index stays in step.
 */
using Rewired;
using System.Collections;
using UnityEngine;
using VContainer;


// Handles main menu navigation only.
// Note: This system will process input only if currently on the main menu screen.
namespace NORDEVEX.UI
{
    public class UIMainMenuScreenMovement : MonoBehaviour
    {
        /// <summary>
        /// Parent whose children, in sibling order, are the navigable buttons.
        /// </summary>
        [SerializeField] private Transform groupButton;
        /// <summary>
        /// Seconds of continuous holding over which the move delay eases from
        /// timeDelayMovementNormal to timeDelayHoldMovent.
        /// </summary>
        [SerializeField] private float holdTimeline;
        [SerializeField] private float timeDelayMovementNormal;
        [SerializeField] private float timeDelayHoldMovent;
        [SerializeField] private UICredits _uiCredits;

        private UIMainMenuScreen mainMenuScreen;
        private UIMainScreenButton currentSelectedButton;

        private int currentID;
        private bool isMoving;
        private float timeDelayMovement;
        private float startTime;
        private bool isHaveData;
        private bool isStartMenu;
        int ButtonContinueID = -1;

        public UIMainScreenButton CurrentSelectedButton => currentSelectedButton;
        public bool IsStartMenu => isStartMenu;

        /// <summary>
        /// Set by the first instance to wake; later instances leave it unchanged.
        /// </summary>
        public static UIMainMenuScreenMovement Instance;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            mainMenuScreen = GetComponent<UIMainMenuScreen>();
        }

        private void Start()
        {
            // With no buttons nothing is selected and the move delay stays at zero.
            if (groupButton.childCount == 0) return;
            isStartMenu = true;
            isHaveData = mainMenuScreen.CheckDataGame();
            for (int i = 0; i < groupButton.childCount; i++)
            {
                UIMainScreenButton button = groupButton.GetChild(i).GetComponent<UIMainScreenButton>();

                // Continue stays in the list but is made non-interactable; its index is kept in
                // ButtonContinueID.
                if (button.ButtonType == UIMainScreenButtonType.Continue && !isHaveData)
                {
                    button.SetInteractable(false);
                    ButtonContinueID = i;
                    continue;
                }

                if (button.ButtonType == UIMainScreenButtonType.Start)
                {
                    SetButtonSelected(button);
                    currentID = i;

                }
            }

            timeDelayMovement = timeDelayMovementNormal;
        }

        private void Update()
        {
            // While options are open all navigation is skipped, including the hold timer.
            if (mainMenuScreen.IsShowOptions) return;
            if (Utilities.GetNavigationVector().y != 0)
            {
                // Press Key
                if (startTime < holdTimeline)
                {
                    // Time reach target
                    var timeline = startTime / holdTimeline;
                    // Example: normal 0.3 s, hold 0.1 s, holdTimeline 1 s; after 0.5 s of holding
                    // the delay is 0.2 s.
                    timeDelayMovement = Mathf.Lerp(timeDelayMovementNormal, timeDelayHoldMovent, timeline);
                    startTime += Time.deltaTime;
                }
                else
                {
                    timeDelayMovement = timeDelayHoldMovent;
                }
            }
            else
            {
                // Reset
                startTime = 0;
                timeDelayMovement = timeDelayMovementNormal;
            }

            // Returning here during the move delay also skips the Select and Back checks below.
            if (isMoving) return;
            if (Utilities.GetNavigationVector().y != 0)
            {
                UIMainScreenButton newButtonSelected;
                int direction = Utilities.GetNavigationVector().y;
                // Positive y moves up to the previous sibling and wraps from the first button to
                // the last.
                if (direction > 0)
                {
                    int newID = currentID - 1;
                    if (newID < 0)
                    {
                        newID = groupButton.childCount - 1;
                    }
                    currentID = newID;

                }
                else if (direction < 0)
                {
                    // Negative y moves down and wraps from the last button to the first.
                    int newID = currentID + 1;
                    if (newID > groupButton.childCount - 1)
                    {
                        newID = 0;
                    }
                    currentID = newID;
                }

                newButtonSelected = groupButton.GetChild(currentID).GetComponent<UIMainScreenButton>();
                // currentID is already updated, so if the target is refused the next press
                // continues from that index, which steps past it.
                SetButtonSelected(newButtonSelected);


                // isMoving stays true for the delay computed above, limiting how fast the
                // selection can repeat.
                StartCoroutine(DelayMove(timeDelayMovement));
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                currentSelectedButton.EmitOnclick();
            }

            if (UIGetInputRewired.Instance.PlayerUI.GetButtonDown("Back"))
            {
                _uiCredits.Hide(true);
            }
        }

        public void SetButtonSelected(UIMainScreenButton btnSelected)
        {
            // Returns early unless DisableButton is true on the target, leaving the current
            // highlight in place.
            if (!btnSelected.DisableButton) return;
           
            if (currentSelectedButton == btnSelected)
            {
                return;
            }

            if (currentSelectedButton)
            {
                // isStartMenu is cleared the first time the selection moves away from the initial
                // button.
                if (isStartMenu)
                {
                    isStartMenu = false;
                }
                HighlightButton(currentSelectedButton, false);
            }
            currentSelectedButton = btnSelected;
            // Syncs the index to the button's sibling position so selections made through this
            // method and arrow navigation agree.
            currentID = btnSelected.transform.GetAsRect().GetSiblingIndex();
            HighlightButton(currentSelectedButton, true);
        }

        private void HighlightButton(UIMainScreenButton button, bool isHighlight)
        {
            // The hover animation uses the current move delay as its duration.
            button.ShowHover(isHighlight, timeDelayMovement);
        }

        private IEnumerator DelayMove(float timeDelay)
        {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }
    }
}
