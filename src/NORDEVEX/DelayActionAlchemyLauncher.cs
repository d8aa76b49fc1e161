/*
 * Bundles two delays with three callbacks (blink, explosion, clearing entities); nothing here runs
 * them, so their timing and order are left to the code that reads it.
 */
using System;

namespace NORDEVEX
{
    public class DelayActionAlchemyLauncher
    {
        public float delayBeforeBlink;
        public float delayBeforeClear;
        public Action startBlink;
        public Action spawnExplosion;
        public Action clearEntities;

        public DelayActionAlchemyLauncher(float delayBeforeBlink, float delayBeforeClear, Action startBlink,
            Action spawnExplosion, Action clearEntities)
        {
            this.delayBeforeBlink = delayBeforeBlink;
            this.delayBeforeClear = delayBeforeClear;
            this.startBlink = startBlink;
            this.spawnExplosion = spawnExplosion;
            this.clearEntities = clearEntities;
        }
    }   
}
