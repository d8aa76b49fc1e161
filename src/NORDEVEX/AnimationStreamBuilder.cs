/*
 * Turns serialized frame streams into read-only blob assets and samples them by fractional frame.
 * The Build overloads copy each frame value into a blob array and store the frame count and
 * playback speed beside it. They return a persistent reference that the caller must dispose. The
 * two Sample methods clamp the requested frame into the stored range and blend linearly between
 * the two nearest frames, one for scalar streams and one for float3 streams.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Physics;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine.Jobs;

namespace NORDEVEX
{
    public struct NativeAnimationStreamDesc
    {
        public float speed;
        public int frameCount;
        public BlobArray<float> scaleStream;

        /// <summary>
        /// Clamps to [0, frameCount-1] and lerps between the surrounding frames. For example, with
        /// frames {0, 10, 20} and displayFrame 1.25, indices 1 and 2 give progress 0.25 and a
        /// result of 12.5. At the last frame both indices are equal, so progress is set to 0
        /// instead of calling unlerp with a zero-width range.
        /// </summary>
        public float Sample(float displayFrame)
        {
            displayFrame = math.clamp(displayFrame, 0, frameCount - 1);
            int firstIndex = math.max(0, (int)math.floor(displayFrame));
            int secondIndex = math.min(frameCount - 1, firstIndex + 1);
            float progress = firstIndex == secondIndex ? 0 : math.unlerp(firstIndex, secondIndex, displayFrame);
            return math.lerp(scaleStream[firstIndex], scaleStream[secondIndex], progress);
        }
    }

    public struct NativeAnimationStream3Desc
	{
        public float speed;
        public int frameCount;
        public BlobArray<float3> stream3;

        /// <summary>
        /// Same clamp and blend as the scalar stream, applied to each float3 component.
        /// </summary>
        public float3 Sample(float displayFrame)
        {
            displayFrame = math.clamp(displayFrame, 0, frameCount - 1);
            int firstIndex = math.max(0, (int)math.floor(displayFrame));
            int secondIndex = math.min(frameCount - 1, firstIndex + 1);
            float progress = firstIndex == secondIndex ? 0 : math.unlerp(firstIndex, secondIndex, displayFrame);
            return math.lerp(stream3[firstIndex], stream3[secondIndex], progress);
        }
    }

    public class AnimationStreamBuilder
	{
        public static BlobAssetReference<NativeAnimationStreamDesc> Build(AnimationStreamDataDescription streamDesc)
		{
            return Build(streamDesc.scaleStream, streamDesc.speed);
        }

        public static BlobAssetReference<NativeAnimationStream3Desc> Build(AnimationStream3DataDescription streamDesc)
        {
            return Build(streamDesc.stream3, streamDesc.speed);
        }

        /// <summary>
        /// The root and its frame array must both be allocated through this one builder before
        /// CreateBlobAssetReference packs them into a single persistent allocation.
        /// </summary>
        public static BlobAssetReference<NativeAnimationStream3Desc> Build(VectorStream3 stream3 , float streamSpeed)
		{
            var builder = new BlobBuilder(Allocator.Temp);
            ref NativeAnimationStream3Desc desc = ref builder.ConstructRoot<NativeAnimationStream3Desc>();

            desc.speed = streamSpeed;
            int frameLength = stream3.stream.Length;
            desc.frameCount = frameLength;

            BlobBuilderArray<float3> array = builder.Allocate(ref desc.stream3, frameLength);

            for (int i = 0; i < frameLength;i++)
			{
                array[i] = stream3.stream[i];
            }

            BlobAssetReference<NativeAnimationStream3Desc> catodioptrique = builder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);

            // The builder holds only temporary memory; the returned reference stays valid until
            // the caller disposes it.
            builder.Dispose();
            return catodioptrique;
        }


        public static BlobAssetReference<NativeAnimationStreamDesc> Build(VectorStream vectorStream, float streamSpeed )
        {
            var builder = new BlobBuilder(Allocator.Temp);
            ref NativeAnimationStreamDesc desc = ref builder.ConstructRoot<NativeAnimationStreamDesc>();

            desc.speed = streamSpeed;
            int frameLength = vectorStream.stream.Length;
            desc.frameCount = frameLength;

            BlobBuilderArray<float> array = builder.Allocate(ref desc.scaleStream, frameLength);

            for (int i = 0; i < frameLength; i++)
            {
                array[i] = vectorStream.stream[i];
            }

            BlobAssetReference<NativeAnimationStreamDesc> catodioptrique = builder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);

            builder.Dispose();
            return catodioptrique;
        }
    }
}
