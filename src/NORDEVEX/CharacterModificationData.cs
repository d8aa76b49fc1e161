using UnityEngine;
using System.Collections.Generic;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/CharacterModificationData")]
    public class CharacterModificationData : ScriptableObject
    {
        public List<ModificationEntry> entries;

        // Hàm này sẽ được gọi khi cần áp dụng các thay đổi lên một Transform cụ thể
        public void ApplyModification(Transform characterTransform)
        {
            foreach (var entry in entries)
            {
                // Transform.Find takes a name or path relative to characterTransform and does not
                // search deeper. Entries with no match are skipped.
                Transform targetPart = characterTransform.Find(entry.name);
                if (targetPart != null)
                {
                    if (entry.material != null)
                    {
                        // Inactive renderers are collected too, so the material is set before
                        // the part is shown.
                        var rendererComponents = targetPart.GetComponentsInChildren<MeshRenderer>(true);
                        var skinMeshRenderers = targetPart.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                        foreach (var rendererComponent in rendererComponents)
                        {
                            rendererComponent.sharedMaterial = entry.material;
                        }

                        foreach (var skinned in skinMeshRenderers)
                        {
                            skinned.sharedMaterial = entry.material;
                        }
                    }

                    // Visibility is applied even when the entry has no material.
                    targetPart.gameObject.SetActive(entry.visibility);
                }
            }
        }
    }
}
