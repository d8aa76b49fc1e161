/*
 * Defines three serializable holders: a set-bonus increase (count and effectiveness), a
 * description list with a Vector4 of values, and an in-game description type with its
 * PowerUpStatID list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct IncreaseSetBonusData
    {
        public int numberIncreaseBonus;

        public float bonusEffectiveness;
    }

    [System.Serializable]
    public struct Info
    {
        public List<string> description;
        
        public Vector4 value;
    }
    
    [System.Serializable]
    public struct InforDescriptionInGame
    {
        public DescriptionInGameType descriptionInGameType;
        public List<PowerUpStatID> powerUpStatIds;
    }
}
