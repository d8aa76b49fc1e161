using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Marks the sword final boss's weapon object (WeaponGravityData drops it under physics).
    /// </summary>
    public class FinalBossSwordWeapon : MonoBehaviour
    {
    }
}
