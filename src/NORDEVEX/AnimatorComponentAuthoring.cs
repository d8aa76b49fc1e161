/*
 * Converts animator settings into an AnimatorComponent on the entity. Convert copies each flag and
 * each AnimStateID field into the member of the same name, then adds the component through the
 * destination EntityManager.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AnimatorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.discard))]
        public bool discard;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.init))]
        public bool init;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.isTriggering))]
        public bool isTriggering;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.triggerState))]
        public AnimStateID triggerState;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.currentState))]
        public AnimStateID currentState;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.seekFrame))]
        public bool seekFrame;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.nextState))]
        public AnimStateID nextState;
        /// <summary>
        /// overrideInitialState and initialState are copied independently. Convert does not apply
        /// the override itself, so initialState is stored whether or not the flag is set.
        /// </summary>
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.overrideInitialState))]
        public bool overrideInitialState;
        [RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.initialState))]
        public AnimStateID initialState;


        /// <summary>
        /// Each AnimStateID is copied by value, so currentState, nextState and triggerState each
        /// start at their own authored value, not at initialState. The init, discard and seekFrame
        /// flags are likewise stored as authored.
        /// </summary>
        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            AnimatorComponent dataComp = new AnimatorComponent();
            dataComp.discard = discard;
            dataComp.init = init;
            dataComp.isTriggering = isTriggering;
            dataComp.triggerState = triggerState;
            dataComp.currentState = currentState;
            dataComp.seekFrame = seekFrame;
            dataComp.nextState = nextState;
            dataComp.overrideInitialState = overrideInitialState;
            dataComp.initialState = initialState;
            __dstManager.AddComponentData(__entity, dataComp);
        }
    }
}
