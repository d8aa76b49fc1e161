/*
 * Per-entity _gameTimeAtFirstFrame shader float, with a generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
	[MaterialProperty("_gameTimeAtFirstFrame", MaterialPropertyFormat.Float)]
    public struct GameTimeFirstFrame : IComponentData
    {
        public float Value;
    }
}
