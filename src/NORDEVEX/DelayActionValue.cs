/*
 * DelayAction with an Enable flag that starts false and can only be switched on, never back off.
 */
using System;
namespace NORDEVEX { 
    public class DelayActionValue : DelayAction {
        
        public bool Enable { get; private set; }

        public DelayActionValue(float remainingTime, Action action) : base(remainingTime, action) {
            Enable = false;
        }

        public void SetEnable() {
            Enable = true;
        }
    }}
