/*
 * Keeps exactly one of three virtual cameras at activePriority and the others at inactivePriority,
 * so Cinemachine's brain blends to the highest-priority one, while _currentViewMode records the
 * last mode asked for. Unassigned cameras are skipped by Unity's null check rather than throwing.
 */
using Cinemachine;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Switches the camera view: each mode has its own virtual camera, and the active one gets the
    /// higher priority. The armory mode follows the given transform.
    /// </summary>
    [AutoContainerRegister]
    public class ViewModeManager : MonoBehaviour, IViewModeManager
    {
        [SerializeField] private CinemachineVirtualCamera cameraDefault;
        [SerializeField] private CinemachineVirtualCamera cameraInventory;
        [SerializeField] private CinemachineVirtualCamera cameraArmory;
        /// <summary>
        /// Must stay above inactivePriority, or the active camera will not win.
        /// </summary>
        [SerializeField] private int activePriority = 20;
        [SerializeField] private int inactivePriority = 0;

        private ViewMode _currentViewMode = ViewMode.Default;

        public ViewMode CurrentViewMode => _currentViewMode;
        public Transform CameraDefault => cameraDefault ? cameraDefault.transform : null;

        public void SwitchToViewMode(ViewMode viewMode)
        {
            _currentViewMode = viewMode;
            SetPriority(cameraDefault, viewMode == ViewMode.Default);
            SetPriority(cameraInventory, viewMode == ViewMode.Inventory);
            // A mode other than these three leaves every camera at the inactive priority.
            SetPriority(cameraArmory, viewMode == ViewMode.ArmoryRoom);
        }

        public void SwitchToArmoryMode(Transform followTransform)
        {
            if (cameraArmory)
            {
                // Targets are set before the switch, so the armory camera already tracks the
                // transform when it takes over.
                cameraArmory.Follow = followTransform;
                cameraArmory.LookAt = followTransform;
            }

            SwitchToViewMode(ViewMode.ArmoryRoom);
        }

        public void SetVerticalFOVCamDefault(float verticalFOV)
        {
            if (cameraDefault)
            {
                // Changes only the default camera's lens; the value is the vertical field of view
                // in degrees.
                cameraDefault.m_Lens.FieldOfView = verticalFOV;
            }
        }

        private void SetPriority(CinemachineVirtualCamera virtualCamera, bool isActive)
        {
            if (virtualCamera)
            {
                virtualCamera.Priority = isActive ? activePriority : inactivePriority;
            }
        }
    }
}
