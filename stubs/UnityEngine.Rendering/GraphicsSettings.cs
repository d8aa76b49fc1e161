// Stand-in for UnityEngine.Rendering.GraphicsSettings and RenderPipelineAsset (Unity engine): the current pipeline asset kept.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}
