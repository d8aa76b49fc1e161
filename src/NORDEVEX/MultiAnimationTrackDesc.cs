using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// An AnimationTrackInfo list with a stored count; as a BlobArray, it is valid only inside a
    /// blob asset.
    /// </summary>
    public struct MultiAnimationTrackDesc
    {
        public int count;
        public BlobArray<AnimationTrackInfo> tracks;
    }
}
