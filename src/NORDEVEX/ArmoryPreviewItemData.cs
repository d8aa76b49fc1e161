using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// How the armory preview model floats above the table: where it spawns and how it is turned
    /// (weapons have their own values), the bob curve with its speed and height, and the scale
    /// added to the base preview scale.
    /// </summary>
    [Serializable]
    public struct ArmoryPreviewItemData
    {
        public float speedItemDynamic;
        public Vector3 offsetSpawnItem;
        public Vector3 offsetSpawnWeaponItem;
        public Vector3 offsetItemRotation;
        public Vector3 offsetWeaponItemRotation;
        public AnimationCurve animationItemDynamic;
        public float animationScale;
        public Vector3 itemScale;
    }
}
