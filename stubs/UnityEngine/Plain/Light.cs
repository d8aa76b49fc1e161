// Stand-in for UnityEngine.Light (Unity engine): settings kept, nothing lit.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
