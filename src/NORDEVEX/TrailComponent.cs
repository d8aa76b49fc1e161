/*
 * Holds trail state: progress over distance, a progress maximum, an initialized flag and the
 * previous position.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct TrailComponent : IComponentData
    {
       public float progressOverDistance;
       public float progressMaximum;
       public bool initialized;
       public float3 prevPosition;
    }
}
