/*
 * Drives a 3D buy button in a shop: it scales up on hover, reports clicks, and greys out while the
 * inventory is in its Transfer state. Unity mouse callbacks are filtered by cursor mode and the
 * current inventory region, then forwarded to the public MouseEnter, MouseExit and MouseDown
 * methods, which can also be called directly. Those methods record this button's shop item as the
 * inventory's current item and raise the hover, exit and click events. Inventory state changes
 * arrive through OnDisableButton, which switches a shader flag and recolors the price text. The
 * tooltip and shop item setters must be assigned before any mouse input, because the handlers read
 * them without null checks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class ButtonBuy : MonoBehaviour
    {
        [SerializeField] private Vector3 targetScale;
        [SerializeField] private float durationScale;
        [SerializeField] private Ease ease;
        /// <summary>
        /// Captured once in Awake, so any scale set on the transform later is not what MouseExit
        /// returns to.
        /// </summary>
        private Vector3 _defaultScale;
        /// <summary>
        /// Pairs enter with exit so that repeated enter calls do not restart the scale-up and a
        /// stray exit does not scale down.
        /// </summary>
        private bool isMouseEnter;
        private IInventoryManager _inventoryManager;
        private IShopItem3DProvider _shopItem3DProvider;
        private CursorManager _cursorManager;
        private NORDEVEX.IInventoryMovement _inventoryMovement;
        private InstancedMaterialHelper _helper;
        [Header("Color Text Disable")] 
        [SerializeField] TextMeshPro textPrice;
        [SerializeField] private bool useColorDisable;
        [SerializeField] private float alphaDisable;
        [SerializeField] private Color colorDisable;
        [SerializeField] private Color colorEnable;
        
        [Header("Tween")]
        [SerializeField] private float durationButtonDisable = 0.2f;
        [SerializeField] private Ease easeButtonDisable = Ease.Linear;
        
        private UIItemToolTip3D _uiItemToolTip3D;
        private UIShopItem3D _uiShopItem3D;
        public UIItemToolTip3D UIItemToolTip3D { set =>_uiItemToolTip3D=value;}
        public UIShopItem3D UIShopItem3D { set=>_uiShopItem3D=value; }

        public event Action<int> eventOnMouseClick;
        public event Action eventOnMouseHover;
        public event Action eventOnMouseExit;
        
        private Sequence sequence;
        /// <summary>
        /// Gains one tween on each accepted enter and exit, and is emptied only in OnDestroy, where
        /// every tween in it is killed.
        /// </summary>
        private List<Tween> _tweens=new List<Tween>();
        
        private void Awake()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _cursorManager = (CursorManager)CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            // Subscribing here is matched by the unsubscribe in OnDestroy.
            _inventoryManager.OnInventoryState += OnDisableButton;
            // Without a MeshRenderer, _helper stays null and OnDisableButton does nothing for this
            // button.
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer)
            {
                _helper=new InstancedMaterialHelper(renderer);
            }
            _defaultScale = transform.localScale;
        }
        private void OnMouseEnter()
        {
            // Hover is ignored when the cursor is not in mouse mode or the inventory region is
            // Inventory_ButtonClickInstant.
            if (!_cursorManager.IsUsingMouse||  _inventoryMovement.CurrentRegion == Region.Inventory_ButtonClickInstant)
            {
                return;
            }
            MouseEnter();
        }
        private void OnMouseExit()
        {
            if (!_cursorManager.IsUsingMouse || _inventoryMovement.CurrentRegion == Region.Inventory_ButtonClickInstant)
            {
                return;
            }
            MouseExit();
        }
        private void OnMouseDown()
        {
            if (_inventoryMovement.CurrentRegion == Region.Inventory_ButtonClickInstant)
            {
                return;
            }
            // Only the left button is handled here; right clicks are caught in OnMouseOver
            // instead.
            if (Input.GetMouseButtonDown(0))
            {
                MouseDown(0);//left mouse button
            }
            
            
        }
        private void OnMouseOver()
        {
            // If the player leaves mouse mode while hovering, the hover is undone. Calling this
            // every frame is harmless because MouseExit returns early once isMouseEnter is false.
            if (!_cursorManager.IsUsingMouse)
            {
                 MouseExit();
                return;
            }
            if (Input.GetMouseButtonDown(1))
            {
                MouseDown(1);//right mouse button
            }
        }
        public void MouseEnter()
        {
            // Hover only takes effect while buying, and only once until a matching exit.
            if (_inventoryManager.InventoryState != InventoryState.Buying || isMouseEnter)
            {
                return;
            }
            // Temporary items never become the current shop item.
            if (!_uiItemToolTip3D.IsTempItem)
            {
                if (_inventoryMovement.CurrentUIShopItem3D==null|| _inventoryMovement.CurrentUIShopItem3D != _uiShopItem3D)
                {
                    _inventoryMovement.CurrentUIShopItem3D= _uiShopItem3D;
                }
            }
            isMouseEnter = true;
            var t=transform.DOScale(targetScale, durationScale).SetEase(ease);
            _tweens.Add(t);
            eventOnMouseHover?.Invoke();
        }
        public void MouseExit()
        {
            if (!isMouseEnter)
            {
                return;
            }
            if (!_uiItemToolTip3D.IsTempItem)
            {
                // The selection is cleared only if it still points at this button's item, so an
                // item another button has since taken stays selected.
                if (_inventoryMovement.CurrentUIShopItem3D == _uiShopItem3D)
                {
                    _inventoryMovement.CurrentUIShopItem3D= null;
                }
            }
            isMouseEnter = false;
            var t=transform.DOScale(_defaultScale, durationScale).SetEase(ease);
            _tweens.Add(t);
            eventOnMouseExit?.Invoke();
        }
        /// <summary>
        /// Codes 0 and 1 raise eventOnMouseClick for the left and right buttons; -1 only updates
        /// the current shop item and raises nothing.
        /// </summary>
        public void MouseDown(int mouse)
        {
            if (_inventoryMovement.CurrentUIShopItem3D==null || _inventoryMovement.CurrentUIShopItem3D != _uiShopItem3D)
            {
                if (!_uiItemToolTip3D.IsTempItem)
                {
                    _inventoryMovement.CurrentUIShopItem3D= _uiShopItem3D;
                }
            }
            if (mouse == -1)
            {
                return;
            }
            eventOnMouseClick?.Invoke(mouse);

        }
        /// <summary>
        /// In Transfer the button is disabled instantly. In any other state it animates back only
        /// if the shader flag shows it was disabled: _lerpTime runs from 0 to 1 over
        /// durationButtonDisable, and the flag is reset on completion while the price text fades
        /// back in at the same time.
        /// </summary>
        public void OnDisableButton()
        {
            if(_helper==null){return;}
             sequence = DOTween.Sequence();
             if (_inventoryManager.InventoryState == InventoryState.Transfer)
             {
                 _helper.InstancedMaterial.SetInt("_UseColorDisable", 1);
                 if (useColorDisable)
                 {
                     textPrice.color = colorDisable;
                 }
                 else
                 {
                     // A zero duration sets the alpha at once.
                     textPrice.DOFade(alphaDisable, 0f);
                 }
             }
             else
             {
                 if (_helper.InstancedMaterial.GetInt("_UseColorDisable") == 1)
                 {
                 sequence
                     .Append(DOTween.To(() => 0f,value =>  _helper.InstancedMaterial.SetFloat("_lerpTime", value), 1, durationButtonDisable).SetEase(easeButtonDisable).OnComplete(
                         () =>  _helper.InstancedMaterial.SetInt("_UseColorDisable", 0)
                     ));
                 if (useColorDisable)
                 {
                     sequence.Join(textPrice.DOColor(colorEnable, durationButtonDisable).SetEase(easeButtonDisable));
                 }
                 else
                 {
                     sequence.Join(textPrice.DOFade(1f, durationButtonDisable).SetEase(easeButtonDisable));
                 }
                     
                 } 
             }
        }
        private void OnDestroy()
        {
            _inventoryManager.OnInventoryState -= OnDisableButton;
            if (_helper != null)
            {
                _helper.Dispose();
                _helper = null;
            }
            if (sequence != null)
            {
                // Passing false stops the sequence without completing it, so its OnComplete
                // callback does not reset _UseColorDisable.
                sequence.Kill(false);
                sequence = null; // Clear the sequence variable
            }

            
            if (_tweens != null&&_tweens.Count>0 )
            {
                foreach (var tween in _tweens)
                {
                    tween.Kill();
                }
                _tweens.Clear();
            }
        }
    }
}
