/*
 * Declares per-run statistics. It has read-only totals for gold, damage and kills, and Add methods
 * that accumulate counts and experience. It also raises an elite-kill event carrying an int and
 * updates kills per ItemID in bulk.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    public interface IStatisticTracker
    {

        int GoldEarned { get; }

        float TotalDamageInARun { get; }

        int KillCount { get; }

        void AddEnemySpawn(EnemyID enemyID, int exp);


        void AddRawCharacterExperience(float exp);

        void AddKillCount(int c, bool killWhileStationary);

        void AddEliteKillCount(int c);

        void AddSuccubusKillCount(int c);

        void AddKillWithStatusEffectCount(int c);

        event Action<int> eventEliteKilled;

        void AddGoldEarned(int gold);

        /// <summary>
        /// Each tuple pairs an ItemID with an int count.
        /// </summary>
        void UpdateWeaponKillCount(List<Tuple<ItemID, int>> killByItemIDList);
    }
}
