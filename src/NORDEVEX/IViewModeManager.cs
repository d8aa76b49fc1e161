/*
 * Declares camera view switching: a ViewMode switch, an armory mode that follows a given
 * Transform, and the default camera Transform with a setter for its vertical field of view.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IViewModeManager
    {
        void SwitchToViewMode(ViewMode viewMode);
        void SwitchToArmoryMode(Transform followTransform);
        Transform CameraDefault { get; } 
        void SetVerticalFOVCamDefault(float verticalFOV);
    }
}
