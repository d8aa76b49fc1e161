/*
 * Serializable proc settings: four switches, all false by default, plus a status effect ID and
 * tiered proc values; nothing here reads them.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public class ProcConfiguration
    {
        public bool useStatusEffectProc = false;
        public bool useProcHandlerBehavior = false;
        public bool useWeaponSecondaryStats = false;
        public bool usePresetProcValues = false;
        public StatusEffectID statusEffectID;
        public List<TieredProcValue> procValues;
    }
}
