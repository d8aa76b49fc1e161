/*
 * Shows the two meta-currency amounts from DataManager's GlobalGameData in a canvas group whose
 * alpha is switched between 0 and 1. It follows MasterGameStateMachine state changes, showing the
 * panel in Gameplay and hiding it otherwise. It also follows DataManager's material change event
 * to refresh the texts. Start subscribes to both and OnDestroy removes both. ForceShowUI shows or
 * hides it regardless of the amounts.
 */
using NORDEVEX.FSM;
using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIMetaCurrency : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI txtMetaCurrency1;
        [SerializeField] private TextMeshProUGUI txtMetaCurrency2;
        [SerializeField] private CanvasGroup canvasGroup;

        bool forceHide;
        MasterGameStateMachine _masterGameStateMachine;
        void Start()
        {
            _masterGameStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterGameStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            // Both subscriptions are removed in OnDestroy.
            DataManager.Instance.OnChangeMaterialValue += UpdateMaterials;
        }

        public void UpdateMetaCurrency1(int material1)
        {
            // Unity null check: a missing or destroyed label is skipped.
            if (txtMetaCurrency1)
            {
                txtMetaCurrency1.text = material1.ToString();
            }
        }

        public void UpdateMetaCurrency2(int material2)
        {
            if (txtMetaCurrency2)
            {
                txtMetaCurrency2.text = material2.ToString();
            }
        }

        void HandleMasterGameStateDidChange(MasterGameState masterGameState)
        {
            // True in every state except Gameplay, and passed on as SetVisibility's argument, so
            // Gameplay takes the branch that can show the panel.
            forceHide = masterGameState == MasterGameState.Gameplay ? false : true;

            SetVisibility(forceHide);
        }

        public void SetVisibility(bool isShow)
        {
            // A true argument hides the panel. False shows it only when at least one material is
            // above zero, so with 0 and 0 the alpha stays 0.
            if (isShow)
            {
                canvasGroup.alpha = 0;
            }
            else
            {
                GlobalGameData gameData = DataManager.Instance.GlobalGameData;
                if (gameData != null)
                {
                    canvasGroup.alpha = gameData.material1 > 0 || gameData.material2 > 0 ? 1 : 0;
                    UpdateMetaCurrency1(gameData.material1);
                    UpdateMetaCurrency2(gameData.material2);
                }
                else
                {
                    canvasGroup.alpha = 0;
                }
            }
        }

        public void ForceShowUI(bool forceShowUI)
        {
            GlobalGameData gameData = DataManager.Instance.GlobalGameData;
            // Without game data nothing changes, not even the alpha.
            if (gameData != null)
            {
                if(forceShowUI)
                {
                    canvasGroup.alpha = 1;
                    UpdateMetaCurrency1(gameData.material1);
                    UpdateMetaCurrency2(gameData.material2);
                }
                else
                {
                    canvasGroup.alpha = 0;
                }
            }
        }

        /// <summary>
        /// Only the texts are updated; the alpha is left as it is.
        /// </summary>
        void UpdateMaterials()
        {
            GlobalGameData gameData = DataManager.Instance.GlobalGameData;
            if (gameData != null)
            {
                UpdateMetaCurrency1(gameData.material1);
                UpdateMetaCurrency2(gameData.material2);
            }
        }

        private void OnDestroy()
        {
            DataManager.Instance.OnChangeMaterialValue -= UpdateMaterials;
            // Null if Start never ran.
            if (_masterGameStateMachine != null)
                _masterGameStateMachine.OnStateChange -= HandleMasterGameStateDidChange;
        }
    }
}
