/*
 * Adds an EnemyInvincibleFrameComponent to the converted entity. It holds a flag, the AnimStateID
 * it is tied to, and a start and an end frame, each copied directly from the inspector.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EnemyInvincibleFrameComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), "isIframe")]
        public bool isIframe;

        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), "triggerState")]
        public AnimStateID triggerState;

        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), "startFrame")]
        public float startFrame;

        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), "endFrame")]
        public float endFrame;

        /// <summary>
        /// The frame pair is stored as authored, with no ordering check, and isIframe takes
        /// whatever starting value was ticked in the inspector.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EnemyInvincibleFrameComponent);
            data.isIframe = this.isIframe;
            data.triggerState = this.triggerState;
            data.startFrame = this.startFrame;
            data.endFrame = this.endFrame;

            dstManager.AddComponentData(entity, data);
        }
    }
}
