// Stand-in for URP (UnityEngine.Rendering.Universal): pipeline asset, renderer data (UniversalRendererData) and features, ColorAdjustments, DecalProjector; values kept.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        // The game reads this private list by reflection (RenderFeaturesProvider).
        ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[1];
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();

        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
        /// <summary>
        /// This does nothing here. In URP it marks the data as changed so that the renderer is
        /// rebuilt on its next use.
        /// </summary>
        public void SetDirty() { }
    }

    public class UniversalRendererData : ScriptableRendererData { }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        bool m_Active = true;

        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 pivot { get; set; } = new Vector3(0f, 0f, 0.5f);
    }
}
