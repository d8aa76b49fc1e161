/*
 * Serializable pairing of a charge-line id with a VectorStream3, plus the charge-line ids, where
 * None (0) is the default.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ChargeLineData
    {
        public ChargeLineID chargeLineID;
        public VectorStream3 lineStream3;
    }

    [Serializable]
    public enum ChargeLineID
    {
        None = 0,
        ChargeForwardAndBack = 1,
        LeapForward = 2,
        DeathKnight_HammerSpin = 3,
        DemonSolder_ThrowAxe = 4,
        Elite_Reaper_ThrowScythe = 5,
    }
}
