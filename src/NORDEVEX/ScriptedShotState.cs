using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// uint-backed states: Ready 0, Started 1 and Ended 2.
    /// </summary>
    public enum ScriptedShotState : uint
    {
        Ready,
        Started,
        Ended
    }
}
