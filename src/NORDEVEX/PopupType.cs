/*
 * Two popup kinds: MESSAGE (0) and CONFIRMATION (1).
 */
using UnityEngine;

namespace NORDEVEX
{
    public enum PopupType
    {
        MESSAGE,
        CONFIRMATION
    }
}
