/*
 * Maps each weapon stat type to a .NET numeric format string and formats float values with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct WeaponStatFormat
    {
        public WeaponStatType type;
        
        /// x => value
        /// x:p{number of unit precision} => percent
        public string typeFormat;

        public WeaponStatFormat(WeaponStatType _type, string _typeFormat)
        {
            type = _type;
            typeFormat = _typeFormat;
        }

        public string GetStringValueWeaponStat(float value)
        {
            // Uses the current culture, so "P1" shows 0.25 as a percent with one decimal.
            return value.ToString(typeFormat);
        }
    }
    
    [CreateAssetMenu(menuName = "Database/Weapon Stat Format Manifest")]
    public class WeaponStatFormatManifest : ScriptableObject
    {
        public List<WeaponStatFormat> _weaponStatFormats;

        public WeaponStatFormat GetWeaponStatFormat(WeaponStatType type)
        {
            // Find returns the first match, or when none exists a default struct whose null
            // typeFormat makes ToString use the general format.
            return _weaponStatFormats.Find(x => x.type == type);
        }
    }
}
