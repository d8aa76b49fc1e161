/*
 * An empty ECS component with no data, so entities can only be tagged with it.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct TestTag : IComponentData
    {
    }
}
