// Stand-in for UnityEngine.Graphics and RenderSettings (Unity engine): nothing is drawn; a command buffer's global values are applied.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { foreach (var c in buffer.commands.ToArray()) c(); }
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    // Named by a using alias in MapGeneratorV2; no member is used.
    public static class RenderSettings { }
}
