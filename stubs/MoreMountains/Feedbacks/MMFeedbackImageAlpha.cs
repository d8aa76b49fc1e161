// Stand-in for MoreMountains.Feedbacks.MMFeedbackImageAlpha (MoreMountains): values kept, the image's alpha is not animated.
using UnityEngine.UI;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// Only the duration acts: Instant mode counts as zero seconds, the others as Duration.
    /// </summary>
    public class MMFeedbackImageAlpha : MMFeedback
    {
        public enum Modes { OverTime, Instant, ToDestination }
        public Image BoundImage;
        public Modes Mode = Modes.OverTime;
        public float Duration = 0.2f;
        public float CurveRemapOne = 1f;

        public override float FeedbackDuration { get => Mode == Modes.Instant ? 0f : Duration; set => Duration = value; }

        protected override void CustomPlayFeedback(UnityEngine.Vector3 position, float feedbacksIntensity = 1f) { }
    }
}
