// Stand-in for UnityEngine.Rendering.CommandBuffer, RenderTargetIdentifier (Unity engine) and CommandBufferPool (SRP Core):
// drawing commands are accepted and dropped; global shader values are set when the buffer is executed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        readonly int nameID;
        readonly Texture texture;

        public RenderTargetIdentifier(int nameID) { this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { nameID = 0; texture = tex; }
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    public class CommandBuffer
    {
        internal readonly List<Action> commands = new List<Action>();

        public string name { get; set; } = "";

        public void Clear() => commands.Clear();
        public void SetGlobalFloat(string name, float value) => commands.Add(() => Shader.globalFloats[Shader.PropertyToID(name)] = value);

        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
        public void Blit(Texture source, RenderTargetIdentifier dest) { }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void CopyTexture(RenderTargetIdentifier src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            RenderTargetIdentifier dst, int dstElement, int dstMip, int dstX, int dstY) { }
    }

    public static class CommandBufferPool
    {
        /// <summary>
        /// Get always makes a new buffer, and Release only clears it. SRP Core's pool hands out
        /// released buffers again.
        /// </summary>
        public static CommandBuffer Get(string name) => new CommandBuffer { name = name };
        public static void Release(CommandBuffer buffer) => buffer.Clear();
    }
}
