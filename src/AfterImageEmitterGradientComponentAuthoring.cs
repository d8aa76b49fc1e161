/*
 * Copies one float4 set in the inspector onto the converted entity as an
 * AfterImageEmitterGradientComponent during GameObject-to-entity conversion. The four
 * RegisterBinding attributes tie the authoring field's x, y, z and w channels to the same channels
 * of the component's Value.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Burst;

[DisallowMultipleComponent]
public class AfterImageEmitterGradientComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
{
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.x", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.y", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.z", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.w", true)]
    public float4 Value;

    public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
    {
        var dstData = new AfterImageEmitterGradientComponent { Value = Value };
        dstManager.AddComponentData(entity, dstData);
    }
}
