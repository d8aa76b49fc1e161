// Stand-in for SCPE.Overlay (SC Post Effects, URP volume override): the intensity kept, no post effect.
using UnityEngine.Rendering;

namespace SCPE
{
    public sealed class Overlay : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
