/*
 * One collector event, passed by value: its type and amount plus the character, difficulty and
 * item fields that describe it.
 */
namespace NORDEVEX.Collector
{
    public struct CollectorEvent
    {
        public CollectorEventType eventType;
        public int value;
        
        public CharacterID characterID;
        public int difficultyID;
        public ItemTag itemTag;
        public ItemID itemID;
        public ItemRarity itemRarity;
    }
}
