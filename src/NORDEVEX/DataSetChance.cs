/*
 * Serializable pair of a set id and its integer chance.
 */
namespace NORDEVEX
{
    [System.Serializable]
    public struct DataSetChance
    {
        public int setID;
        public int chance;
    }
}
