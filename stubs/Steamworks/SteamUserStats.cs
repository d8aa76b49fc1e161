// Stand-in for Steamworks.NET's SteamUserStats (Steamworks): achievements kept in memory for the run (cleared by Host.Reset); nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();

        static SteamUserStats() { Host.ResetHooks.Add(achieved.Clear); }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return true;
        }
        public static bool SetAchievement(string pchName) { achieved.Add(pchName); return true; }
        public static bool StoreStats() => true;
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo) achieved.Clear();
            return true;
        }
    }
}
