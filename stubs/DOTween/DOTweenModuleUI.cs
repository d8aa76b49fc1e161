// Stand-in for DG.Tweening.DOTweenModuleUI (DOTween's UI module): the CanvasGroup and Graphic shortcuts the game calls (Image and TextMeshPro are Graphics).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            To(() => target.color, x => target.color = x, endValue, duration, target);

        // Only the alpha moves, as DOTween's alpha-only color tween: the color's other channels are read each step.
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            var t = To(() => target.color, x => { var c = target.color; c.a = x.a; target.color = c; }, new Color(0f, 0f, 0f, endValue), duration, target);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target) =>
            TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped)).SetTarget(target);
    }
}
