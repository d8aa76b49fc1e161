/*
 * Drives the armory table: entering the trigger shows a prompt, confirming it pins the hero, opens
 * the armory screen and moves a camera follower to the table, and backing out reverses these
 * steps. Entering and leaving both pass through MMGameEvents named ViewArmory and ExitViewArmory,
 * so the back button, input and any other sender share one path in OnMMEvent. Two flags hold the
 * state: _viewArmory marks that the view was requested, and _setCameraView marks that the camera
 * has been placed at the table. Services are resolved from the shared container in Start, so the
 * handlers rely on Start having run.
 */
using System;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    public class ViewArmoryController : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [Header("Setup Shop Position")]
        [SerializeField] private Transform shopItemPosition;
        [SerializeField] private GameObject chest;
        [SerializeField] private GameObject chestVFX;
        [SerializeField] private GameObject tableVfx;
        /// <summary>
        /// One material copy given to every chest renderer, so changing it affects all chest parts
        /// but not the original asset.
        /// </summary>
        private Material _chestMaterialInstance;
        private ISoundPlayer _soundPlayer;

        [Header("Setup Text UI")] 
        [SerializeField] private UITextArmoryRoom viewArmory;
        [SerializeField] private UITextArmoryRoomV2 viewArmoryV2;
        [SerializeField] private MeshFilter meshFilter;
        [SerializeField] private Vector2 offsetCanvasPosition;
        [SerializeField] private Button btnBack;
        private Vector3 _centerTable;
        
        private IGameStateProvider _gameStateProvider;
        private IHeroMovementProvider _heroMovementProvider;
        private IViewModeManager _viewModeManager;
        private ICharacterActor _characterActor;
        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private IArmoryRoomTooltipManager _armoryRoomTooltipManager;
        private IPauseGame _pauseGame;
        private ITransitionManager _transitionManager;

        private UIHUD hud;
        /// <summary>
        /// True from a handled ViewArmory event until the next handled exit or room event; the
        /// trigger handlers use it to keep the hero pinned and the prompt hidden.
        /// </summary>
        private bool _viewArmory;
        private bool _openArmoryUI;
        /// <summary>
        /// True from CameraStartView until ExitArmoryView or a room event; it enables Back input
        /// and blocks pausing while at the table.
        /// </summary>
        private bool _setCameraView; 

        [Header("Setup Camera Move To Table")] 
        [SerializeField] private bool useTransition;
        /// <summary>
        /// When set, the follower eases from startCamPos to targetFollower over durationFollower;
        /// otherwise it jumps straight to the target.
        /// </summary>
        [SerializeField] private bool useTween;
        [SerializeField] private Transform follower;
        [SerializeField] private Transform targetFollower;
        [SerializeField] private Transform startCamPos;
        [SerializeField] private Transform heroPos;
        [SerializeField] private float durationFollower;
        [SerializeField] private Ease easeFollower;
        private Vector3 _originCamPos;
        private Quaternion _originCamRot;
        /// <summary>
        /// Follower tween in progress, if any; it is killed before a new one starts so that two
        /// tweens never write the follower together.
        /// </summary>
        private Sequence _sequence;

        /// <summary>
        /// Listens only while enabled, so a disabled controller ignores view events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            this.MMEventStopListening();
        }

        private void Start()
        {
            _centerTable = meshFilter.sharedMesh.bounds.center;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _armoryRoomTooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
            _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();

            _armoryRoomManagementScreen.ItemShopPosition = shopItemPosition;
            _armoryRoomManagementScreen.ChestVFX = chestVFX;
            _armoryRoomManagementScreen.TableVFX = tableVfx;
            hud = FindObjectOfType<UIHUD>();
            btnBack.gameObject.SetActive(false);
            // The button clears the tooltip lock and hero action lock, then raises ExitViewArmory,
            // whose handler does the rest of the teardown.
            btnBack.onClick.AddListener(() =>
            {
                _armoryRoomTooltipManager.LockTooltip = false;
                _armoryRoomTooltipManager.GetTooltip().Hide(false);
                _heroMovementProvider.IsActionLocked = false;
                MMGameEvent.Trigger("ExitViewArmory");
                _soundPlayer.PlayUISound(GameSoundID.Sound_UIClose);
            });
            
            // The chest is given to the screen service after cloning, so the service sees
            // renderers already using the copy.
            CloneMaterialChest();
            _armoryRoomManagementScreen.Chest = chest;
            
            EnableTableVFX();
        }

        /// <summary>
        /// Copies the first renderer's shared material, sets _LidRotation to 0 on the copy and
        /// assigns that copy to every MeshRenderer under the chest; it needs at least one renderer
        /// there.
        /// </summary>
        private void CloneMaterialChest()
        {
            var meshRenderer = chest.GetComponentsInChildren<MeshRenderer>();
            _chestMaterialInstance = Instantiate(meshRenderer[0].sharedMaterial);
            _chestMaterialInstance.SetFloat("_LidRotation", 0);
            
            foreach (var m in meshRenderer)
            {
                m.material = _chestMaterialInstance;
            }
        }

        /// <summary>
        /// Shows the prompt and locks hero actions; the early return stops a second entry from
        /// replaying the sound. other is not read, so OnMMEvent also calls this with null to bring
        /// the prompt back after leaving the view.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (viewArmoryV2.IsShowing) return;
            _soundPlayer.PlayUISound(GameSoundID.Sound_UIInteract);
            viewArmoryV2.Show(true, "UI_Armory_Room");
            _heroMovementProvider.IsActionLocked = true;
        }

        /// <summary>
        /// Runs each physics step while inside. With no view requested it re-shows a hidden prompt;
        /// with a view requested it pins the hero at heroPos once, keeps actions locked and hides
        /// the prompt.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (!_viewArmory && !viewArmoryV2.IsShowing) viewArmoryV2.Show(true, "UI_Armory_Room");

            if (_viewArmory)
            {
                if (!_characterActor.IsMovementLocked)
                {
                    _characterActor.IsMovementLocked = true;
                    SetPositionHero();
                }

                if (!_heroMovementProvider.IsActionLocked)
                {
                    _heroMovementProvider.IsActionLocked = true;
                }

                if (viewArmoryV2.IsShowing) viewArmoryV2.HideAnimation();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Hero actions unlock only after the hide animation finishes. OnMMEvent calls this
            // with null after opening the view to hide any prompt still showing.
            if (viewArmoryV2.IsShowing) viewArmoryV2.HideAnimation(() => _heroMovementProvider.IsActionLocked = false);
        }

        private void Update()
        {
            if (GameStateMachine.Instance.IsState(StateID.PlayingState))
            {
                // Confirm while the prompt shows hides it and raises ViewArmory only when the hide
                // animation ends.
                if (UIGetInputRewired.Instance.GetButtonDown("EnterGate") && viewArmoryV2.IsShowing)
                {
                    _soundPlayer.PlayUISound(GameSoundID.Sound_UIConfirm);
                    viewArmoryV2.HideAnimation(() => MMGameEvent.Trigger("ViewArmory"));
                }
                else if (UIGetInputRewired.Instance.GetButtonDown("Pause Game") && !_pauseGame.UsingKeyBack && !_setCameraView)
                {
                    // Pausing is refused while the camera is at the table and while the pause
                    // service reports UsingKeyBack.
                    GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.statePause, _pauseGame.PauseGame);
                }
            }

            // Back works in any game state, but only at the table and only while the tooltip is
            // not locked, so it has no lock to clear, unlike the button.
            if (UIGetInputRewired.Instance.GetButtonDown("Back") && _setCameraView && !_armoryRoomTooltipManager.LockTooltip)
            {
                _armoryRoomTooltipManager.GetTooltip().Hide(false);
                _heroMovementProvider.IsActionLocked = false;
                MMGameEvent.Trigger("ExitViewArmory");
            }
        }

        public void OnMMEvent(MMGameEvent gameEvent)
        {
            if (gameEvent.EventName.Equals("ViewArmory"))
            {
                // A ViewArmory arriving after an exit was handled but before the camera left the
                // table, as during an exit transition, is ignored, as is a repeat while already
                // viewing.
                if(!_viewArmory && _setCameraView) return; 
                if (_viewArmory) return;;
                 _viewArmory = true;
                 btnBack.gameObject.SetActive(true);
                 hud.ShowUIHUD(false);
                 hud.ShowUIHUDDifficulty(false);
                SetStartViewArmoryCamera();
                // Hides the prompt through the trigger-exit handler.
                OnTriggerExit(null);
            }
            else if (gameEvent.EventName.Equals("ExitViewArmory"))
            {
                // ExitViewArmory is ignored after a view was requested but before CameraStartView
                // has run, as during the entry transition, and when no view is open.
                if(_viewArmory && !_setCameraView) return; 
                if (!_viewArmory) return;;
                _viewArmory = false;
                 btnBack.gameObject.SetActive(false);
                 hud.ShowUIHUD(true);
                 hud.ShowUIHUDDifficulty(true);
                 
                 _armoryRoomTooltipManager.GetTooltip().Hide(false);
                 _armoryRoomTooltipManager.LockTooltip = false;
                 _armoryRoomManagementScreen.ArmoryShopGrid.ArmoryShopHighlighter.UnPin();
                 
                SetExitViewArmoryCamera();
                // Shows the prompt again through the trigger-enter handler, which also relocks
                // hero actions, without the hero having to re-enter the trigger.
                OnTriggerEnter(null);
            }
            else if (gameEvent.EventName.Equals("EnterGateArmoryRoom"))
            {
                // Both room events clear the flags without touching the camera, screen or locks.
                _viewArmory = false;
                _setCameraView = false;
            }
            else if (gameEvent.EventName.Equals("ExitArmoryRoom"))
            {
                _viewArmory = false;
                _setCameraView = false;
            }
        }

        private void SetViewArmoryCamera(bool startView, CallbackFun callbackFun)
        { 
            if (_sequence != null)
            {
                if(!startView) callbackFun();
                _sequence.Kill();
                _sequence = null;
            }

            var tempSeq = DOTween.Sequence();
            _sequence = tempSeq;
            
            if (Camera.main != null)
            {
                var startPos = startView ? Camera.main.transform.position : follower.transform.position;
                var startRotation = startView ? Camera.main.transform.rotation : follower.transform.rotation;
                
                if (startView)
                {
                    _originCamPos = startPos;
                    _originCamRot = startRotation;
                }
               
                follower.position = startPos;
                follower.rotation = startRotation;
                
                var targetPos = startView ? targetFollower.transform.position : _originCamPos;
                var targetRot = startView ? targetFollower.transform.rotation : _originCamRot;
                tempSeq.Append(DOTween.To(() => 0f, (value) =>
                {
                    follower.position = Vector3.Lerp(startPos, targetPos, value);
                    follower.rotation = Quaternion.Lerp(startRotation, targetRot, value);
                }, 1f, durationFollower).SetEase(easeFollower));
            }
            
            tempSeq.AppendCallback(() =>
            {
                callbackFun();
                _sequence = null;
            });
        }

        /// <summary>
        /// Locks hero actions and movement first, so nothing moves while the screen changes. With a
        /// transition, the hero move, screen opening, view-mode switch and camera setup run once
        /// the screen is covered and the transition then plays out; without one they run at once,
        /// in the same order.
        /// </summary>
        private void SetStartViewArmoryCamera()
        {
            _heroMovementProvider.IsActionLocked = true;
            _characterActor.IsMovementLocked = true;
            
            if (useTransition)
            {
                _transitionManager.TransitionIn(TransitionEffect.CircleRoundDouble, 0, () =>
                {
                    SetPositionHero();
                    OpenArmoryUI();
                    // The armory view mode follows the follower transform, which CameraStartView
                    // then places.
                    _viewModeManager.SwitchToArmoryMode(follower.transform);
                    
                    CameraStartView();
                    _transitionManager.TransitionOut(0);
                }); 
            }
            else
            {
                SetPositionHero();
                OpenArmoryUI();
                _viewModeManager.SwitchToArmoryMode(follower.transform);
                CameraStartView();
            }
        }

        /// <summary>
        /// Moves the hero to heroPos horizontally while keeping its own height, and copies
        /// heroPos's rotation.
        /// </summary>
        private void SetPositionHero()
        {
            _characterActor.CharacterTransform.position = new Vector3(heroPos.position.x,
                _characterActor.CharacterTransform.position.y, heroPos.position.z);
            _characterActor.CharacterTransform.rotation = heroPos.rotation;
        }

        /// <summary>
        /// Sets _setCameraView, records the main camera pose, places the follower at startCamPos
        /// and then tweens or snaps it to targetFollower. With no main camera only the flag is set.
        /// </summary>
        private void CameraStartView()
        {
            _setCameraView = true;
            if (Camera.main != null)
            {
                var startPos = startCamPos.position;
                var startRotation = startCamPos.rotation;
                _originCamPos = Camera.main.transform.position;
                _originCamRot = Camera.main.transform.rotation;

                follower.position = startPos;
                follower.rotation = startRotation;

                var targetPos = targetFollower.transform.position;
                var targetRot = targetFollower.transform.rotation;

                if (useTween)
                {
                    if (_sequence != null)
                    {
                        _sequence.Kill();
                        _sequence = null;
                    }

                    var tempSeq = DOTween.Sequence();
                    _sequence = tempSeq;

                    // Drives a value from 0 to 1 over durationFollower with easeFollower and lerps
                    // the follower from its start pose to the target; at 0.5 it is halfway.
                    tempSeq.Append(DOTween.To(() => 0f, (value) =>
                    {
                        follower.position = Vector3.Lerp(startPos, targetPos, value);
                        follower.rotation = Quaternion.Lerp(startRotation, targetRot, value);
                    }, 1f, durationFollower).SetEase(easeFollower));

                    // Clears the handle once the tween ends, so _sequence is null whenever no
                    // tween is running.
                    tempSeq.AppendCallback(() => { _sequence = null; });
                }
                else
                {
                    follower.position = targetPos;
                    follower.rotation = targetRot;
                }
            }
        }


        /// <summary>
        /// Closes the screen and returns to the game view, behind a transition when useTransition
        /// is set; ExitArmoryView then plays that transition out.
        /// </summary>
        private void SetExitViewArmoryCamera()
        {
            if (useTransition)
            {
                _transitionManager.TransitionIn(TransitionEffect.CircleRoundDouble, 0, () =>
                {
                    CloseArmoryUI();
                    ExitArmoryView();
                });
            }
            else
            {
                CloseArmoryUI();
                ExitArmoryView();
            }
        }


        /// <summary>
        /// Clears _setCameraView and unlocks movement only here, so after a transitioned exit both
        /// stay set until the screen is covered; hero actions are left to the callers and the
        /// prompt handlers.
        /// </summary>
        private void ExitArmoryView()
        {
            _viewModeManager.SwitchToViewMode(ViewMode.Game);
            _setCameraView = false;
            _characterActor.IsMovementLocked = false;
            if (useTransition) _transitionManager.TransitionOut(0);
        }

        private void OpenArmoryUI()
        {
            _armoryRoomManagementScreen.ShowScreen();
            _openArmoryUI = true;
        }

        private void CloseArmoryUI()
        {
            _armoryRoomManagementScreen.HideScreen();
            _openArmoryUI = false;
        }

        /// <summary>
        /// Acts only when the table has not yet been activated: turns on the table VFX, tells the
        /// screen service the table is inactive and plays every particle system beneath it.
        /// Otherwise nothing changes here.
        /// </summary>
        private void EnableTableVFX()
        {
            if (tableVfx && !DataManager.Instance.HadActivateArmoryTable())
            {
                tableVfx.SetActive(true);
                Debug.Log("Player not Active Armory Table => Enable Armory TableVFX");
                _armoryRoomManagementScreen.ArmoryTableActivated = false;
                var tableVFXList = tableVfx.GetComponentsInChildren<ParticleSystem>();
                if (tableVFXList.Length > 0)
                {
                    foreach (ParticleSystem armoryTable in tableVFXList)
                    {
                        armoryTable.Play();
                    }
                }
            }
        }
    }
}
