/*
 * Serializable animation descriptions: a per-state record with current and next state ids, two
 * enter behaviours, a trigger sound, a frame range and playback speed; stream descriptions that
 * pair an animation type and speed with a VectorStream or VectorStream3; and a two-member Bezier
 * curve enum.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct AnimationSinkDownStreamDescription
    {
        public float playBackSpeed;
        public VectorStream scaleStream;
    }

    [Serializable]
    public struct AnimationStateInfo
    {
        public AnimStateID stateID;
        public AnimStateID nextStateID;
        /// <summary>
        /// Two behaviour slots let one state entry apply, for example, MovementLock and
        /// RotationLock together.
        /// </summary>
        public AnimStateBehaviourID enterStateBehaviour;
        public AnimStateBehaviourID additionalEnterStateBehaviour;
        public GameSoundID stateTriggerSoundID;
        public int frameStart;
        public int frameEnd;
        public float playbackSpeed;
    }

    [Serializable]
    public struct AnimationStream3DataDescription
    {
        public StreamAnimationType animationType;
        public float speed;
        public VectorStream3 stream3;
    }

    [Serializable]
    public struct AnimationStreamDataDescription
    {
        public StreamAnimationType animationType;
        public float speed;
        public VectorStream scaleStream;
    }

    [Serializable]
    public enum BezierCurveType
    {
        CurveI,
        CurveFromAir,
    }
}
