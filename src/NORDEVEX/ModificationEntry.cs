using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One change CharacterModificationData makes to a character: the part found by name (a path
    /// under the character), the material its renderers get (none keeps theirs) and whether it
    /// stays visible.
    /// </summary>
    [Serializable]
    public class ModificationEntry
    {
        public string name;
        public Material material;
        public bool visibility = true;
    }
}
