/*
 * Serializable group of eight AudioBundle fields for sword and boss events; timeStopAnimLaunch is
 * the only non-audio field, a float that defaults to 0.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct FinalBossSwordAudioBundle
    {
        public AudioBundle swordFall_Up;
        public AudioBundle swordFall_StartFall;
        public AudioBundle swordFall_End;
        public AudioBundle swordSlashWave;
        public AudioBundle swordSpin;
        public AudioBundle swordCharge;
        public AudioBundle bossLaunch;
        public float       timeStopAnimLaunch;
        public AudioBundle bossDie;
    }
}
