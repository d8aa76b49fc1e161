/*
 * An int sound id with an int count; the struct is not Serializable.
 */
namespace NORDEVEX
{
    public struct TrapSound
    {
        public int soundId;
        public int count;
    }
}
