/*
 * Completes the skill after the tiered wandering duration and does nothing else.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class FBS_Wandering : Skill
    {
        #region Fields

        public List<DValue<float>> wanderingDuration;
        #endregion
        #region Property

        private float WanderingDuration => GetCurrentTieredValue(wanderingDuration);
        #endregion
        #region Lifecycle
        
        protected override void OnExecute()
        {
            // The delayed Complete is registered with KillOnStop, tying it to the skill's stop.
            KillOnStop(DOVirtual.DelayedCall(WanderingDuration, Complete));
        }

        #endregion
    }
}
