using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// Per-entity _EntityAge shader float with a generated authoring component.
    /// </summary>
    [GenerateAuthoringComponent]
    [MaterialProperty("_EntityAge", MaterialPropertyFormat.Float)]
    public struct EntityAge : IComponentData
    {
        public float Value;
    }
}
