// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite and ImageConversion (Unity engine): sizes and pixels kept, nothing drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        [Flags]
        public enum EXRFlags { None = 0, OutputAsFloat = 1, CompressZIP = 2, CompressRLE = 4, CompressPIZ = 8 }

        private TextureFormat m_Format = TextureFormat.RGBA32;
        private Color[] pixels;

        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and no mip levels are kept, unlike Unity, where true gives the
        /// texture a full mipmap chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
        }

        public TextureFormat format => m_Format;

        Color[] Pixels()
        {
            if (pixels == null || pixels.Length != m_Width * m_Height) pixels = new Color[m_Width * m_Height];
            return pixels;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels()[y * m_Width + x] = color;
        }
        internal Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, Math.Max(m_Width - 1, 0));
            y = Math.Clamp(y, 0, Math.Max(m_Height - 1, 0));
            return m_Width * m_Height == 0 ? new Color(0, 0, 0, 0) : Pixels()[y * m_Width + x];
        }

        // Copies from RenderTexture.active; nothing is ever drawn into one here, so the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        /// <summary>
        /// Apply does nothing here, unlike Unity, where it uploads the set pixels to the GPU;
        /// GetPixel and ToPng read the pixel array directly, so calling it changes nothing.
        /// </summary>
        public void Apply() { }

        // A PNG of the kept pixels (8-bit RGBA, rows from the top as PNG wants, Unity's row 0 is the bottom).
        internal byte[] ToPng()
        {
            int w = Math.Max(m_Width, 1), h = Math.Max(m_Height, 1);
            var raw = new MemoryStream();
            for (int r = 0; r < h; r++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    var c = GetPixel(x, h - 1 - r);
                    raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, w); BigEndian(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.ToPng();
        // No EXR writer here: an empty array.
        public static byte[] EncodeToEXR(this Texture2D tex, Texture2D.EXRFlags flags) => new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        /// <summary>
        /// depth and format are dropped here, unlike Unity, where the render texture keeps both.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; }

        public static RenderTexture active { get; set; }

        public void Release() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        /// <summary>
        /// readWrite is ignored and each call makes a new texture, unlike Unity, which reuses
        /// textures from a pool; ReleaseTemporary below gives nothing back to any pool here.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }
}
