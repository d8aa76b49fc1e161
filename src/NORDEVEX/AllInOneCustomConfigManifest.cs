/*
 * Applies per-item material overrides stored in an editor-created asset. MaterialConfig looks up
 * the first AllInOneWeapon whose itemID matches and pushes each of its properties onto the given
 * Material, choosing the setter by property type. Entries are applied in list order, so a later
 * entry for the same reference overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/AllInOneCustomConfigManifest")]
    public class AllInOneCustomConfigManifest : ScriptableObject
    {
        public List<AllInOneWeapon> combineConfigAllInOne;
        
        public void MaterialConfig(Material material, ItemID itemID)
        {
            // The null-conditional leaves result null when the list itself is unassigned, so a
            // missing list and an unknown item both return early without touching the material.
            var result = combineConfigAllInOne?.Find(x => x.itemID == itemID);
            if (result == null || !result.IsNotNull) return;
            
            foreach (var combine in result.allInOneProperties)
            {
                switch (combine.typeProperty)
                {
                    case AllInOneTypeProperty.Keyword:
                        if(combine.enableKeyword)
                            material.EnableKeyword(combine.reference);
                        else
                            material.DisableKeyword(combine.reference);
                        break;
                    case AllInOneTypeProperty.Bool:
                        // Bool properties are stored as floats, with true as 1 and false as 0.
                        material.SetFloat(combine.reference, combine.boolReference ? 1 : 0);
                        break;
                    case AllInOneTypeProperty.Float:
                        material.SetFloat(combine.reference, combine.floatReference);
                        break;
                    case AllInOneTypeProperty.Vector2:
                        // Vector2 and Vector3 values convert to Vector4 with zero in the unused
                        // components, e.g. (2,3) becomes (2,3,0,0).
                        material.SetVector(combine.reference, combine.vector2Reference);
                        break;
                    case AllInOneTypeProperty.Vector3:
                        material.SetVector(combine.reference, combine.vector3Reference);
                        break;
                    case AllInOneTypeProperty.RenderQueue:
                        material.renderQueue = combine.renderQueue;
                        break;
                    case AllInOneTypeProperty.Texture:
                        var texture = combine.textureProperty.texture;
                        // With no texture assigned, tiling and offset are skipped too and only a
                        // log line is written.
                        if (texture != null)
                        {
                            material.SetTexture(combine.reference, texture);
                            material.SetTextureScale(combine.reference, combine.textureProperty.tiling);
                            material.SetTextureOffset(combine.reference, combine.textureProperty.offset);
                        }
                        else
                        {
                            Debug.Log($"Reference: {combine.reference} is null texture");
                        }
                        break;
                    case AllInOneTypeProperty.Color:
                        material.SetColor(combine.reference, combine.color);
                        break;
                }
            }
        }
    }

    [Serializable]
    public class AllInOneWeapon
    {
        public ItemID itemID;
        public List<AllInOneProperty> allInOneProperties;
        
        /// <summary>
        /// False for a null or empty list, in which case MaterialConfig leaves the material
        /// unchanged.
        /// </summary>
        public bool IsNotNull => allInOneProperties != null && allInOneProperties.Count > 0;
    }
    
}
