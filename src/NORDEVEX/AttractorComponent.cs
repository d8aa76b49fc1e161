/*
 * Holds attractor data. AttractedData pairs a type with a value and sub-id. AttractorComponent
 * stores the type, appear and idle stream animations, attract distance and speed, origin and
 * rotation, display values and extra parameters.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct AttractedData
    {
        public AttractorType type;
        public float value;
        public int subID;
    }

    public struct AttractorComponent : IComponentData
    {
        public AttractorType        attractorType;
        public StreamAnimationType  appearAnimationType;
        public StreamAnimationType  idleAnimationType;

        public int                  subID;

        public bool attracted;
        public float attractDistance;
        public bool useComponentDistance;

        public float speed;
        public float bonus;

        public float3 origin;
        public quaternion rotation;
        public short streamId;

        public float3 animationParams;
        public float displayFrame;

        public bool attractAnimation;
        public float targetScale;

        public float3 additionParameters; // .x for relic id or virtual enemy
        // .y for gold stage multiplier
    }

    /// <summary>
    /// Values are implicit and follow declaration order, from Experience 0 through Relic 6 and
    /// Invulnerable 10 to PotionIncreaseMeleePower 14. Inserting or reordering members changes the
    /// number behind every later member, including in stored data.
    /// </summary>
    public enum AttractorType
    {
        Experience,
        Healthpoint,
        Gold,
        Magnet,
        Weapon,
        Passive,
        Relic,
        Attack1,
        Attack2,
        Attack3,
        Invulnerable,

        ExpandInventory,

        MetaCurrency1,
        MetaCurrency2,

        PotionIncreaseMeleePower
    }
}
