/*
 * Pairs a remaining time with a callback; nothing here counts down or invokes it.
 */
using System;
namespace NORDEVEX { 
    public class DelayAction {
        public float remainingTime;
        public Action action;

        public DelayAction(float remainingTime, Action action) {
            this.remainingTime = remainingTime;
            this.action = action;
        }
    }   
}
