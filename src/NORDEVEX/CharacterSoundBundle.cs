using System;

namespace NORDEVEX
{
    /// <summary>
    /// The sounds a character plays for one CharacterSoundID (CharacterData.audios).
    /// </summary>
    [Serializable]
    public class CharacterSoundBundle
    {
        public CharacterSoundID soundID;
        public AudioBundle bundle;
    }
}
