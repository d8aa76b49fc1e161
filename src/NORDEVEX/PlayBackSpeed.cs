using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// Per-entity _playbackSpeedMultiplier shader float with a generated authoring component.
    /// </summary>
    [GenerateAuthoringComponent]
	[MaterialProperty("_playbackSpeedMultiplier", MaterialPropertyFormat.Float)]
    public struct PlayBackSpeed : IComponentData
    {
        public float Value;
    }
}
