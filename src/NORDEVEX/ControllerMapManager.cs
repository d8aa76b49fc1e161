using Rewired;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Tells which button glyphs to show: keyboard, Xbox or PlayStation, from the last controller
    /// used. When that changes it writes hardwareTypeGuid, which the UI listens to.
    /// </summary>
    public class ControllerMapManager : MonoBehaviour
    {
        public static ControllerMapManager Instance { get; private set; }

        [SerializeField] private UnityAtoms.BaseAtoms.StringVariable hardwareTypeGuid;

        private ControllerMapType _currentMapType = ControllerMapType.Keyboard;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            _currentMapType = ReadControllerMapType();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            var mapType = ReadControllerMapType();
            if (mapType == _currentMapType)
                return;

            _currentMapType = mapType;
            if (hardwareTypeGuid != null)
            {
                hardwareTypeGuid.Value = mapType.ToString();
            }
        }

        public ControllerMapType GetControllerMapType()
        {
            return _currentMapType;
        }

        /// <summary>
        /// Keyboard and mouse give Keyboard; a joystick named as a Sony pad gives PlayStation and
        /// any other joystick Xbox.
        /// </summary>
        private static ControllerMapType ReadControllerMapType()
        {
            if (!ReInput.isReady)
                return ControllerMapType.Keyboard;

            var controller = ReInput.controllers.GetLastActiveController();
            if (controller == null || controller.type != ControllerType.Joystick)
                return ControllerMapType.Keyboard;

            var name = controller.name != null ? controller.name.ToLowerInvariant() : "";
            if (name.Contains("sony") || name.Contains("dualshock") || name.Contains("dualsense") || name.Contains("playstation"))
                return ControllerMapType.Playstation;

            return ControllerMapType.Xbox;
        }
    }
}
