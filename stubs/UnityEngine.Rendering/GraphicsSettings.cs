// Stand-in for UnityEngine.Rendering.GraphicsSettings and RenderPipelineAsset (Unity engine): the project's pipeline asset
// (Unity's ProjectSettings/GraphicsSettings.asset) is read from Resources/Settings/RenderPipeline.json unless one is assigned.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static RenderPipelineAsset assigned;

        public static RenderPipelineAsset defaultRenderPipeline
        {
            get => assigned ?? Resources.Load<RenderPipelineAsset>("Settings/RenderPipeline");
            set => assigned = value;
        }
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}
