using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Base for a consumable's effect. Do runs it with the value of its ParameterizedRoutine; the
    /// tooltip text comes from the term "ROUTINE_" + i2Key.
    /// </summary>
    public abstract class NodeRoutine : ScriptableObject
    {
        public string i2Key;

        // Consumables whose effect runs elsewhere (the wildcard's dissolve) keep this no-op.
        public virtual void Do(float t1) { }

        // The stats this routine changes; none by default.
        public virtual List<PowerUpStatID> AffectingStats => new List<PowerUpStatID>();

        public virtual string FormatDescriptionValue(float val)
        {
            return val.ToString("0.##");
        }

        /// <summary>
        /// Fills {0} in the text with the routine's value. The plural text, when given, is used
        /// for any value other than 1. Without a text, the formatted value alone is returned.
        /// </summary>
        public virtual string Description(ParameterizedRoutine param, string text = "{0}", string textPlural = null)
        {
            var usedText = textPlural != null && !Mathf.Approximately(Mathf.Abs(param.value), 1f) ? textPlural : text;
            return usedText.Replace("{0}", FormatDescriptionValue(param.value));
        }
    }
}
