/*
 * Static wrappers over the Steamworks user-stats API for unlocking, bulk-syncing and resetting
 * achievements, and for detecting a Steam Deck. Each one returns early with a warning when
 * SteamManager is not initialized.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace NORDEVEX
{
    public class SteamAchievement
    {
        public static void CompleteAchievement(string achievementName)
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamManager not initialized");
                return;
            }
            
            // Check if achievement is already unlocked
            SteamUserStats.GetAchievement(achievementName, out bool achievementAchived);
            if (achievementAchived)
            {
                return;
            }
            
            // SetAchievement only changes the local state; StoreStats then sends it to Steam.
            SteamUserStats.SetAchievement(achievementName);
            SteamUserStats.StoreStats();
        }
        
        public static void ResetAchievements()
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamManager must be initialized before using this function.");
                return;
            }
            
            // Passing true resets achievements as well as stats.
            SteamUserStats.ResetAllStats(true);
        }

        public static void CompleteAchievements(
            List<string> unsyncedAchievements, bool verbose)
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamManager not initialized");
                return;
            }
            
            // Unlike CompleteAchievement, this makes no already-unlocked check, and StoreStats is
            // called once after the whole list rather than once per entry.
            foreach (var achievementName in unsyncedAchievements)
            {
                bool set = SteamUserStats.SetAchievement(achievementName);
                if (verbose)
                {
                    Debug.Log($"CompleteAchievement {achievementName} {set}");
                }
            }

            SteamUserStats.StoreStats();
        }

        public static bool IsSteamDeck()
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamManager not initialized");
                return false;
            }
            
            return SteamManager.IsSteamDeck;
        }
    }
}
