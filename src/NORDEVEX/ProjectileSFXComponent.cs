using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// isPlayed, isStop and instanceSoundID are runtime state that shares this struct with the
    /// designer settings.
    /// </summary>
    // Spawned by ATTACK entity only
    [GenerateAuthoringComponent]
    public struct ProjectileSFXComponent : IComponentData
    {
        public GameSoundID soundID;
        public float delayTime;
        public bool isPlayed;
        public bool isStop;
        public bool isControllable;
        public int instanceSoundID;
        public bool isLoop;
        public float2 parameter;
    }
}
