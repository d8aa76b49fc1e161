/*
 * Declares controller-button UI state: a settable lock flag, the current ControllerMapType with a
 * change event, a sprite lookup per button type, and Hide.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public interface IUIControllerProvider
    {
        bool IsLock { get; set; }

        ControllerMapType ControllerType { get; }
        Sprite GetSpriteByType(TypeUIControllerButton type);

        event Action OnControllerMapTypeChange;

        void Hide();
    }
}
