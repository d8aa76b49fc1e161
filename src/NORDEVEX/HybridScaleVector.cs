using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// Bound to _HybridScaleVector; the field must stay float4 to match the format.
    /// </summary>
    [GenerateAuthoringComponent]
	[MaterialProperty("_HybridScaleVector", MaterialPropertyFormat.Float4)]
    public struct HybridScaleVector : IComponentData
    {
        #region Public Fields

        /// <summary>
        /// .x   = Scale by heroController.hero.LocalScale.x
        /// .yzw = Scale by itemController.currentType.WorldScale
        /// </summary>
        public float4 Value;

        #endregion
    }
}
