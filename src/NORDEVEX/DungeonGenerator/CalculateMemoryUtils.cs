using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
public static class CalculateMemoryUtils
{
    // คำนวณขนาดของ Texture
    public static int CalculateTextureMemorySize(int width, int height, TextureFormat format)
    {
        // คำนวณ Bits per pixel ตาม format ของ Texture
        int bytesPerPixel = GetBitsPerPixel(format) / 8; // Convert bits to bytes
        // Formats below 8 bits per pixel give 0 bytes per pixel here; for the listed formats,
        // 256x256 RGBA32 is 262144 bytes plus 16.
        int sizeInBytes = width * height * bytesPerPixel;

        // เพิ่มขนาด overhead ของ Texture object (ประมาณ 16 ไบต์)
        int overhead = 16; // Texture header overhead

        return sizeInBytes + overhead;
    }

    // คำนวณขนาดของ Mesh (รวม Vertices และ Triangle indices)
    public static int CalculateMeshMemorySize(int vertexCount, int triangleCount, int normalsCount, int uvCount)
    {
        int vertexSize = vertexCount * 3 * 4;  // Vertex (Vector3 -> 12 bytes per vertex)
        int normalSize = normalsCount * 3 * 4; // Normals (Vector3 -> 12 bytes per normal)
        int uvSize = uvCount * 2 * 4;           // UVs (Vector2 -> 8 bytes per UV)
        // triangleCount is multiplied by 3, so it must be a count of triangles, not of indices.
        int triangleSize = triangleCount * 3 * 4; // Triangles (3 indices per triangle, 4 bytes per int)

        int overhead = 16; // Mesh overhead (16 bytes for internal structure)

        return vertexSize + normalSize + uvSize + triangleSize + overhead;
    }

    // ค่าความคำนวน Bits per pixel สำหรับ format texture
    public static int GetBitsPerPixel(TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.Alpha8:
                return 8;
            case TextureFormat.RGB24:
                return 24;
            case TextureFormat.RGBA32:
                return 32;
            default:
                // Formats not listed count as 32 bits, so compressed formats are overestimated.
                return 32; // Default to 32 bits per pixel for unknown formats
        }
    }
}
}
