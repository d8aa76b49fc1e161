/*
 * Per-entity _ScaleVertexPosition as a float2, matching the Float2 format, with a generated
 * authoring component.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
	[MaterialProperty("_ScaleVertexPosition", MaterialPropertyFormat.Float2)]
    public struct ScaleVertexPositionComponent : IComponentData
    {
        public float2 Value;
    }
}
