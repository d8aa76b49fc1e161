/*
 * Two transition modes; Dissolve (0) is the default.
 */
using UnityEngine;

namespace NORDEVEX
{
    public enum PamTransitionMode
    {
        Dissolve,
        Blend
    }
}
