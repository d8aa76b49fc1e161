/*
 * Defines a stat database asset, its serializable entries, and SyncData, a value that reconciles
 * edits made on two sides.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stat")]
    public class StatManifest : ScriptableObject
    {
        public List<ListStat> list;
        public List<StructStatValue> allStat;
    }

    [System.Serializable]
    public struct StructStatValue
    {
        public string key;
        public string name;
        public bool haveOneDescription;
        public PowerUpStatID statID;
        
        public StructStatValue(string _key, string _name, PowerUpStatID powerUpStatID)
        {
            key = _key;
            name = _name;
            statID = powerUpStatID;
            haveOneDescription = false;
        }
    }
    
    [System.Serializable]
    public class ListStat
    {
        public List<StructStatValue> listStat;
    }
    
    public struct SyncData<T> where T : struct
    {
        bool isMonoModify;
        T value;
        
        public T Value => value;
        
        public void MonoSet(T newValue)
        {
            isMonoModify = true;
            value = newValue;
        }
        
        /// <summary>
        /// If MonoSet ran since the last Sync, the stored value is written into componentValue;
        /// otherwise the component's value is copied in. Either way the flag clears, so one MonoSet
        /// is pushed once.
        /// </summary>
        public void Sync(ref T componentValue)
        {
            if (isMonoModify) componentValue = value;
            else value = componentValue;
            isMonoModify = false;
        }
    }
}
