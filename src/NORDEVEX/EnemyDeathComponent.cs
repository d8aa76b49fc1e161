/*
 * Death playback for an enemy: enemy id, frame count, current frame and playback speed, plus sink
 * frame, timer and flag, a keep-alive flag and a dead-prefab marker.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct EnemyDeathComponent : IComponentData
    {
        public EnemyID              enemyID;
        public float                frameCount;
        public float                currentFrame;
        public float                playbackSpeed;
        
        public float                sinkFrame;
        public float                sinkTimer;
        public bool                 keepAlive;
        public bool                 isDeadPrefab;

        public bool                 sinkActive;
    }
}
