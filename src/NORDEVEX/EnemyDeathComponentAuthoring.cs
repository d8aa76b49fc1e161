/*
 * Builds an EnemyDeathComponent for the converted entity from inspector values. These are an enemy
 * ID, frame and playback timing, sink timing and three flags, copied one to one into a zeroed
 * struct and added in a single call.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent allows one instance per GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class EnemyDeathComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyDeathComponent), "enemyID")]
        public EnemyID enemyID;

        [RegisterBinding(typeof(EnemyDeathComponent), "frameCount")]
        public float frameCount;

        [RegisterBinding(typeof(EnemyDeathComponent), "currentFrame")]
        public float currentFrame;

        [RegisterBinding(typeof(EnemyDeathComponent), "playbackSpeed")]
        public float playbackSpeed;

        [RegisterBinding(typeof(EnemyDeathComponent), "sinkFrame")]
        public float sinkFrame;

        [RegisterBinding(typeof(EnemyDeathComponent), "sinkTimer")]
        public float sinkTimer;

        [RegisterBinding(typeof(EnemyDeathComponent), "keepAlive")]
        public bool keepAlive;

        [RegisterBinding(typeof(EnemyDeathComponent), "isDeadPrefab")]
        public bool isDeadPrefab;

        [RegisterBinding(typeof(EnemyDeathComponent), "sinkActive")]
        public bool sinkActive;

        /// <summary>
        /// currentFrame, sinkTimer and sinkActive are copied as authored, so they set the
        /// component's starting state. A playbackSpeed of 0 or a negative frameCount is not
        /// rejected here.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EnemyDeathComponent);
            data.enemyID = this.enemyID;
            data.frameCount = this.frameCount;
            data.currentFrame = this.currentFrame;
            data.playbackSpeed = this.playbackSpeed;
            data.sinkFrame = this.sinkFrame;
            data.sinkTimer = this.sinkTimer;
            data.keepAlive = this.keepAlive;
            data.isDeadPrefab = this.isDeadPrefab;
            data.sinkActive = this.sinkActive;

            dstManager.AddComponentData(entity, data);
        }
    }
}
