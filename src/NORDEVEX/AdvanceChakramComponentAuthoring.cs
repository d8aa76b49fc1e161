/*
 * Converts an authored GameObject into an entity that carries one AdvanceChakramComponent, whose
 * fields start as the values set on this MonoBehaviour. During conversion, Convert builds a new
 * component, copies each public field into the member of the same name, and adds it to the entity
 * through the destination EntityManager. The RegisterBinding attributes pair each authoring field
 * with its component member by name, and vector fields register one binding per axis. Nothing is
 * checked or derived here, so every value set in the inspector, including timers, angles and
 * positions, is exactly what the entity starts with.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent limits a GameObject to one copy of this authoring script, so only
    /// one set of chakram values is converted for each GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class AdvanceChakramComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// The five flags below are copied one by one. Convert does not check that only one of them
        /// is set, so any combination authored here reaches the entity unchanged.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.followCharacter))]
        public bool followCharacter;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardMove))]
        public bool forwardMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveMove))]
        public bool curveMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.circleMove))]
        public bool circleMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.endingMove))]
        public bool endingMove;
        /// <summary>
        /// Each float3 gets three RegisterBinding entries, one each for x, y and z. Each entry
        /// builds the member name with nameof plus an axis suffix, so renaming the component member
        /// without this reference fails to compile instead of leaving a stale binding.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".z", true)]
        public float3 posStartProjectilingOrigin;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".z", true)]
        public float3 posStartProjectiling;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".z", true)]
        public float3 nextPosProjectiling;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".z", true)]
        public float3 lastPosProjectiling;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".z", true)]
        public float3 forwardDirection;
        /// <summary>
        /// Speed values are copied without clamping, so zero or negative speeds reach the component
        /// exactly as authored.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedBeginForwardMove))]
        public float speedBeginForwardMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedForwardMove))]
        public float speedForwardMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.virtualDistanceCurve))]
        public float virtualDistanceCurve;
        /// <summary>
        /// p0, p1 and p2 are stored as separate points, and their scaleP0curve to scaleP2curve
        /// factors are stored as separate floats. Convert never multiplies a point by its scale;
        /// each value is copied on its own.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".z", true)]
        public float3 p0;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".z", true)]
        public float3 p1;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".z", true)]
        public float3 p2;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP0curve))]
        public float scaleP0curve;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP1curve))]
        public float scaleP1curve;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP2curve))]
        public float scaleP2curve;
        /// <summary>
        /// angleCurve is copied as a raw float with no unit conversion, so it keeps whatever unit
        /// the inspector value was entered in.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.angleCurve))]
        public float angleCurve;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".z", true)]
        public float3 posCharacterAtStartCurving;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".z", true)]
        public float3 curveDirection;
        /// <summary>
        /// timerMoveCurve and durationMoveCurve are copied side by side. Nothing here keeps the
        /// timer below the duration or guards against a zero duration.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.timerMoveCurve))]
        public float timerMoveCurve;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.durationMoveCurve))]
        public float durationMoveCurve;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedCurving))]
        public float speedCurving;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.increaseSpeedCurveFactor))]
        public float increaseSpeedCurveFactor;
        /// <summary>
        /// posCharacterAtCircling and posChakramCircling are two independent float3 values. Each is
        /// copied as authored, and neither is computed from the other.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".z", true)]
        public float3 posCharacterAtCircling;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".x", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".y", true)]
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".z", true)]
        public float3 posChakramCircling;
        /// <summary>
        /// angleCircleMove and totalCircleAngle are copied as raw floats. Their relationship is not
        /// checked, so a current angle larger than the total is stored as is.
        /// </summary>
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.angleCircleMove))]
        public float angleCircleMove;
        [RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.totalCircleAngle))]
        public float totalCircleAngle;


        /// <summary>
        /// Called by the conversion system with the entity created for this GameObject. The
        /// component is filled entirely from the authoring fields, then attached to that entity.
        /// </summary>
        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // A new struct starts with every member at its default value. Every member is then
            // overwritten from its matching field, and because each assignment targets a different
            // member, the order of the lines does not affect the result.
            AdvanceChakramComponent dataComp = new AdvanceChakramComponent();
            dataComp.followCharacter = followCharacter;
            dataComp.forwardMove = forwardMove;
            dataComp.curveMove = curveMove;
            dataComp.circleMove = circleMove;
            dataComp.endingMove = endingMove;
            // float3 is a value type, so each assignment copies all three axes. Changing an
            // authoring field after conversion does not change the component already added.
            dataComp.posStartProjectilingOrigin = posStartProjectilingOrigin;
            dataComp.posStartProjectiling = posStartProjectiling;
            dataComp.nextPosProjectiling = nextPosProjectiling;
            dataComp.lastPosProjectiling = lastPosProjectiling;
            dataComp.forwardDirection = forwardDirection;
            dataComp.speedBeginForwardMove = speedBeginForwardMove;
            dataComp.speedForwardMove = speedForwardMove;
            dataComp.virtualDistanceCurve = virtualDistanceCurve;
            dataComp.p0 = p0;
            dataComp.p1 = p1;
            dataComp.p2 = p2;
            dataComp.scaleP0curve = scaleP0curve;
            dataComp.scaleP1curve = scaleP1curve;
            dataComp.scaleP2curve = scaleP2curve;
            dataComp.angleCurve = angleCurve;
            dataComp.posCharacterAtStartCurving = posCharacterAtStartCurving;
            dataComp.curveDirection = curveDirection;
            dataComp.timerMoveCurve = timerMoveCurve;
            dataComp.durationMoveCurve = durationMoveCurve;
            dataComp.speedCurving = speedCurving;
            dataComp.increaseSpeedCurveFactor = increaseSpeedCurveFactor;
            dataComp.posCharacterAtCircling = posCharacterAtCircling;
            dataComp.posChakramCircling = posChakramCircling;
            dataComp.angleCircleMove = angleCircleMove;
            dataComp.totalCircleAngle = totalCircleAngle;
            // The component is attached only after every member is set, so the entity never
            // receives a partly filled value.
            __dstManager.AddComponentData(__entity, dataComp);
        }
    }
}
