// Stand-in for UnityEngine.CanvasRenderer (Unity engine, UI module): a marker component, nothing drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}
