/*
 * Layout for one ResolutionMode: shop item 3D positions, and inventory and shop scales whose Range
 * attribute limits inspector input to 0 to 1.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ResolutionDefinition
    {
        public ResolutionMode type;
        public ShopItem3DPositionDefinition shopItem3DPositions;
        [Range(0f, 1f)]
        public float inventoryRatioScale;
        [Range(0f, 1f)]
        public float shopRatioScale;
    }
}
