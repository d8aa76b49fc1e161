/*
 * Three float scales: strength, magic and dexterity.
 */
namespace NORDEVEX
{
    public struct CompactTieredDamage
    {
        public float strengthScale;
        public float magicScale;
        public float dexterityScale;
    }
}
