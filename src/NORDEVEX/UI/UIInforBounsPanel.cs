/*
 * Fills a panel with one tag widget per weapon tag that has more than one set bonus, then reveals
 * the panel a frame later. show clears old widgets, instantiates new ones from the prefab under
 * this transform and records in isWp whether any were made. DelayShow then shows the canvas group
 * and runs the callback only if the panel is hidden and widgets exist; hide zeroes alpha and
 * interactable again.
 */
using NORDEVEX.FSM;
using DuloGames.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIInforBounsPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private UITagBouns tagPrefab;
        private bool isWp;

        public void show(GridPlacedItem item, System.Action callback)
        {
            BuildContent(item);
            StartCoroutine(DelayShow(callback));
        }
        System.Collections.IEnumerator DelayShow(System.Action callback)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
            // Resuming at the end of the frame lets the deferred Destroy of the previous widgets
            // finish first. If nothing was built, or the panel is already shown, the callback is
            // not called.
            if (!canvasGroup.interactable && isWp)
            {
                callback();
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1f;
            }
        }

        public void hide()
        {
            if (canvasGroup.interactable)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.interactable = false;
            }
        }

        private void Clean()
        {
            // GetComponentsInChildren skips inactive children and also returns a UITagBouns on
            // this object itself.
            UITagBouns[] components = GetComponentsInChildren<UITagBouns>();
            if (components.Length == 0)
            {
                return;
            }
            foreach (UITagBouns obj in components)
            {
                Destroy(obj.gameObject);
            }
        }

        private void BuildContent(GridPlacedItem item)
        {
            NORDEVEX.TagBonusProvider tagBonusProvider = NORDEVEX.CharacterManager.Instance.TagBonusProvider;
            int tagCount = 0;

            Clean();
            // Only weapon data produces content; any other item leaves isWp false, so DelayShow
            // does nothing.
            if (item.ItemData is InventoryWeaponData)
            {
                this.isWp = true;
                foreach (ItemTag tag2 in item.InstancedItem.ItemData.tags)
                {
                    // Tags with zero or one set bonus get no widget; static tags from the item
                    // data come first, then the instance's dynamic tags.
                    if (tag2.setBonuses != null && tag2.setBonuses.Count > 1)
                    {
                        tagCount++;
                        UITagBouns uitagbouns = UnityEngine.Object.Instantiate(this.tagPrefab, base.transform);

                        float ratio;
                        // Only the out ratio is used; the call's return value is ignored.
                        tagBonusProvider.ContainTagIncreaseBonus(tag2, out ratio);
                        uitagbouns.SetupTag(tag2.Id.ToString(), tagBonusProvider.GetValue(tag2), tag2.setBonuses, ratio);
                    }
                }

                foreach (ItemTag itemTag in item.InstancedItem.DynamicTags)
                {
                    if (itemTag.setBonuses != null && itemTag.setBonuses.Count > 1)
                    {
                        tagCount++;
                        UITagBouns uidynamictag = UnityEngine.Object.Instantiate<UITagBouns>(this.tagPrefab, base.transform);

                        float ratio;
                        tagBonusProvider.ContainTagIncreaseBonus(itemTag, out ratio);
                        uidynamictag.SetupTag(itemTag.Id.ToString(), tagBonusProvider.GetValue(itemTag), itemTag.setBonuses, ratio);
                    }
                }
                if (tagCount == 0)
                {
                    this.isWp = false;
                    return;
                }
            }
            else
            {
                this.isWp = false;
                return;
            }
        }
    }
}
