using System;

namespace NORDEVEX
{
    /// <summary>
    /// One action the character can take (the dash), under the id the input and the items use.
    /// </summary>
    [Serializable]
    public class CharacterActionDefinition
    {
        public CharacterActionID actionID;
        public CharacterAction action;
    }
}
