// Stand-in for SCPE.Transition (SC Post Effects, URP volume override): progress and gradient texture kept, no post effect.
using UnityEngine.Rendering;

namespace SCPE
{
    public sealed class Transition : VolumeComponent
    {
        public ClampedFloatParameter progress = new ClampedFloatParameter(0f, 0f, 1f);
        public TextureParameter gradientTex = new TextureParameter(null);
    }
}
