using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary> Spawned by ATTACK entity only</summary>
    [GenerateAuthoringComponent]
    public struct ProjectileSFXComponent : IComponentData
    {
        /// <summary>
        /// Sound started after delayTime; isPlayed stops it from starting again.
        /// </summary>
        public GameSoundID          soundID;
        public float                delayTime;
        public bool                 isPlayed;
        public bool                 isStop;

        /// <summary>
        /// When set, instanceSoundID refers to the playing sound so it can be controlled.
        /// </summary>
        public bool                 isControllable;
        public int                  instanceSoundID;

        public bool                 isLoop;
        /// <summary>
        /// Two sound parameter values; each sound defines what they mean.
        /// </summary>
        public float2               parameter;
    }
}
