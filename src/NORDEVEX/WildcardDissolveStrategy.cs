/*
 * Replaces a wildcard grid item with a Cursed copy of an unlocked, unique, non-weapon item not yet
 * in the grid or temporary inventory, or dissolves it on a failed roll. Dissolve first looks for
 * candidates fitting at the wildcard's origin, then anywhere in the grid. SpawnTransform and
 * SpawnFailed drive DOTween sequences built by FadeItem, which puts copied materials onto the
 * renderers for the fade. StartAnimation precedes each sequence and EndAnimation ends it, while
 * UnlockPlace/LockPlace bracket the grid color.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/WildcardDissolveStrategy")]
    public class WildcardDissolveStrategy : ItemDissolveStrategy
    {
        /// <summary>
        /// Directions are tried in this order for each candidate, and the first that fits is used,
        /// so Right is preferred.
        /// </summary>
        private static readonly Dir[] dirs = {Dir.Right, Dir.Down, Dir.Up, Dir.Left}; 
        
        [Header("Fade animation data")] 
        [SerializeField] private float fadeStep = 0.03f;
        [SerializeField] private float fadeNoiseScale = 250;
        [SerializeField] private Color fadeColour = new Color(0.4f, 0.0f, 0.4f, 0.5f);
        
        [Header("General")]
        [SerializeField] private GameObject transformVfx;

        [Header("Transform in place")] 
        [SerializeField] private float oldItemFadeOutDuration = 0.4f;
        [SerializeField] private float newItemFadeInDuration = 0.6f;

        [Header("Transform to different location")]
        [SerializeField] private float bothItemFadeDuration = 1f;
        [SerializeField] private float newItemFadeInDelay = 0.2f;
        /// <summary>
        /// Counted from the end of newItemFadeInDelay. With the defaults, the new item's grid color
        /// returns 0.4 s into its sequence.
        /// </summary>
        [SerializeField] private float newItemGridColorAppearDelay = 0.2f;
        
        [Header("Consume failed")]
        [SerializeField] private GameObject failVfx;
        [SerializeField] private float failVfxDuration;
        /// <summary>
        /// Passed as the particle simulation speed and loop override for the fail VFX only.
        /// </summary>
        [SerializeField] private float failVfxSpeedup  = 1.8f;
        [SerializeField] private bool failVfxLoop;
        [SerializeField] private GameSoundID successSfx;
        [SerializeField] private GameSoundID failSfx;
        /// <summary>
        /// Probability handed to RGUtility.Chance before any replacement is searched.
        /// </summary>
        [SerializeField] private float failChance;
        
        [SerializeField] private InventoryItemManifest inventoryItemManifest;


        public float FailChance => failChance;
        
        private bool IsQualifiedStartingItem(IItemCollection itemCollection, IInventoryTemporary temporaryInventory, IUnlockStatusProvider unlockStatusProvider, InventoryItemData itemData)
        {
            bool isLocked;
            // A candidate must be unique, not a weapon, unlocked, and absent from both the grid
            // and the temporary inventory. The isLocked out value is not used.
            return itemData.isUnique && itemData is not InventoryWeaponData &&
                            unlockStatusProvider.IsItemUnlocked(itemData, out isLocked) &&
                            !itemCollection.ContainsItemData(itemData) && !temporaryInventory.ContainsItemData(itemData);
        }

        /// <summary>
        /// Appends to the sequence one tween driving _DissolveIntensity on every UberProp material
        /// copy, joins a _Fade tween per Glass material copy, then adds a cleanup callback. Shadows
        /// are off during the fade and restored afterwards. On fade-in the original materials are
        /// also put back, while on fade-out the callers remove the object right after.
        /// </summary>
        private void FadeItem(Sequence sequence, GameObject placedItem, float duration, bool isFadeIn)
        {
            List<Material> uberMaterials = new List<Material>();
            List<Material> advancedGlassMaterials = new List<Material>();

            var meshRenderers = placedItem.GetComponentsInChildren<MeshRenderer>(includeInactive: true);
            List<Material>[] materialByRenderers = isFadeIn ? new List<Material>[meshRenderers.Length] : null; // store all materials as some renderers may include non-fade materials
            ShadowCastingMode[] previousShadowCastingModes = new ShadowCastingMode[meshRenderers.Length];
            for (int rendererIndex = 0; rendererIndex < meshRenderers.Length; rendererIndex++)
            {
                var meshRenderer = meshRenderers[rendererIndex];

                var sharedMaterials = meshRenderer.sharedMaterials;
                for (var materialIndex = 0; materialIndex < sharedMaterials.Length; materialIndex++)
                {
                    var sharedMaterial = sharedMaterials[materialIndex];

                    if (materialByRenderers != null)
                    {
                        if (materialByRenderers[rendererIndex] == null)
                            materialByRenderers[rendererIndex] = new List<Material>();
                        materialByRenderers[rendererIndex].Add(sharedMaterial);
                    }

                    // Fade for uber shader
                    if (sharedMaterial.shader.name.Contains("UberProp"))
                    {
                        // The copy replaces the slot in the local array written back at 387, so
                        // dissolve values never change the shared material asset used by other
                        // objects.
                        var instantiatedItemMaterial = Instantiate(sharedMaterial);
                        sharedMaterials[materialIndex] = instantiatedItemMaterial;
                        uberMaterials.Add(instantiatedItemMaterial);
                    }
                    
                    // Fade for Advanced Glass
                    if (sharedMaterial.shader.name.Contains("Glass"))
                    {
                        var instantiatedItemMaterial = Instantiate(sharedMaterial);
                        sharedMaterials[materialIndex] = instantiatedItemMaterial;
                        advancedGlassMaterials.Add(instantiatedItemMaterial);
                    }

                }
                // The shadow mode is saved before shadows are forced off, so the cleanup callback
                // can restore it per renderer.
                previousShadowCastingModes[rendererIndex] = meshRenderers[rendererIndex].shadowCastingMode;
                meshRenderer.sharedMaterials = sharedMaterials;
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }

            // Fade-in tweens intensity from 1 to 0 and fade-out from 0 to 1. The keyword and
            // parameters are reapplied on every update, but the color only when it differs.
            sequence.Append(DOTween.To(() =>
            {
                return isFadeIn ? 1f : 0f;
            }, (value) =>
            {
                foreach (var uberMaterial in uberMaterials)
                {
                    if (uberMaterial.HasProperty("_DissolveColor") && uberMaterial.GetColor("_DissolveColor") != fadeColour)
                    {
                        uberMaterial.EnableKeyword("_DissolveColor");
                        uberMaterial.SetColor("_DissolveColor", fadeColour);
                    }

                    uberMaterial.SetFloat("_DissolveIntensity", value);
                    uberMaterial.SetFloat("_DissolveStep", fadeStep);
                    uberMaterial.SetFloat("_DissolveNoiseScale", fadeNoiseScale);
                    uberMaterial.EnableKeyword("_USEDISSOLVE");
                    uberMaterial.SetFloat("_USEDISSOLVE", 1.0f);
                }
            }, isFadeIn ? 0f : 1f, duration));

            foreach (var advancedGlassMaterial in advancedGlassMaterials)
            {
                // _Fade is read before the tween starts. Fade-in runs from 0 up to that value and
                // fade-out from it down to 0, in parallel with the uber tween through Join.
                var currentFade = advancedGlassMaterial.GetFloat("_Fade");
                sequence.Join(DOTween.To(() => isFadeIn ? 0 : currentFade, (value) => {
                    advancedGlassMaterial.SetFloat("_Fade", value);
                }, isFadeIn ? currentFade : 0, duration));
            }
            
            // Runs after both the uber tween and the joined glass tweens finish.
            sequence.AppendCallback(() =>
            {
                foreach (var uberItemMaterial in uberMaterials)
                    Destroy(uberItemMaterial);
                foreach (var advancedGlassMaterial in advancedGlassMaterials)
                    Destroy(advancedGlassMaterial);

                // restore the original shader state
                for (int rendererIndex = 0; rendererIndex < meshRenderers.Length; rendererIndex++)
                {
                    meshRenderers[rendererIndex].shadowCastingMode = previousShadowCastingModes[rendererIndex];
                }

                if (isFadeIn)
                {
                    for (int rendererIndex = 0; rendererIndex < meshRenderers.Length;
                         rendererIndex++)
                    {
                        // Puts back the original shared materials recorded before the copies
                        // replaced them, since the copies were just destroyed.
                        meshRenderers[rendererIndex].sharedMaterials = materialByRenderers[rendererIndex].ToArray();
                    }
                }
            });
        }

        /// <summary>
        /// Spawns the VFX as a sibling of the item, under its parent, moves every child to the
        /// parent's layer, and points MeshRenderer-shaped emitters at the item's first
        /// MeshRenderer. Speed-up is applied only when above 0 and looping only when loop is
        /// non-null. The caller owns the returned object and destroys it.
        /// </summary>
        private static GameObject SpawnAndInitialiseMeshVFX(GameObject vfxPrefab, GameObject parentObject, float optionalSpeedUp = 0f,
            bool? loop = null)
        {
            var vfxObject = Instantiate(vfxPrefab, parentObject.transform.parent);
            var layer = parentObject.transform.parent.gameObject.layer;
            vfxObject.SetLayer(layer);

            foreach (var childComponent in vfxObject.GetComponentsInChildren<Component>())
            {
                childComponent.gameObject.SetLayer(layer);
            }

            var particleSystems = vfxObject.GetComponentsInChildren<ParticleSystem>();
            MeshRenderer sourceMeshRenderer = parentObject.GetComponentInChildren<MeshRenderer>();
            foreach (var ps in particleSystems)
            {  
                if(ps.shape.shapeType == ParticleSystemShapeType.MeshRenderer)
                {
                    // Particle modules are struct handles that write through to the system, so
                    // setting the copy's field changes the emitter.
                    var shape = ps.shape;
                    shape.meshRenderer = sourceMeshRenderer;
                }

                if (optionalSpeedUp > 0f)
                {
                    var mainModule = ps.main;
                    mainModule.simulationSpeed = optionalSpeedUp;
                }

                if (loop != null)
                {
                    var mainModule = ps.main;
                    mainModule.loop = (bool) loop;
                }

                // Systems that did not start on their own are started here.
                if (!ps.isPlaying)
                {
                    ps.Play();
                }
            }

            return vfxObject;
        }

        private void SpawnSingularDissolve(IItemCollection itemCollection, PlacedItem placedItem, GameObject dissolveFx, float duration, float speedUp = 0f, bool? loop = null)
        {
            // The fade-out runs, then the VFX is destroyed, the item removed, and the animation
            // ended with the removed item.
            itemCollection.StartAnimation();
            
            var vfx = SpawnAndInitialiseMeshVFX(dissolveFx, placedItem.gameObject, speedUp, loop);
            Sequence itemSequence = DOTween.Sequence();
            FadeItem(itemSequence, placedItem.gameObject, duration, false);
            
            itemSequence.AppendCallback(() =>
            {
                Destroy(vfx);
                itemCollection.RemoveItem(placedItem);
                itemCollection.EndAnimation(placedItem);
            });
        }

        private void SpawnFailed(IItemCollection itemCollection, PlacedItem placedItem)
        {
            if (failSfx != GameSoundID.None)
            {
                CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>().PlayUISound(failSfx);    
            }
            
            SpawnSingularDissolve(itemCollection, 
                placedItem, failVfx, failVfxDuration, failVfxSpeedup, failVfxLoop);
        }

        private void SpawnTransform(IItemCollection itemCollection, PlacedItem placedItem, InsertItemInfo newItemInfo)
        {
            if (successSfx != GameSoundID.None)
            {
                CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>().PlayUISound(successSfx);    
            }
            
            // If the new item's footprint covers the old item's origin, the swap happens in place;
            // otherwise the new item appears elsewhere.
            if (newItemInfo.itemData.GetGridPositionList(newItemInfo.insertPosition, newItemInfo.itemDir).Contains(placedItem.GridOrigin))
            {
                // New item is to be placed in the same place as current item
                Transform oldItemGraphics = placedItem.transform.GetChild(0).GetChild(0);
                // A copy of the old visuals, two levels down, is made so they can still fade out
                // after the real item leaves the grid and frees its cells.
                Transform temporaryHolder = Instantiate(oldItemGraphics, oldItemGraphics.position,
                    oldItemGraphics.rotation, placedItem.transform.parent);
                itemCollection.RemoveItem(placedItem);
                
                var newPlacedItem = itemCollection.PlaceItemWithResult(new InstancedItem(newItemInfo.itemData, newItemInfo.itemRarity), newItemInfo.insertPosition, newItemInfo.itemDir, true);
                var newMeshRenderer = newPlacedItem.GetComponentInChildren<MeshRenderer>();
                // The new item stays hidden until the old copy has faded.
                newMeshRenderer.enabled = false;
                var spawnedVfx = SpawnAndInitialiseMeshVFX(transformVfx, newPlacedItem.gameObject);
                
                // Disable grid color
                itemCollection.UnlockPlace(newPlacedItem);
                itemCollection.StartAnimation();

                Sequence itemSequence = DOTween.Sequence();
                // One sequence: fade the copy out, then destroy it, relock, and show the new mesh,
                // then fade the new item in and end. With the defaults this takes 0.4 + 0.6 = 1.0
                // s.
                FadeItem(itemSequence, temporaryHolder.gameObject, oldItemFadeOutDuration, false);
                itemSequence.AppendCallback(() =>
                {
                    Destroy(temporaryHolder.gameObject);
                    itemCollection.LockPlace(newPlacedItem);

                    newMeshRenderer.enabled = true;
                });
                
                FadeItem(itemSequence, newPlacedItem.gameObject, newItemFadeInDuration, true);
                itemSequence.AppendCallback(() =>
                {
                    itemCollection.EndAnimation(placedItem);

                    Destroy(spawnedVfx);
                });
            }
            else
            {
                // New item is placed in a different place to the current item
                var oldItemVfx = SpawnAndInitialiseMeshVFX(transformVfx, placedItem.gameObject);
                itemCollection.StartAnimation();

                Sequence itemSequence = DOTween.Sequence();
                // The old item keeps its place in the collection until this fade ends, while the
                // new item's sequence below runs at the same time.
                FadeItem(itemSequence, placedItem.gameObject, bothItemFadeDuration, false);
                
                itemSequence.AppendCallback(() =>
                {
                    itemCollection.RemoveItem(placedItem);
                    Destroy(oldItemVfx);
                });
                
                var newItem = itemCollection.PlaceItemWithResult(new InstancedItem(newItemInfo.itemData, newItemInfo.itemRarity), newItemInfo.insertPosition, newItemInfo.itemDir, true);
                var newMeshRenderer = newItem.GetComponentInChildren<MeshRenderer>();
                newMeshRenderer.enabled = false;

                // Assigned inside a later callback; the lambdas share this captured variable.
                GameObject newItemVfx = null;
                
                itemCollection.UnlockPlace(newItem);
                
                Sequence newItemSequence = DOTween.Sequence();
                newItemSequence.AppendInterval(newItemFadeInDelay);
                
                newItemSequence.AppendCallback(() =>
                {
                    newMeshRenderer.enabled = true;
                    newItemVfx = SpawnAndInitialiseMeshVFX(transformVfx, newItem.gameObject);
                }
                );
                // At this point the sequence holds only the delay interval and a zero-length
                // callback, so its duration equals newItemFadeInDelay. With the defaults, 0.2 +
                // 0.2 = 0.4 s.
                float showGridColorDelay = newItemSequence.Duration(true) + newItemGridColorAppearDelay;
                FadeItem(newItemSequence, newItem.gameObject, bothItemFadeDuration, true);
                
                // Inserted at an absolute time, so the grid color comes back partway through the
                // fade-in, not after it.
                newItemSequence.InsertCallback(showGridColorDelay,
                    () =>
                    {
                        itemCollection.LockPlace(newItem);
                    });
                
                newItemSequence.AppendCallback(() =>
                {
                    Destroy(newItemVfx);
                    itemCollection.EndAnimation(placedItem);
                });
            }
        }
        
        public override void Dissolve(IItemCollection itemCollection, PlacedItem placedItem)
        {
            // A failed roll skips the search, and the wildcard goes through the fail dissolve.
            if (RGUtility.Chance(failChance))
            {
                SpawnFailed(itemCollection, placedItem);
                return;
            }
            
            // The wildcard is unlocked during the candidate search and locked again once a result
            // is chosen or the search fails.
            itemCollection.UnlockPlace(placedItem);
            
            var unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            var inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            
            List<InsertItemInfo> eligibleInsertItems = new List<InsertItemInfo>();
            foreach (var itemData in inventoryItemManifest.items)
            {
                if (IsQualifiedStartingItem(itemCollection, inventoryTemporary, unlockStatusProvider, itemData))
                {
                    foreach (var dir in dirs)
                    {
                        if (itemCollection.IsItemPlaceable(itemData, placedItem.GridOrigin, dir))
                        {
                            eligibleInsertItems.Add(new InsertItemInfo
                            {
                                itemData = itemData,
                                insertPosition = placedItem.GridOrigin,
                                itemDir = dir,
                                itemRarity = ItemRarity.Cursed,
                            });
                            // Each qualifying item adds at most one entry, for the first direction
                            // that fits.
                            break;
                        }

                        // Second try shifts the origin back by height - 1: for height 3 at (5,5),
                        // Down gives (5,3) and Up gives (3,5). Right and Left repeat the same
                        // position.
                        Vector2Int offsetPosition = placedItem.GridOrigin;
                        if (dir == Dir.Down)
                        {
                            offsetPosition -= new Vector2Int(0, itemData.height - 1);
                        } else if (dir == Dir.Up)
                        {
                            offsetPosition -= new Vector2Int(itemData.height - 1, 0);
                        }
                        if (itemCollection.IsItemPlaceable(itemData, offsetPosition, dir))
                        {
                            eligibleInsertItems.Add(new InsertItemInfo
                            {
                                itemData = itemData,
                                insertPosition = offsetPosition,
                                itemDir = dir,
                                itemRarity = ItemRarity.Cursed,
                            });
                            break;
                        }
                    }
                }
            }
            
            InsertItemInfo? insertItemInfo = null;
            if (eligibleInsertItems.Count > 0)
            {
                // Pick chooses one of the candidates found at the wildcard's own position.
                insertItemInfo = eligibleInsertItems.Pick();
                itemCollection.LockPlace(placedItem);
            }
            else
            {
                // Couldn't find an already available item to replace the wild card, try to put it back
                foreach (var itemData in RGUtility.ShuffleList(new URandom(), inventoryItemManifest.items.FindAll(itemData => IsQualifiedStartingItem(itemCollection, inventoryTemporary, unlockStatusProvider, itemData))))
                {
                    InsertPosition foundPosition = itemCollection.FindInsertPosition(itemData);
                    if (foundPosition != null)
                    {
                        insertItemInfo = new InsertItemInfo
                        {
                            itemData = itemData,
                            insertPosition = foundPosition.position,
                            itemDir = foundPosition.dir,
                            itemRarity = ItemRarity.Cursed
                        };
                        break;
                    }
                }
                itemCollection.LockPlace(placedItem);
                if (insertItemInfo == null) 
                {
                    Debug.LogWarning($"No possible item to replace the wild card! The card will stay");
                    // With no candidate anywhere, the wildcard goes through the same fail dissolve
                    // as a failed roll.
                    SpawnFailed(itemCollection, placedItem);
                    return;
                }
            }
            
            // Value cannot be null here, because every path that leaves insertItemInfo unset has
            // already returned.
            SpawnTransform(itemCollection, placedItem, insertItemInfo.Value);
        }
    }
}
