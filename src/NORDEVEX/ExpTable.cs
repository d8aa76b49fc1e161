/*
 * Serializable experience table: a list of gem entries, each with a chance and minimum and maximum
 * experience.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct ExpGemData
    {
        public float chance;
        public int minExp;
        public int maxExp;
    }

    [Serializable]
    public struct ExpTable
    {
        public List<ExpGemData> expGemDatas;
    }
}
