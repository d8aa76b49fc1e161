/*
 * Converts an authored anchor into an entity with an EntityAnchorComponent, linking it to a host
 * through the entityHost GameObject. DeclareReferencedPrefabs registers that host so conversion
 * includes it. Convert then resolves the host to an Entity with GetPrimaryEntity and copies the
 * stream line ID, animation state, frame range, position, angle, command ID, flags, display frame
 * and speed one to one into a zeroed struct.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EntityAnchorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        /// <summary>
        /// Holds a GameObject rather than a value, so it carries no RegisterBinding and is turned
        /// into an Entity during Convert.
        /// </summary>
        public GameObject entityHost;

        [RegisterBinding(typeof(EntityAnchorComponent), "anchorStreamLineID")]
        public ChargeLineID anchorStreamLineID;

        [RegisterBinding(typeof(EntityAnchorComponent), "animStateID")]
        public AnimStateID animStateID;

        /// <summary>
        /// frameRange is bound as two elements: an authored (5, 20) becomes frameRange.x = 5 and
        /// frameRange.y = 20, and no check here keeps x below y.
        /// </summary>
        [RegisterBinding(typeof(EntityAnchorComponent), "frameRange.x", true)]
        [RegisterBinding(typeof(EntityAnchorComponent), "frameRange.y", true)]
        public float2 frameRange;

        [RegisterBinding(typeof(EntityAnchorComponent), "anchorPos.x", true)]
        [RegisterBinding(typeof(EntityAnchorComponent), "anchorPos.y", true)]
        [RegisterBinding(typeof(EntityAnchorComponent), "anchorPos.z", true)]
        public float3 anchorPos;

        [RegisterBinding(typeof(EntityAnchorComponent), "angle.x", true)]
        [RegisterBinding(typeof(EntityAnchorComponent), "angle.y", true)]
        [RegisterBinding(typeof(EntityAnchorComponent), "angle.z", true)]
        public float3 angle;

        [RegisterBinding(typeof(EntityAnchorComponent), "commandID")]
        public AbilityCommand.AbilityCommandID commandID;

        [RegisterBinding(typeof(EntityAnchorComponent), "notDependOnHost")]
        public bool notDependOnHost;

        [RegisterBinding(typeof(EntityAnchorComponent), "displayFrame")]
        public float displayFrame;

        [RegisterBinding(typeof(EntityAnchorComponent), "speed")]
        public float speed;

        [RegisterBinding(typeof(EntityAnchorComponent), "completed")]
        public bool completed;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EntityAnchorComponent);
            // Resolving the host relies on entityHost having been declared in
            // DeclareReferencedPrefabs, which conversion runs before Convert.
            data.entityHost = conversionSystem.GetPrimaryEntity(this.entityHost);
            data.anchorStreamLineID = this.anchorStreamLineID;
            data.animStateID = this.animStateID;
            data.frameRange = this.frameRange;
            data.anchorPos = this.anchorPos;
            data.angle = this.angle;
            data.commandID = this.commandID;
            data.notDependOnHost = this.notDependOnHost;
            data.displayFrame = this.displayFrame;
            data.speed = this.speed;
            data.completed = this.completed;

            dstManager.AddComponentData(entity, data);
        }

        /// <summary>
        /// Adds entityHost to this conversion's referenced prefab list, so the host exists as an
        /// entity when Convert looks it up.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, this.entityHost);
        }
    }
}
