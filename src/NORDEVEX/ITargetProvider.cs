/*
 * Source of a target pose; the default direction turns world forward by the target rotation.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface ITargetProvider
    {
        Vector3 GetTargetPosition();
        Quaternion GetTargetRotation();
        Vector3 GetTargetDirection()
        {
            return GetTargetRotation() * Vector3.forward;
        }
    }
}
