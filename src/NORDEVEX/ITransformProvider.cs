/*
 * Read-write position and rotation, in the same form as a Transform's pose.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface ITransformProvider
    {
        Vector3    Position { get; set; }
        Quaternion Rotation { get; set; }
    }
}
