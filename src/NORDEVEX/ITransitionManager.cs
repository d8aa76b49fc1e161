/*
 * Declares screen transitions in two pairs. TransitionIn and TransitionOut are indexed by volume,
 * and only TransitionOut's callback is optional. The directional pair takes a duration, an
 * optional callback and a resetState flag that defaults to false.
 */
using System;

namespace NORDEVEX
{
    public interface ITransitionManager
    {
        void TransitionIn(TransitionEffect effect, int volumeIndex, Action callbackAction);

        void TransitionOut(int volumeIndex, Action callbackAction = null);

        void TransitionInDirection(TransitionGraphicEffect effectDirection,
            float duration, Action callbackAction = null,
            bool resetState = false);

        void TransitionOutDirection(
            TransitionGraphicEffect effectDirection,
            float duration, Action callbackAction = null,
            bool resetState = false);
    }
}
