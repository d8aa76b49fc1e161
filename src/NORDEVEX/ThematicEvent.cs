using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A thematic event that ThematicEventChance weighs: which kind of event it is.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ThematicEvent")]
    public class ThematicEvent : ScriptableObject
    {
        public ThematicEventType eventType;
    }
}
