// Stand-in for DOTween's plugin options (DG.Tweening.Plugins.Options): the option types that name a TweenerCore.
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { void Reset(); }

    public struct FloatOptions : IPlugOptions { public bool snapping; public void Reset() => snapping = false; }
    public struct NoOptions : IPlugOptions { public void Reset() { } }
    public struct VectorOptions : IPlugOptions { public bool snapping; public void Reset() => snapping = false; }
    public struct ColorOptions : IPlugOptions { public bool alphaOnly; public void Reset() => alphaOnly = false; }
}
