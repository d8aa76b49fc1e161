/*
 * ScriptableObject holding a list of stream definitions, each of which samples an animation curve
 * at evenly spaced points. GenerateVStream fills a float array with frameCount samples.
 * GenerateGradient writes the samples as gray pixels into a texture one pixel high, whose width is
 * frameCount rounded up to a power of two. It then encodes that texture as EXR for HDR or PNG
 * otherwise.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

[CreateAssetMenu(menuName = "Database/VectorStreamGenerator")]
public class VectorStreamGenerator : ScriptableObject
{
    [System.Serializable]
    public struct StreamDefinition
    {
        public string streamName;
        public AnimationCurve animationCurve;
        public int frameCount;

        public void GenerateVStream()
        {
            Debug.Log("Generate with frameCount " + frameCount);

            // Accepts 1 to 65536 frames; any other count only logs.
            if (frameCount <= 0 || frameCount > 65536)
            {
                Debug.Log("Invalid Framecount");
                return;
            }

            var streamData = new float[frameCount];

            for (var i = 0; i < frameCount; i++)
            {
                // The remap stretches 0..frameCount-1 onto 0..frameCount, so the first sample
                // reads t=0 and the last t=1. With frameCount 5, i=2 gives 2.5 and then t=0.5.
                var new_x = math.remap(0, frameCount - 1, 0, frameCount, i);
                var t = Mathf.InverseLerp(0, frameCount, new_x);
                streamData[i] = animationCurve.Evaluate(t);
            }
        }

        public void GenerateGradient(bool isHDR)
        {
            if (frameCount <= 0)
            {
                Debug.Log("Invalid Framecount");
                return;
            }

            // Rounding up means 100 frames give 128 pixels, and the curve is then sampled once per
            // pixel rather than once per frame.
            var textureWidth = Mathf.NextPowerOfTwo(frameCount);
            Debug.Log("Gradient width " + textureWidth);

            // RGBAFloat keeps curve values outside 0..1 for HDR, while RGBA32 stores 8 bits per
            // channel.
            var curvTexture = new Texture2D(textureWidth, 1,
                isHDR ? TextureFormat.RGBAFloat : TextureFormat.RGBA32, false);

            for (var i = 0; i < textureWidth; i++)
            {
                var new_x = math.remap(0, textureWidth - 1, 0, textureWidth, i);
                var t = Mathf.InverseLerp(0, textureWidth, new_x);
                var grayScaleValue = animationCurve.Evaluate(t);
                var grayscaleColor = new Color(grayScaleValue, grayScaleValue, grayScaleValue);
                curvTexture.SetPixel(i, 0, grayscaleColor);
            }

            curvTexture.Apply();
            var bytes = isHDR ? curvTexture.EncodeToEXR(Texture2D.EXRFlags.CompressZIP) : curvTexture.EncodeToPNG();

            if (bytes == null)
            {
                Debug.LogError("Can't encode to Byte");
                return;
            }
        }
    }

    public List<StreamDefinition> streamDefinitions;
}
