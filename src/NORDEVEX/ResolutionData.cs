using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The shop and inventory layout for each screen aspect.
    /// </summary>
    [CreateAssetMenu(menuName = "NORDEVEX/Resolution Data")]
    public class ResolutionData : ScriptableObject
    {
        public List<ResolutionDefinition> definitions = new List<ResolutionDefinition>();

        /// <summary>
        /// The definition for the mode, or the first one when the mode has none.
        /// </summary>
        public ResolutionDefinition GetResolutionData(ResolutionMode mode)
        {
            foreach (var definition in definitions)
            {
                if (definition.type == mode) return definition;
            }
            return definitions.Count > 0 ? definitions[0] : default;
        }
    }
}
