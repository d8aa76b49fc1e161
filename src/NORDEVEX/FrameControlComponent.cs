/*
 * Animation frame control: fps and speed, track count with current and target track, a wrap flag,
 * a frame-seek request and result, and per-track data.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct FrameControlComponent : IComponentData
    {
        public float fps;
        public float speed;

        public int trackCount;
        public int currentTrackId;
        public int targetTrack;
        public bool wrapToBeginning;

        public bool seekFrame;
        public short targetFrame;

        /// <summary>
        /// tracks, trackSpeeds and trackPolicies each hold three entries, so at most three tracks
        /// fit.
        /// </summary>
        public int3 tracks;
        public float3 trackSpeeds;
        public int3 trackPolicies;

        public bool seekDone;
    }
}
