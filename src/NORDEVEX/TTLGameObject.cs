/*
 * Pairs an object id with its float time to live.
 */
namespace NORDEVEX
{
    public struct TTLGameObject
    {
        public float ttl;
        public int objectID;
    }
}
