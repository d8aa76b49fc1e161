/*
 * Shows the tooltip of a UI inventory item (GridPlacedItem) or shop card (UIShopCardItem) on the
 * same object, driven by EventSystem pointer events and by the card's own show/hide events.
 * Entering starts the delayed show and exiting hides the tooltip. While the pointer moves over a
 * placed item, it hides the tooltip off the item's occupied cells and restarts the delay on them.
 */
using NORDEVEX;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;
using NORDEVEX.UI;

namespace NORDEVEX.UI
{
    public class UIItemTooltip : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        /// <summary>
        /// Defaults to 0, so unless it is set in the inspector the tooltip appears at once on
        /// enter.
        /// </summary>
        [SerializeField, Range(0f, 10f), Tooltip("How long of a delay to expect before showing the tooltip.")]
        float m_Delay;

        GridPlacedItem placedItem;
        bool _isTooltipShown;
        IInventoryManager _inventoryManager;
        UIShopCardItem cardItem;
        /// <summary>
        /// True only between enter and exit; OnPointerMove does nothing outside that window.
        /// </summary>
        bool onPointerEnter;

        protected override void Start()
        {
            placedItem = GetComponent<GridPlacedItem>();
            cardItem = GetComponent<UIShopCardItem>();
            
            if (cardItem)
            {
                cardItem.OnInternalHideTooltip += InternalHideTooltip;
                cardItem.OnInternalShowTooltip += EventInternalShowTooltip;
            }
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        }

        public virtual void OnTooltip(bool show)
        {
            if (placedItem)
            {
                placedItem.ShowTooltip(show);
            }

            if (cardItem)
            {
                cardItem.ShowTooltip(show);
            }
        }


        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter = true;
            
            if (enabled && IsActive())
            {
                EventInternalShowTooltip();
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            onPointerEnter = false;
            InternalHideTooltip();
        }
        
        protected IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(m_Delay);
            InternalShowTooltip();
        }

        protected void InternalShowTooltip()
        {
            if (!_isTooltipShown)
            {
                _isTooltipShown = true;
                OnTooltip(true);
            }
        }

        protected void InternalHideTooltip()
        {
            StopCoroutine("DelayedShow");
            if (_isTooltipShown)
            {
                _isTooltipShown = false;
                OnTooltip(false);
            }
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (onPointerEnter)
            {
                if (placedItem)
                {
                    // Maps the screen point into the grid's ItemContainer rectangle and then to a
                    // cell. A cell that is not one of the item's own cells, such as the empty
                    // corner of an L-shaped item, hides the tooltip.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(placedItem.InventoryGrid.ItemContainer, eventData.position, placedItem.InventoryGrid.CanvasCamera, out Vector2 localPoint);
                    Vector2Int initialDragGridPosition = placedItem.InventoryGrid.ConvertLocalPosition(localPoint);
                    if (!placedItem.GetGridPositionList().Contains(initialDragGridPosition))
                    {
                        InternalHideTooltip();
                    }
                    else
                    {
                        // Every move starts another DelayedShow; InternalShowTooltip's flag stops
                        // a double show, and a hide cancels all of them by name.
                        StartCoroutine("DelayedShow");
                    }
                }

                if(cardItem)
                {
                    StartCoroutine("DelayedShow");
                }
            }
        }

        public void EventInternalShowTooltip()
        {
            if (m_Delay > 0)
            {
                StartCoroutine("DelayedShow");
            }
            else
            {
                InternalShowTooltip();
            }
        }
    }
}
