using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A sphere that damages the hero, spawned by SkillObjectSpawner.SpawnDamageHeroAreaEntity.
    /// </summary>
    public struct DamageHeroAreaData
    {
        public Vector3 location;
        public float damage;
        public float duration;
        public bool isOneShot;
        public float radius;
    }
}
