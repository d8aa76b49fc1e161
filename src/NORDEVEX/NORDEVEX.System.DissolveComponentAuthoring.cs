/*
 * Adds a DissolveComponent carrying the single authored Value to the converted entity.
 */
using Unity.Entities;
using UnityEngine;


namespace NORDEVEX
{
    [DisallowMultipleComponent]
    
    public class DissolveComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(global::NORDEVEX.DissolveComponent), "Value")]
        public float Value = 0;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            DissolveComponent pd = new DissolveComponent();
            pd.Value = Value;
            dstManager.AddComponentData(entity, pd);
        }
    }
}
