/*
 * Controls whether items mounted on the final boss are visible by animating a dissolve shader
 * property on each item's material, where 1 means hidden and 0 means shown. The overloads with
 * extra parameters store the tween flag, duration and ease in fields and then call the
 * one-argument overrides, which read those fields. These settings therefore stay in effect for
 * later one-argument calls. Each override finds the item's slot and stops that slot's running
 * tween. It then either tweens the value or sets it at once, and stores any new tween in the
 * shared dictionary under the slot id.
 */
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class FinalBossMountingManager : MountingManager
    {
        /// <summary>
        /// The property id is looked up once, so each SetFloat and DOFloat call skips the string
        /// lookup.
        /// </summary>
        static readonly int DissolveIntensity = Shader.PropertyToID("_DissolveIntensity");

        private float _tweenDuration;
        private Ease _tweenEase;
        
        public void HideItem(InstancedItem item, bool usingTween, float duration = 0f, Ease ease = Ease.Unset)
        {
            useTween = usingTween;
            _tweenDuration = duration;
            _tweenEase = ease;
            
            HideItem(item);
        }
        
        public void ShowItem(InstancedItem item, bool usingTween, float duration = 0f, Ease ease = Ease.Unset)
        {
            useTween = usingTween;
            _tweenDuration = duration;
            _tweenEase = ease;
            
            ShowItem(item);
        }
        
        public override void HideItem(InstancedItem item)
        {
            MountingSlot slot = GetSlot(item);
            if(slot == null) return;

            // Stopping the old tween first keeps an overlapping show and hide from driving the
            // same property at once.
            StopTween(slot);

            if(useTween)
            {
                var tween = slot.mountedItem.InstancedMaterial.DOFloat(1, DissolveIntensity, _tweenDuration)
                    .SetEase(_tweenEase)
                    .OnComplete(() => RemoveTween(slot));
                _tweenDict[slot.id] = tween;
            }
            else
            {
                slot.mountedItem.InstancedMaterial.SetFloat(DissolveIntensity, 1);
            }
        }

        public override void ShowItem(InstancedItem item)
        {
            MountingSlot slot = GetSlot(item);
            if(slot == null) return;

            StopTween(slot);

            if(useTween)
            {
                var tween = slot.mountedItem.InstancedMaterial.DOFloat(0, DissolveIntensity, _tweenDuration)
                    .SetEase(_tweenEase)
                    .OnComplete(() => RemoveTween(slot));
                _tweenDict[slot.id] = tween;
            }
            else
            {
                slot.mountedItem.InstancedMaterial.SetFloat(DissolveIntensity, 0);
            }
        }

        /// <summary>
        /// Hiệu ứng theo dạng xuất hiện = fade
        /// </summary>
        public void ShowItemDissolve(InstancedItem item, float duration)
        {
            MountingSlot slot = GetSlot(item);
            if(slot == null) return;

            if(slot.ItemTransform != null)
            {
                StopTween(slot);
                
                slot.ItemTransform.gameObject.SetActive(true);
        
                // The value is forced to 1 first, so the fade always starts fully dissolved even
                // if the item was partly visible. This tween uses the default ease and ignores the
                // stored duration and ease.
                slot.mountedItem.InstancedMaterial.SetFloat(DissolveIntensity, 1);
                var tween = slot.mountedItem.InstancedMaterial.DOFloat(0, DissolveIntensity, duration);
                _tweenDict[slot.id] = tween;
            }
        }
    }
}
