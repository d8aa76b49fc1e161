// Stand-in for MoreMountains.Tools.MMProgressBar (MoreMountains): the bar's value kept, nothing drawn.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        [NonSerialized] public float BarProgress;
        [NonSerialized] public float BarTarget;

        public virtual void UpdateBar01(float normalizedValue) => BarProgress = BarTarget = Mathf.Clamp01(normalizedValue);
    }
}
