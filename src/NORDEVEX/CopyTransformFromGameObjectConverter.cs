/*
 * During GameObject conversion, each object carrying CopyTransformFromGameObjectConverter gives
 * its converted entity a CopyTRSFromGOComponent holding the four copy flags. It also gives the
 * entity the object's Transform as a managed component, so the entity keeps a reference to the
 * source transform.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class CopyTransformFromGameObjectConverter : MonoBehaviour
    {
        public bool copyScale = false;
        public bool copyLocalToWorld = false;
        public bool copyTransform = false;
        public bool copyRotation = false;
    }

    public class CopyTransformFromGameObjectSystem : GameObjectConversionSystem
    {
        protected override void OnUpdate()
        {
            Entities.ForEach((CopyTransformFromGameObjectConverter from) =>
            {
                // GetPrimaryEntity returns the main entity converted from this GameObject.
                var entity = GetPrimaryEntity(from);
                
                var dstManager = DstEntityManager;
                dstManager.AddComponentData(entity, new CopyTRSFromGOComponent
                {
                    copyRotation = from.copyRotation,
                    copyScale = from.copyScale,
                    copyTransform = from.copyTransform,
                    copyLocalToWorld = from.copyLocalToWorld,
                });

                dstManager = DstEntityManager;
                // Adds the Transform object itself rather than a copy of its values.
                dstManager.AddComponentObject(entity, from.transform);
            });
        }
    }
}
