/*
 * Serializable prefab entry with an integer chance and an instance-material flag.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct DecorPrefabChance
    {
        public GameObject prefab;
        public int chance;
        public bool useInstanceMaterial;
    }
}
