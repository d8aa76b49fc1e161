/*
 * Description kinds numbered 0..6 explicitly; None (0) is the default.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{

    [Serializable]
    public enum DescriptionInGameType
    {
        None = 0,
        INGAME_PowerUpStatID = 1,
        INGAME_NATIVE_RESOLVER=2,
        INGAME_DynamicPowerUp=3,
        PowerUps = 4,
        Formula = 5,
        DynamicResolver = 6
    }
}
