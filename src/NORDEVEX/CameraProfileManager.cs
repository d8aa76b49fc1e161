/*
 * Applies virtual camera profiles to a Cinemachine virtual camera: rotation, field of view, follow
 * offset and an optional box confiner sized from the level layout. Setup waits until the ECS world
 * exists. It then resolves the level services from the shared container, applies the angle chosen
 * in the settings and hooks run and level events. Each level load rebuilds the confiner for the
 * current profile, while level ready and level end switch its damping. Ending a run or returning
 * to the menu reapplies the chosen angle, and Update turns the confiner off outside runs.
 */
using NORDEVEX.FSM;
using UnityEngine;
using VContainer;
using UnityEngine.Rendering;
using Cinemachine;
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    public class CameraProfileManager : MonoBehaviour, ICameraProfileManager
    {
        #region Inspector
        [SerializeField] private List<VirtualCameraProfile> profiles;
        [SerializeField] private CinemachineVirtualCamera targetCamera;
        [SerializeField] private VirtualCameraProfile defaultCameraAngle;
        [SerializeField] private CinemachineConfiner cineMachineConfiner;
        [SerializeField] private BoxCollider cineMachineConfinerColliderPrefab;
        [SerializeField] private float confinerDamping = 0.5f;
        #endregion

        public List<VirtualCameraProfile> Profiles => profiles;
        public bool Initialized { get; private set; }
        public bool UseCameraDirectionOffset => _useCameraDirectionOffset;
        private BoxCollider _cineMachineConfinerCollider;

        /// <summary>
        /// Index into profiles advanced only by SwitchNextCameraProfile; SetProfile calls from
        /// elsewhere leave it unchanged, and Update reads it.
        /// </summary>
        private int _selectedProfileIndex = 0;
        private CinemachineTransposer _transposer;
        private bool _isInRun = false;
        private VirtualCameraProfile _currentCameraProfile;
        #region Injected Object
        private ILevelLayoutProvider _levelLayoutProvider;
        private ILevelSpawner _levelSpawner;
        private IStageController _elevatorController;
        private bool _useCameraDirectionOffset;

        #endregion

        #region For Other Script
        public event Action<VirtualCameraProfile> EventChangeCameraProfile;
        #endregion
        void Awake()
        {
            // If the ECS world is not ready yet, Initialize is deferred to the creation event, so
            // the container lookups happen only after that event.
            if(!Initialized)
            {
                if(TAGameManager.Instance.IsECSWorldInitialized)
                {
                    Initialize();
                }
                else
                {
                    TAGameManager.Instance.eventEcsWorldCreated += Initialize;
                }
            }
        }

        void Initialize()
        {
            TAGameManager.Instance.OnRunStart += OnRunStart;
            TAGameManager.Instance.OnRunEnd += OnRunEnd;
            TAGameManager.Instance.OnGoToMainMenuFromNonGame += OnRunEnd;
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _elevatorController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            // This runs after the Resolve calls because a clamping profile reads the level layout
            // rect from the provider.
            SetProfile(ChosenCameraAngle, false);
            _levelSpawner.eventLoadLevel += OnLevelLoad;
            _elevatorController.OnReady += HandleOnStartLevel;
            _levelSpawner.eventEndLevel += HandleOnEndLevel;
        }

        #region Callbacks to set camera confiner damping on level start/end
        void HandleOnStartLevel()
        {
            if (cineMachineConfiner != null)
            {
                // Damping is confinerDamping from the stage-ready signal until the level ends, and
                // zero from level end until the next ready signal.
                cineMachineConfiner.m_Damping = confinerDamping;
            }
        }

        void HandleOnEndLevel()
        {
            if (cineMachineConfiner != null)
            {
                cineMachineConfiner.m_Damping = 0;
            }
        }
        #endregion
        #region External Function
        /// <summary>
        /// The camera angle picked in the settings (UISettingsCameraAngle, loaded at boot), else
        /// the default.
        /// </summary>
        VirtualCameraProfile ChosenCameraAngle => UI.UISettingsCameraAngle.value < profiles.Count ? profiles[UI.UISettingsCameraAngle.value] : defaultCameraAngle;

        public void SetProfile(VirtualCameraProfile profile, bool transition)
        {
            if (_transposer == null)
            {
                // Cached on the first call; the virtual camera is expected to have a Transposer
                // body, otherwise the follow-offset assignment below fails.
                _transposer = targetCamera.GetCinemachineComponent<CinemachineTransposer>();
            }

            _currentCameraProfile = profile;
            SetupClampCameraPosition(profile);

            targetCamera.transform.rotation = Quaternion.Euler(profile.cameraRotation);
            targetCamera.m_Lens.FieldOfView = profile.verticalFOV;
            _transposer.m_FollowOffset = profile.followOffset;
            _useCameraDirectionOffset = profile.useCameraDirectionOffset;

            // Listeners receive the profile only after rotation, lens, offset and confiner have
            // all been applied.
            EventChangeCameraProfile?.Invoke(profile);
        }

        void SetupClampCameraPosition(VirtualCameraProfile profile)
        {
            if (profile.clampCameraPosition && cineMachineConfiner != null && cineMachineConfinerColliderPrefab != null)
            {
                if (_cineMachineConfinerCollider == null)
                {
                    // The box is created once, parented under this object and reused for every
                    // later profile and level.
                    _cineMachineConfinerCollider = Instantiate(cineMachineConfinerColliderPrefab);
                    _cineMachineConfinerCollider.transform.SetParent(transform);
                }

                if (_cineMachineConfinerCollider != null)
                {
                    // The world position is reset to zero, so the size and center set below alone
                    // place the box.
                    _cineMachineConfinerCollider.transform.position = Vector3.zero;
                    SetupCineMachineConfinerCollider(profile, _levelLayoutProvider.GetLevelLayoutRect());
                    cineMachineConfiner.m_ConfineMode = CinemachineConfiner.Mode.Confine2D;
                    cineMachineConfiner.m_BoundingVolume = _cineMachineConfinerCollider;
                    cineMachineConfiner.enabled = true;
                }
            }
            else if (!profile.clampCameraPosition && cineMachineConfiner != null)
            {
                cineMachineConfiner.enabled = false;
            }
        }

        /// <summary>
        /// Sizes the confiner box from the level layout plus the profile's optional extra margins;
        /// a margin counts only when its limit flag is set.
        /// </summary>
        void SetupCineMachineConfinerCollider(VirtualCameraProfile profile, Unity.Mathematics.float4 mapLayout)
        {
            float defaultHeight = profile.offsetClampCamera.defaultHeight;
            float left = profile.offsetClampCamera.limitLeft ? profile.offsetClampCamera.left : 0;
            float right = profile.offsetClampCamera.limitRight ? profile.offsetClampCamera.right : 0;
            float up = profile.offsetClampCamera.limitUp ? profile.offsetClampCamera.up : 0;
            float down = profile.offsetClampCamera.limitDown ? profile.offsetClampCamera.down : 0;
            float top = profile.offsetClampCamera.limitTop ? profile.offsetClampCamera.top : 0;
            float bottom = profile.offsetClampCamera.limitBottom ? profile.offsetClampCamera.bottom : 0;


            // Layout z and w give the extents along X and Z. For example, width 20 with left 2 and
            // right 4 gives a size X of 26.
            float calcSizeX = mapLayout.z + left + right;
            float calcSizeZ = mapLayout.w + up + down;
            float calcSizeY = defaultHeight + top + bottom;

            // Each axis is shifted by half the difference of its two margins, toward the larger
            // one: left 2 and right 4 give -1 + 2 = 1 on X.
            Vector3 calcCenter = new Vector3
                (
                    -(left / 2) + (right / 2),
                    -(bottom / 2) + (top / 2),
                    -(down / 2) + (up / 2)
                );
            Vector3 followOffSet = profile.followOffset;

            _cineMachineConfinerCollider.size = new Vector3(calcSizeX, calcSizeY, calcSizeZ);
            // The profile's follow offset is added to the center, so the box moves with the
            // camera's offset from its target.
            _cineMachineConfinerCollider.center = followOffSet + calcCenter;
        }

        void OnRunStart()
        {
            this._isInRun = true;
        }

        public void OnRunEnd()
        {
            this._isInRun = false;
            // Ending a run restores the settings angle, which replaces any profile picked with
            // SwitchNextCameraProfile during the run.
            SetProfile(ChosenCameraAngle, false);
        }

        void OnLevelLoad()
        {
            // A new level can have a different layout rect, so the confiner box is rebuilt for the
            // profile already in use.
            SetupClampCameraPosition(_currentCameraProfile);
        }

        public void SwitchNextCameraProfile()
        {
            if (profiles.Count <= 1)
            {
                return;
            }
            // The index wraps around; with 3 profiles, index 2 goes back to 0.
            int index = (_selectedProfileIndex + 1) % profiles.Count;
            _selectedProfileIndex = index;
            SetProfile(profiles[_selectedProfileIndex], true);
        }
        #endregion

        #region Private Function

        void Update()
        {
            if (profiles.Count <= 0)
            {
                return;
            }
            var profile = profiles[_selectedProfileIndex];
            // Outside a run the confiner is forced off every frame for a clamping selected
            // profile; this checks the selected list entry, which can differ from the current
            // profile after OnRunEnd sets the angle chosen in the settings.
            if (profile.clampCameraPosition && cineMachineConfiner != null && !_isInRun && cineMachineConfiner.enabled)
            {
                cineMachineConfiner.enabled = false;
            }
        }
        #endregion
    }
}
