/*
 * Fills, positions and shows an item tooltip with a context menu, for items placed in an inventory
 * grid, shop cards, 3D shop items and temporary items. ShowTooltip runs a caller-supplied
 * configure action on a TooltipBuilder. BuildContents then clears the old lines and instantiates
 * one prefab per builder line into the content, description or custom areas, and fills the context
 * menu with prices. A coroutine waits for the end of the frame and then positions the tooltip by
 * item type, keeping it inside the parent rect. It then places the bonus panel beside it. Hide
 * resets the visibility, sorting and interactable state that Show set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DuloGames.UI;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIItemInfo : UIBehaviour, ITooltip
    {
        #region Fields

        /// <summary>
        /// Content area for general lines and spacers; Start also reads its RectTransform and
        /// VerticalLayoutGroup for width fitting.
        /// </summary>
        [SerializeField] protected Transform contentTransform;
        [SerializeField] private RectTransform itemShapeGridTransform;
        [SerializeField] private UIItemShapeGrid itemShapeGrid;
        [SerializeField] private UIContextMenu contextMenu;
        [SerializeField] protected TextMeshProUGUI txtItemTier;
        [SerializeField] protected ColorSchemeCollection colorScheme;
        /// <summary>
        /// Gap, in parent units, kept to the left of and below the shape grid in
        /// BuildItemShapeGrid.
        /// </summary>
        [SerializeField] private float offsetItemShapeGridHorizontal = 30;
        [SerializeField] private float offsetItemShapeGridVertical = 30;
        [SerializeField] protected VerticalLayoutGroup verticalLayoutImageItem;
        [SerializeField] protected CanvasGroup canvasGroup;
        [SerializeField] [CanBeNull] protected RectTransform rectInforBonusPanel;
        /// <summary>
        /// Gap between the tooltip and the bonus panel in every placement
        /// SetPositionInforBounsPanel picks.
        /// </summary>
        [SerializeField] private float offsetInforBonusPanel = 15f;
        /// <summary>
        /// Margin kept from the parent rect's edges when the tooltip is pushed back inside it.
        /// </summary>
        [SerializeField] protected float screenMargin = 20f;
        [SerializeField] protected RectTransform descriptionItem;
        [SerializeField] protected GameObject div;
        [SerializeField] protected RectTransform customTooltip;
        [SerializeField] private InventoryCombiner inventoryCombiner;
        [SerializeField] private SteamSupport _steamSupport;
        [SerializeField] private Canvas _canvas;
        
        protected UIInforBounsPanel inforBounsPanel;
        private UITooltipStyleManifest _tooltipStyleManifest;
        private WeaponStatFormatManifest _weaponStatFormatManifest;
        private IInventoryManager _inventoryManager;

        /// <summary>
        /// Last scaling-description component instantiated; SetupPosition widens the content to fit
        /// it.
        /// </summary>
        private UIScalingDescription _scalingDescription;
        protected RectTransform _rectContentTransform;
        protected VerticalLayoutGroup _verticalLayoutContentTransform;
        /// <summary>
        /// Set only in Show when the tooltip becomes visible; CurrentShownItem exposes it.
        /// </summary>
        private object _currentShownItem;
        private IGameStateProvider _gameStateProvider;

        private IInventoryTooltipManager _tooltipManager;

        public object CurrentShownItem => _currentShownItem;
        
        /// <summary>
        /// Resolved from the shared container on first access and cached after that.
        /// </summary>
        private IInventoryManager InventoryManager
        {
            get
            {
                if (_inventoryManager == null)
                {
                    _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
                }
                return _inventoryManager;
            }
        }

        /// <summary>
        /// Lazy like InventoryManager; holds the shared showing, context-menu and lock flags that
        /// this class reads and writes.
        /// </summary>
        protected IInventoryTooltipManager InventoryTooltipManager
        {
            get
            {
                if (_tooltipManager == null)
                {
                    _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
                }
                return _tooltipManager;
            }
        }
        
        /// <summary>
        /// Loaded from Resources on first access; if the load yields null, the next access tries
        /// again.
        /// </summary>
        public UITooltipStyleManifest TooltipStyleManifest
        {
            get
            {
                if (_tooltipStyleManifest == null)
                {
                    _tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
                }
                return _tooltipStyleManifest;
            }
        }

        public WeaponStatFormatManifest WeaponStatFormatManifest
        {
            get
            {
                if (_weaponStatFormatManifest == null) 
                {
                    _weaponStatFormatManifest = Resources.Load<WeaponStatFormatManifest>("Manifests/WeaponStatFormatManifest"); 
                }
                return _weaponStatFormatManifest;
            }
        }
        #endregion
                
        #region Events

        public event Action OnContextMenuEnabled;
        public event Action OnContextMenuDisable;
        #endregion
        
        #region MonoBehaviour methods
        /// <summary>
        /// Registration order matters: OnContextMenuDisable calls UnlockHighlight before
        /// OnHighlightCell.
        /// </summary>
        protected override void Start()
        {
            var highlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            
            inforBounsPanel = rectInforBonusPanel.GetComponent<UIInforBounsPanel>();
            _rectContentTransform = contentTransform.GetComponent<RectTransform>();
            _verticalLayoutContentTransform = contentTransform.GetComponent<VerticalLayoutGroup>();
            
            this.OnContextMenuDisable += highlighter.UnlockHighlight;
            this.OnContextMenuDisable += highlighter.OnHighlightCell;
        }
       
        #endregion

        /// <summary>
        /// Destroys each child of the three line containers unless it has a LayoutElement with
        /// ignoreLayout set, so fixed decorations marked that way survive. Destroy takes effect at
        /// the end of the frame, so the old lines still exist while BuildContents adds new ones.
        /// </summary>
        public virtual void CleanUp()
        {
            foreach (Transform child in contentTransform)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null)
                {
                    Destroy(child.gameObject);
                    continue;
                }

                if (child.gameObject.GetComponent<LayoutElement>() != null &&
                    !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                {
                    Destroy(child.gameObject);
                    continue;
                }
            }

            foreach (Transform child in descriptionItem)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null)
                {
                    Destroy(child.gameObject);
                    continue;
                }

                if (child.gameObject.GetComponent<LayoutElement>() != null &&
                    !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                {
                    Destroy(child.gameObject);
                    continue;
                }
            }

            foreach (Transform child in customTooltip)
            {
                if (child.gameObject.GetComponent<LayoutElement>() == null)
                {
                    Destroy(child.gameObject);
                    continue;
                }

                if (child.gameObject.GetComponent<LayoutElement>() != null &&
                    !child.gameObject.GetComponent<LayoutElement>().ignoreLayout)
                {
                    Destroy(child.gameObject);
                    continue;
                }
            }
        }
        
        /// <summary>
        /// A fresh builder is used on each call, so lines never carry over from an earlier tooltip.
        /// </summary>
        protected void Setup(Action<TooltipBuilder> configureFunc)
        {
            var builder = new TooltipBuilder(TooltipStyleManifest, WeaponStatFormatManifest);
            configureFunc(builder);
            this.BuildContents(builder);
        }
        
        /// <summary>
        /// Converts the top-right-side cell corner at index 2 of the given grid cell to screen
        /// space with the grid's canvas camera. It then converts that point into the local space of
        /// this object's nearest RectTransform, which SetupPosition uses as an anchored position.
        /// </summary>
        private Vector2 GetAnchoredPosition2D(GridPlacedItem placedItem, Vector2Int posShow)
        {
            var worldCornerArray = placedItem.InventoryGrid.Grid[posShow].WorldCorners;
            var component = GetComponentInParent<RectTransform>();
            Vector2 point = RectTransformUtility.WorldToScreenPoint(placedItem.InventoryGrid.CanvasCamera, worldCornerArray[2]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(component, point, placedItem.InventoryGrid.CanvasCamera, out var localPoint);
            return localPoint;
        }

        /// <summary>
        /// For 3D grids the point lies in the container's x/z plane, one cell size past the cell's
        /// x and y indices. It is projected with the view camera and then mapped into the rect with
        /// the canvas camera.
        /// </summary>
        private Vector2 GetAnchoredPosition3D(GridPlacedItem placedItem, Vector2Int posShow)
        {
            var grid = placedItem.InventoryGrid;
            var localPoint = new Vector3(posShow.x + grid.CellSize, 0f, posShow.y + grid.CellSize);
            var worldPoint = grid.ItemContainerTransform.TransformPoint(localPoint);
            var screenPoint = RectTransformUtility.WorldToScreenPoint(grid.ViewCamera, worldPoint);
            var component = GetComponentInParent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(component, screenPoint, placedItem.InventoryGrid.CanvasCamera, out var localPointRect);
            return localPointRect;
        }

        /// <summary>
        /// Same projection as the overload above, taking the grid directly for items that are not
        /// placed in it.
        /// </summary>
        private Vector2 GetAnchoredPosition3D(InventoryGrid grid, Vector2Int posShow)
        {
            var localPoint = new Vector3(posShow.x + grid.CellSize, 0f, posShow.y + grid.CellSize);
            var worldPoint = grid.ItemContainerTransform.TransformPoint(localPoint);
            var screenPoint = RectTransformUtility.WorldToScreenPoint(grid.ViewCamera, worldPoint);
            var component = GetComponentInParent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                component, screenPoint, grid.CanvasCamera,
                out var localPointRect);
            return localPointRect;
        }

        /// <summary>
        /// Item type selects the anchor point. Only the grid-placed and 3D shop cases clamp the
        /// tooltip into the parent rect. Only the grid-placed case shows the bonus panel; both shop
        /// cases hide the context menu. Width fitting and the bonus panel placement run after every
        /// case, including item types that match no case.
        /// </summary>
        protected void SetupPosition<T>(T item)
        {
            var componentInParent = this.GetComponentInParent<RectTransform>();
            var localPos = new Vector2();
            var halfHeightParent = this.transform.parent.GetComponent<RectTransform>().rect.height / 2;
            var halfWidthParent = this.transform.parent.GetComponent<RectTransform>().rect.width / 2;
            // Despite the name, this holds the full rect height times the parent's current x
            // scale; the scale is read before the next lines reset it to one.
            var halfHeightToolTip =
                this.GetComponent<RectTransform>().rect.height * componentInParent.localScale.x;
            var halfWidthToolTip = this.GetComponent<RectTransform>().rect.width * componentInParent.localScale.x;
            // Setting the scale back to one happens after both tooltip sizes have taken in the old
            // scale.
            componentInParent.localScale = Vector3.one;
            switch (item) {
                case GridPlacedItem placedItem:
                    var gridPos = new Vector2Int();
                    var maxY = int.MinValue;
                    // Anchor cell: the largest y among cells in the largest-x column, raised to
                    // the item's overall largest y. Example: cells (0,0),(1,0),(0,1) give maxX 1
                    // and maxYPos 1. Only (1,0) is in column 1, so gridPos starts as (1,0) and
                    // becomes (1,1).
                    var listPos = placedItem.GetGridPositionList();
                    int maxXPos = listPos.Max(a => a.x);
                    int maxYPos = listPos.Max(a => a.y);
                    foreach (var pos in listPos)
                    {
                        if (pos.x == maxXPos && pos.y > maxY)
                        {
                            maxY = pos.y;
                            gridPos = pos;
                        }
                    }
                    //Fix for Item Delete
                    if (gridPos.y < maxYPos)
                    {
                        gridPos = new Vector2Int(gridPos.x, maxYPos);
                    }
                    
                    localPos = placedItem.ItemMode == ItemMode.Mode2D
                        ? this.GetAnchoredPosition2D(placedItem, gridPos)
                        : this.GetAnchoredPosition3D(placedItem, gridPos);
                    
                    // Bottom overflow: with parent height 1000 (half 500), tooltip height 400 and
                    // y -200, bottomY is 600. The tooltip moves up by 600-500+20 to y -80 when
                    // screenMargin is 20.
                    var bottomY = Mathf.Abs(localPos.y - halfHeightToolTip);
                    if (bottomY > halfHeightParent)
                    {
                        localPos = new Vector2(localPos.x, 
                            localPos.y + Mathf.Abs(localPos.y - halfHeightToolTip) - halfHeightParent + screenMargin);
                    }

                    // Right overflow pins the right edge one margin inside the parent's right
                    // edge.
                    if (localPos.x + halfWidthToolTip > halfWidthParent)
                    {
                        localPos = new Vector2(halfWidthParent - halfWidthToolTip - screenMargin, localPos.y);
                    }

                    // Applied after the bottom shift, so a tooltip pushed past the top is pinned
                    // one margin below it.
                    if (localPos.y >= halfHeightParent)
                    {
                        localPos = new Vector2(localPos.x, halfHeightParent - screenMargin);
                    }
                    
                    GetComponent<RectTransform>().anchoredPosition = localPos;
                    // The panel receives the placement routine as a callback as well as having it
                    // called directly at the end of SetupPosition.
                    this.inforBounsPanel.show(placedItem, this.SetPositionInforBounsPanel);
                    break;
                case UIShopCardItem shopItem:
                    var positionCorner = shopItem.WorldCorners;
                    Vector2 point = RectTransformUtility.WorldToScreenPoint(shopItem.GetComponentInParent<Canvas>().worldCamera, positionCorner[2]);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(componentInParent, point, shopItem.GetComponentInParent<Canvas>().worldCamera, out localPos);

                    // Only a card below the centre line is raised, and by half the tooltip height.
                    // Example: y -450, height 200, half-parent 500 gives 650 > 500, so y becomes
                    // -350.
                    var flag = localPos.y < 0;
                    if (flag && Mathf.Abs(localPos.y) + halfHeightToolTip >
                        halfHeightParent)
                    {
                        localPos = new Vector2(localPos.x, localPos.y + halfHeightToolTip / 2);
                    }

                    // The 20-unit shift keeps the tooltip clear of the card corner it is anchored
                    // to.
                    GetComponent<RectTransform>().anchoredPosition = localPos + new Vector2(20f, 0);
                    this.contextMenu.Hide();
                    break;
                case UIInventoryTemporaryItem temporaryItem:
                    var invGrid = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>()
                        .CharacterInventoryGrid.GetComponent<InventoryGrid>();
                    var widthItem = temporaryItem.InstancedItem.ItemData.width;
                    var heightItem = temporaryItem.InstancedItem.ItemData.height;
                    // The anchor column is the origin shifted by half the larger side, rounded.
                    // Example: a 3x2 item at origin (4,1) uses size 3, RoundToInt(1.5) is 2, so
                    // the column is 6.
                    var sizeItem = heightItem >= widthItem ? heightItem : widthItem;
                    var gridPosition =
                        new Vector2Int(temporaryItem.GridOrigin.x + Mathf.RoundToInt(sizeItem / 2f), temporaryItem.GridOrigin.y);
                    var anchoredPos = (Vector2)gridPosition;
                    // Without a character grid the raw cell indices are used as the anchored
                    // position.
                    if (invGrid != null) {
                        anchoredPos = this.GetAnchoredPosition3D(invGrid, gridPosition);
                        anchoredPos.y = anchoredPos.y + halfHeightToolTip;
                    }

                    GetComponent<RectTransform>().anchoredPosition = anchoredPos;
                    break;
                case UIShopItem3D shopItem3D:
                    var positionShow = shopItem3D.GetPositionShowToolTip();
                    // The item's world point is projected with the main camera but mapped into the
                    // rect with the canvas camera.
                    Vector2 locationPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, positionShow);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(componentInParent, locationPoint, GetComponentInParent<Canvas>().worldCamera, out localPos);
                    var bottomY1 = Mathf.Abs(localPos.y - halfHeightToolTip);
                    if (bottomY1 > halfHeightParent)
                    {
                        localPos = new Vector2(localPos.x, 
                            localPos.y + Mathf.Abs(localPos.y - halfHeightToolTip) - halfHeightParent + screenMargin);
                    }
                    if (localPos.x + halfWidthToolTip > halfWidthParent)
                    {
                        localPos = new Vector2(halfWidthParent - halfWidthToolTip - screenMargin, localPos.y);
                    }

                    if (localPos.y >= halfHeightParent)
                    {
                        localPos = new Vector2(localPos.x, halfHeightParent - screenMargin);
                    }
                    
                    GetComponent<RectTransform>().anchoredPosition = localPos;
                    this.contextMenu.Hide();
                    break;
            }

            // Scaling description fit the width.
            if (_scalingDescription)
            {
                var bounsWidthScaling = _scalingDescription.GetComponent<RectTransform>().sizeDelta.x + _verticalLayoutContentTransform.padding.left +
                                      _verticalLayoutContentTransform.padding.right;
                if (bounsWidthScaling > _rectContentTransform.sizeDelta.x)
                {
                    _rectContentTransform.sizeDelta = new Vector2(bounsWidthScaling, _rectContentTransform.sizeDelta.y);
                }
            }
            else
            {
                var minWidth = contentTransform.GetComponent<LayoutElement>().minWidth;
                _rectContentTransform.sizeDelta = new Vector2(minWidth, _rectContentTransform.sizeDelta.y);
            }

            _steamSupport.UpdateObject();
            SetPositionInforBounsPanel();
        }

        /// <summary>
        /// Sizes the image column to the wider of the tier text and the shape grid. Example: with
        /// cellSize 108, a 2x3 item gives 216x324. With offsets of 30, the grid is anchored at
        /// (-246,-354).
        /// </summary>
        protected void BuildItemShapeGrid(InventoryItemData itemData)
        {
            itemShapeGrid.UpdateItem(itemData);
            var itemShapeGridPrefSize = itemShapeGrid.GetPrefSize();
            itemShapeGridTransform.anchoredPosition = new Vector2(-itemShapeGridPrefSize.x - offsetItemShapeGridHorizontal, -itemShapeGridPrefSize.y - offsetItemShapeGridVertical);
            var rtImageItem = verticalLayoutImageItem.GetComponent<RectTransform>();
            var rtTier = txtItemTier.GetComponent<RectTransform>();
            var width = this.txtItemTier.preferredWidth > itemShapeGridPrefSize.x
                ? this.txtItemTier.preferredWidth
                : itemShapeGridPrefSize.x;
            rtImageItem.sizeDelta = new Vector2(width + verticalLayoutImageItem.padding.right + verticalLayoutImageItem.spacing,
                    verticalLayoutImageItem.padding.top + verticalLayoutImageItem.spacing + rtTier.sizeDelta.y + itemShapeGridPrefSize.y);
            rtTier.sizeDelta = new Vector2(itemShapeGridTransform.sizeDelta.x, rtTier.sizeDelta.y);
        }
                
        /// <summary>
        /// The LayoutElement gives the spacer its height in the layout. Because ignoreLayout stays
        /// false, CleanUp removes it on the next build.
        /// </summary>
        protected GameObject CreateSpacerObject(float height)
        {
            var spacer = new GameObject("Spacer", typeof(RectTransform), typeof(CanvasRenderer)) 
                {layer = gameObject.layer};

            spacer.transform.SetParent(contentTransform);
            spacer.transform.localScale = new Vector3(1f, 1f, 1f);
            spacer.transform.localPosition = Vector3.zero;

            spacer.AddComponent<LayoutElement>().minHeight = height;
            (spacer.transform as RectTransform).pivot = new Vector2(0f, 1);

            return spacer;
        }

        /// <summary>
        /// Order matters: CleanUp runs before any line is added, and the context menu is built last
        /// from the builder's buttons and prices.
        /// </summary>
        protected virtual void BuildContents(TooltipBuilder builder)
        {
            CleanUp();
            BuildItemShapeGrid(builder.ItemData);

            txtItemTier.text = builder.InstancedItem.ItemData.isUnique ?
                TranslationUtil.GetTermTranslationSafe("Item_String_Unique") : 
                TranslationUtil.GetTierText(builder.InstancedItem.Rarity);

            var tierColor = colorScheme.textSchemes.colors.Find(
                x => x.tier == builder.InstancedItem.Rarity);

            // If no colour scheme entry matches the rarity, the tier text keeps its previous
            // colour.
            if (tierColor != null)
            {
                txtItemTier.color = tierColor.colorPrimary;
            }

            foreach (var line in builder.Lines)
            {
                if (line.lineStyle == UILineStyle.Spacer)
                {
                    CreateSpacerObject(line.padding.top);
                }
                else if (line.lineStyle == UILineStyle.Custom)
                {
                    SetText(line, customTooltip);
                }
                else if (line.lineStyle == UILineStyle.Description)
                {
                    SetText(line, descriptionItem);
                }
                else if (line.lineStyle == UILineStyle.TermsDescription)
                {
                    SetText(line, descriptionItem);
                }
                else if (line.lineStyle == UILineStyle.ScalingDescription ||
                         line.lineStyle == UILineStyle.ScalingDescriptionBlock)
                {
                    SetScalingDescriptionText(line, contentTransform,
                        line.lineStyle == UILineStyle.ScalingDescriptionBlock);
                }
                else
                {
                    SetText(line, contentTransform);
                }
            }

            div.SetActive(builder.ItemData.hasDescription);
            
            // Int32.MaxValue is passed to the context menu as the combine price when combining is
            // disabled.
            int itemPrice = Int32.MaxValue; 

            if (_gameStateProvider.GameConfig.enableItemCombining) {
                // Next rarity above the base, capped at the combiner's maximum. Example: base 1
                // with maximum 3 gives 2, and base 3 gives 3.
                var itemRuplicated1 = builder.InstancedItem.BaseRarity + 1 < inventoryCombiner.MaximumCombinableRarity()
                    ? builder.InstancedItem.BaseRarity + 1
                    : inventoryCombiner.MaximumCombinableRarity();
                var itemRepcliated = new InstancedItem(builder.ItemData, (ItemRarity) itemRuplicated1);
                itemPrice = InventoryManager.GetBuyPrice(itemRepcliated);
            }

            contextMenu.BuildContents(builder.ListButtons,
                InventoryManager.GetSellPrice(builder.InstancedItem),
                itemPrice,
                builder.InstancedItem);
            contextMenu.ShowContextMenu();

        }
        
        /// <summary>
        /// Returns early only when the tooltip is already non-interactable and disable is false;
        /// passing true always runs the full reset.
        /// </summary>
        public virtual void Hide(bool disable = false)
        {
            if (!this.canvasGroup.interactable && (true ^ disable)){ return; }
            InventoryTooltipManager.IsShowingTooltip = false;
            this.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            this.contextMenu.Hide();
            this.inforBounsPanel.hide();
            this.canvasGroup.alpha = 0f;
            _canvas.sortingOrder = 0;
            this.canvasGroup.interactable = false;
        }

        /// <summary>
        /// Contents are rebuilt at once, while positioning waits for the coroutine.
        /// </summary>
        public virtual void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item)
        {
            var _invGrid = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            Setup(configureFunc);
            StartCoroutine(Show(item));
        }
        
        protected virtual IEnumerator Show<T>(T item)
        {
            // Waiting until the end of the frame lets SetupPosition read sizes after this frame's
            // layout work rather than right after the lines were instantiated.
            yield return new WaitForEndOfFrame();
            // When already visible, nothing here runs: the rebuilt contents stay, but the position
            // and CurrentShownItem keep their earlier values.
            if (!this.canvasGroup.interactable)
            {
                _currentShownItem = item;
                InventoryTooltipManager.IsShowingTooltip = true;
                SetupPosition(item);
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1f;
                // Sorting order 999 lifts the canvas above others while shown; Hide sets it back
                // to 0.
                _canvas.sortingOrder = 999;
            }
        }
        #region Context Menu Methods
        public void EnabledContextMenu()
        {
            if (InventoryTooltipManager.IsLockTooltip) return;
            InventoryTooltipManager.IsShowingContextMenu = true;
            // ListBtn must hold at least one button; the last one gets the selection.
            contextMenu.SetButtonSelected(contextMenu.ListBtn[contextMenu.ListBtn.Count - 1]);
            contextMenu.UpdateInteractableListButtons(true);
            OnContextMenuEnabled?.Invoke();
        }

        public void DisableContextMenu()
        {
            InventoryTooltipManager.IsShowingContextMenu = false;
            contextMenu.UpdateInteractableListButtons(false);
            // Through the handlers registered in Start, this also unlocks and refreshes the
            // inventory highlight.
            OnContextMenuDisable?.Invoke();
        }
        #endregion
        /// <summary>
        /// Tries four spots in order: right of the tooltip if both fit before the parent's right
        /// edge, then above, then below, and otherwise left. Fit checks use sizes scaled by the
        /// tooltip's x scale, but the chosen position uses unscaled sizes in the tooltip's local
        /// space.
        /// </summary>
        private void SetPositionInforBounsPanel()
        {
            var halfWidthParent = this.transform.parent.GetComponent<RectTransform>().rect.width / 2;
            var halfHeightParent = this.transform.parent.GetComponent<RectTransform>().rect.height / 2;
            var componentInParent = this.GetComponent<RectTransform>();
            var widthToolTip = componentInParent.sizeDelta.x * componentInParent.localScale.x;
            var heightToolTip = componentInParent.sizeDelta.y * componentInParent.localScale.x;
            var widthBounsPanel = rectInforBonusPanel.sizeDelta.x * componentInParent.localScale.x;
            var heightBounsPanel = rectInforBonusPanel.sizeDelta.y * componentInParent.localScale.x;

            if (componentInParent.anchoredPosition.x + widthToolTip + widthBounsPanel < halfWidthParent)
            {
                rectInforBonusPanel.anchoredPosition = new Vector2(componentInParent.sizeDelta.x + offsetInforBonusPanel, -rectInforBonusPanel.sizeDelta.y);
                return;
            }

            if (componentInParent.anchoredPosition.y + heightBounsPanel < halfHeightParent)
            {
                rectInforBonusPanel.anchoredPosition = new Vector2(0, offsetInforBonusPanel);
                return;
            }

            if (componentInParent.anchoredPosition.y - heightToolTip - heightBounsPanel > -halfHeightParent)
            {
                rectInforBonusPanel.anchoredPosition = new Vector2(0,
                    -componentInParent.sizeDelta.y - rectInforBonusPanel.sizeDelta.y - offsetInforBonusPanel);
                return;
            }

            rectInforBonusPanel.anchoredPosition = new Vector2(-rectInforBonusPanel.sizeDelta.x - offsetInforBonusPanel, -rectInforBonusPanel.sizeDelta.y);
        }
        
        /// <summary>
        /// Each line is a new instance of its style's prefab under the given parent. The Localize
        /// component is disabled so the text from line.left is not replaced by its own term.
        /// </summary>
        protected void SetText(UILine line, Transform parent) 
        {
            var lineItem = Instantiate(
                this.TooltipStyleManifest.styleInfos.Find(x => x.lineStyle == line.lineStyle).linePrefab, parent);
            var comp = lineItem.GetComponentInChildren<TextMeshProUGUI>();
            var localize = lineItem.GetComponentInChildren<Localize>();
            if (localize) { localize.enabled = false; }
            if (comp) {
                comp.text = line.left;
            }
        }

        /// <summary>
        /// Both scaling styles use the ScalingDescription prefab. line.right, when present, is JSON
        /// parsed as TieredBlockValue for blocks or TieredDamage otherwise.
        /// </summary>
        protected void SetScalingDescriptionText(UILine line, Transform parentTransform, bool isBlockScaling)
        {
            var lineItem = Instantiate(
                TooltipStyleManifest.styleInfos.Find(x => x.lineStyle == UILineStyle.ScalingDescription).linePrefab,
                parentTransform);
            var comp = lineItem.GetComponent<UIScalingDescription>();
            if (comp)
            {
                _scalingDescription = comp;
                comp.SetText(line.left);
                if (line.right != null)
                {
                    if(isBlockScaling)
                    {
                        var tieredBlock = JsonUtility.FromJson<TieredBlockValue>(line.right);
                        comp.SetScalingInfo(tieredBlock, line.left);
                    }
                    else
                    {
                        var tieredDamage = JsonUtility.FromJson<TieredDamage>(line.right);
                        comp.SetScalingInfo(tieredDamage, line.left);
                    }
                }
            }
            else
            {
                _scalingDescription = null;
            }
        }

        /// <summary>
        /// True when the tooltip is either transparent or non-interactable.
        /// </summary>
        public bool CheckTooltipHide()
        {
            return this.canvasGroup.alpha == 0 || !this.canvasGroup.interactable;
        }
    }
}
