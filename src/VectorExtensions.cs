/*
 * The case of the name picks the return type: ToPinnedY gives a Vector3 and toPinnedY a float3,
 * each with y set to zero. toY keeps x and z and puts in the given height. normalizesafe returns
 * defaultValue, which is zero unless given, for a vector too short to normalize.
 */
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Conversions between UnityEngine and Unity.Mathematics vectors, and flattening onto the ground
/// plane (y = 0).
/// </summary>
public static class VectorExtensions
{
    public static Vector3 ToPinnedY(this Vector3 vector)
    {
        return new Vector3(vector.x, 0f, vector.z);
    }

    public static Vector3 ToPinnedY(this float3 vector)
    {
        return new Vector3(vector.x, 0f, vector.z);
    }

    public static float3 toPinnedY(this float3 vector)
    {
        return new float3(vector.x, 0f, vector.z);
    }

    public static float3 toY(this Vector3 vector, float y)
    {
        return new float3(vector.x, y, vector.z);
    }

    public static float3 ToFloat3(this Vector3 vector)
    {
        return new float3(vector.x, vector.y, vector.z);
    }

    public static Vector3 ToVector3(this float3 vector)
    {
        return new Vector3(vector.x, vector.y, vector.z);
    }

    public static float3 normalizesafe(this float3 vector, float3 defaultValue = default)
    {
        return math.normalizesafe(vector, defaultValue);
    }
}
