/*
 * Maps a normalized progress value in 0..1 to an eased value for the chosen curve, for driving
 * tweens. Inputs at or below 0 return 0, and inputs at or above 1 return 1, before any curve is
 * evaluated. Most curves run from 0 to 1, with Back and Elastic overshooting that range in
 * between. Custom and Gauss are bell shapes instead of ramps.
 */
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// 트윈을 만들수있으신 만능재주꾼
    /// Linear interpolation과 Easing법칙에 관한 클래스
    /// </summary>
    public static class InterpolationKit
    {

        /// <summary>
        /// Overshoot amount for the Back curves; the factor 2.70158 used with it is this value plus
        /// one.
        /// </summary>
        private const float backCap = 1.70158f; // Back Capacitor
        /// <summary>
        /// Sets the oscillation period of the Elastic curves.
        /// </summary>
        private const float c4 = (2 * Mathf.PI) / 3; // Elastic Constant

        /// <summary>
        /// 트윈에 필요한 time값은 0~1 평가
        /// </summary>
        /// <param name="ease">트윈 모드</param>
        /// <param name="time">0~1의 값</param>
        /// <returns>트윈 값</returns>
        public static float Ease(InterporlationEases ease, float time)
        {
            if (time <= 0f) return 0f;
            if (time >= 1f) return 1f;

            switch (ease)
            {
                case InterporlationEases.Linear:
                    return time;

                case InterporlationEases.SineIn:
                    return 1 - math.cos((time * (math.PI / 2)));

                case InterporlationEases.SineOut:
                    return math.sin((time * (math.PI / 2)));

                case InterporlationEases.QuadraticIn:
                    return time * time;

                case InterporlationEases.QuadraticOut:
                    return 1 - (1 - time) * (1 - time);

                case InterporlationEases.CubicIn:
                    return time * time * time;

                case InterporlationEases.CubicOut:
                    return 1 - Mathf.Pow(1 - time, 3);

                case InterporlationEases.QuarticIn:
                    return time * time * time * time;

                case InterporlationEases.QuarticOut:
                    return 1 - Mathf.Pow(1 - time, 4);

                case InterporlationEases.ExponentialIn:
                    // Rises slowly, then steeply, e.g. time 0.5 gives 2^-5 = 0.03125.
                    return time == 0 ? 0 : Mathf.Pow(2, 10 * time - 10);

                case InterporlationEases.ExponentialOut:
                    return time >= 1f ? 1 : 1 - Mathf.Pow(2, -10 * time);

                case InterporlationEases.ElasticIn:
                    return -Mathf.Pow(2, 10 * time - 10) * Mathf.Sin((10 * time - 10.75f) * c4);

                case InterporlationEases.ElasticOut:
                    return Mathf.Pow(2, -10 * time) * Mathf.Sin((10 * time - 0.75f) * c4) + 1;

                case InterporlationEases.BackIn:
                    // Dips below zero before rising to 1, e.g. time 0.5 gives 0.3377 - 0.4254 =
                    // -0.0877.
                    return 2.70158f * time * time * time - backCap * time * time;

                case InterporlationEases.BackOut:
                    return 1 + 2.70158f * Mathf.Pow(time - 1, 3) + backCap * Mathf.Pow(time - 1, 2);

                case InterporlationEases.BounceOut:
                    {
                        // Four parabolic segments split at 1/2.75, 2/2.75 and 2.5/2.75. Since
                        // 7.5625 is 2.75 squared, the first segment reaches exactly 1 at its end.
                        // Each later bounce bottoms out higher, at 0.75, 0.9375 and 0.984375.
                        float n1 = 7.5625f;
                        float d1 = 2.75f;
                        if (time < 1 / d1)
                        {
                            return n1 * time * time;
                        }
                        else if (time < 2 / d1)
                        {
                            // The assignment shifts time to the segment centre before the second
                            // factor reads it, so both factors use the shifted value. For example,
                            // time 0.5 shifts to -0.0455, giving 7.5625 * 0.00207 + 0.75 ≈ 0.7656.
                            return n1 * (time -= 1.5f / d1) * time + 0.75f;
                        }
                        else if (time < 2.5f / d1)
                        {
                            return n1 * (time -= 2.25f / d1) * time + 0.9375f;
                        }
                        else
                        {
                            return n1 * (time -= 2.625f / d1) * time + 0.984375f;
                        }
                    }

                case InterporlationEases.BounceBack:
                    {
                        // The first 30% of progress falls from 1 to 0 along a quadratic. The
                        // remaining 70% is remapped to 0..1 and runs the same bounce as BounceOut.
                        float condition = .3f;

                        if (time < condition)
                        {
                            time /= condition;
                            return 1 - time * (2 - time);
                        }

                        float n1 = 7.5625f;
                        float d1 = 2.75f;

                        // For example, time 0.65 becomes 0.35 / 0.7 = 0.5, which gives about
                        // 0.7656 in the second segment.
                        time = (time - condition) / (1f - condition);

                        if (time < 1 / d1)
                        {
                            return n1 * time * time;
                        }
                        else if (time < 2 / d1)
                        {
                            return n1 * (time -= 1.5f / d1) * time + 0.75f;
                        }
                        else if (time < 2.5f / d1)
                        {
                            return n1 * (time -= 2.25f / d1) * time + 0.9375f;
                        }
                        else
                        {
                            return n1 * (time -= 2.625f / d1) * time + 0.984375f;
                        }
                    }

                case InterporlationEases.QuadOut:
                    // Same formula as QuadraticOut.
                    return 1 - (1 - time) * (1 - time);

                case InterporlationEases.Custom:
                    // Bell curve centred at 0.4 with width 0.6, rising from a floor of 0.4 to a
                    // peak of 1.0 at time 0.4.
                    return .6f * math.exp(-(math.pow((time - .4f), 2) / math.pow(-.6f, 2))) + .4f;

                case InterporlationEases.Gauss:
                    // Bell curve peaking at 1 at time 0.55 and falling toward 0 away from it, e.g.
                    // time 0.19 gives about 0.37.
                    return 1f * math.exp(-(math.pow(time - .55f, 2) / math.pow(-.36f, 2))) + 0f;

                default:
                    // An unlisted ease behaves as Linear.
                    return time;
            }
        }
    }
}
