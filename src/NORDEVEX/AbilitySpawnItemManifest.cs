using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// What each enemy ability spawn id spawns (loaded as Manifests/AbilitySpawnItemManifest): the
    /// prefab, whose EnemyProjectileComponent is the template of a projectile, and how it is
    /// spawned. A unit summon needs no prefab; its spawn info names the unit.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/AbilitySpawnItemManifest")]
    public class AbilitySpawnItemManifest : ScriptableObject
    {
        public List<AbilitySpawnItem> list;
    }

    [System.Serializable]
    public class AbilitySpawnItem
    {
        public AbilitySpawnID spawnID;
        public GameObject prefab;
        public AbilitySpawnInfo spawnInfo;
    }
}
