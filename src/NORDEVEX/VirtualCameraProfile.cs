/*
 * Camera profile asset holding a type and name, rotation, vertical FOV and follow offset. It also
 * has flags for real-time updates, position clamping, the see-through-wall side, following the
 * hero's X, and a direction offset that is on by default.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/VirtualCameraProfile")]
    public class VirtualCameraProfile : ScriptableObject
    {
        public VirtualCameraProfileType profileType;
        public string profileName;
        public Vector3 cameraRotation;
        public float verticalFOV;
        public Vector3 followOffset;

        [Header("Update real time")]
        public bool isUpdateRealTime;
        
        [Header("Clamp Camera Position")]
        public bool clampCameraPosition;
        public ClampCameraPosition offsetClampCamera;
        
        [Header("Setup See Through Wall")]
        public SideSeeThrough sideSeeThrough;
        public bool setXPosFollowHero;
        
        [Header("Direction Offset")]
        public bool useCameraDirectionOffset = true;
    }
}
