/*
 * Stores a list of ability entries as an asset; each entry pairs a collection ID with its fixed
 * ability info and a list of dynamic ability items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/AbilityCollectionManifest")]
    public class AbilityCollectionManifest :ScriptableObject
    {
        public List<AbilityCollectionItem> list;
    }

    [System.Serializable]
    public class AbilityCollectionItem
    {
        public AbilityCollectionID collectionID;
        public AbilityCollectionInfo abilityInfo;
        public List<abilityDynamicCollectionItem> dynamicAbilityInfo;
    }
}
