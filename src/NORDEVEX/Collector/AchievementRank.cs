/*
 * Single-member enum; Single is its only value and also its default (0).
 */
using System;

namespace NORDEVEX.Collector
{
    public enum AchievementRank
    {
        Single
    }
}
