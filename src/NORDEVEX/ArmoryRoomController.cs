/*
 * Controls an armory gate trigger that either opens a locked-gate prompt or sends a room
 * transition event. Entering the trigger shows the prompt and locks hero actions when the prompt
 * UI is enabled in the game config or the armory is still locked. Otherwise it fires the event at
 * once. While the prompt shows in the Playing state, the EnterGate button tries the unlock and, on
 * success, hides the prompt, releases the hero and fires the same event.
 */
using NORDEVEX.FSM;
using NORDEVEX.UI;
using MoreMountains.Tools;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ArmoryRoomController : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [SerializeField] private UITextArmoryRoom entranceArmoryRoom;
        [SerializeField] private MeshFilter meshFilter;
        [SerializeField] private Vector2 offsetCanvasPosition;

        /// <summary>
        /// Picks the event this gate sends, both on direct entry and after a confirmed unlock: true
        /// fires EnterGateArmoryRoom, false fires ExitArmoryRoom.
        /// </summary>
        [Tooltip("False Mean Control Exit Room")] [SerializeField]
        private bool controlEnterRoom;

        [SerializeField] private Animator armoryDoorAnimator;

        private Vector3 _centerGate;

        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _gameStateProvider;
        private IHeroMovementProvider _heroMovementProvider;
        private DG.Tweening.Sequence _sequence;

        /// <summary>
        /// The trigger and Update handlers below read these services, so they rely on Start having
        /// run first.
        /// </summary>
        private void Start()
        {
            _centerGate = meshFilter.sharedMesh.bounds.center;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
        }


        private void OnTriggerEnter(Collider other)
        {
            // With the prompt UI enabled, every entry goes through the prompt, even when the
            // armory is already unlocked; the event is then sent only from Update after
            // confirmation.
            if (_gameStateProvider.GameConfig.useUIArmoryRoom)
            {
                if (!entranceArmoryRoom.IsShowing)
                {
                    _soundPlayer.PlayUISound(GameSoundID.ArmoryNoticeGateLocker);
                    entranceArmoryRoom.ShowAnimation();
                    _heroMovementProvider.IsActionLocked = true;
                }
            }
            else
            {
                if (!DataManager.Instance.IsArmoryUnlocked)
                {
                    if (!entranceArmoryRoom.IsShowing)
                    {
                        _soundPlayer.PlayUISound(GameSoundID.ArmoryNoticeGateLocker);
                        entranceArmoryRoom.ShowAnimation();
                        _heroMovementProvider.IsActionLocked = true;
                    }

                    // Returning here means a locked gate never sends a room event on entry.
                    return;
                }

                if (controlEnterRoom)
                {
                    MMGameEvent.Trigger("EnterGateArmoryRoom");
                }
                else
                {
                    MMGameEvent.Trigger("ExitArmoryRoom");
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (entranceArmoryRoom.IsShowing)
            {
                // The action lock is released inside the HideAnimation callback rather than
                // straight away.
                entranceArmoryRoom.HideAnimation(() => { _heroMovementProvider.IsActionLocked = false; });
            }
        }

        private void Update()
        {
            if (entranceArmoryRoom.IsShowing
                && GameStateMachine.Instance.IsState(StateID.Playing)
                && UIGetInputRewired.Instance.GetButtonDown("EnterGate"))
            {
                _soundPlayer.PlayUISound(GameSoundID.ArmoryUnlockAchieved);
                // If the unlock fails, the prompt stays open and hero actions stay locked until
                // the hero leaves the trigger.
                if (!DataManager.Instance.TryUnlockArmory())
                {
                    return;
                }

                entranceArmoryRoom.HideAnimation(() =>
                {
                    _heroMovementProvider.IsActionLocked = false;

                    if (controlEnterRoom)
                    {
                        MMGameEvent.Trigger("EnterGateArmoryRoom");
                    }
                    else
                    {
                        MMGameEvent.Trigger("ExitArmoryRoom");
                    }
                });
            }
        }


        public void OnMMEvent(MMGameEvent gameEvent)
        {
        }
    }
}
