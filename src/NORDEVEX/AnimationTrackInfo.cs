/*
 * Serializable frame range with a playback speed; the frames are stored as floats.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{

    [Serializable]
    public struct AnimationTrackInfo
    {
        public float startFrame;
        public float endFrame;
        public float playbackSpeed;
    }
}
