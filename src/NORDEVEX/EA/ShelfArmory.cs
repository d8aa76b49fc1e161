/*
 * A display shelf that spawns weapon models from saved layout data under its container and tags
 * each with an ItemShowArmory. It then decides which of them are visible from unlock and voucher
 * status, and reveals items later when the armory management screen reports an unlock. Its
 * services come from the shared VContainer container and its manifests and config from Resources,
 * all loaded once by Initialize, which runs from Awake or from the first SetupItem, whichever
 * comes first. The unlock subscription made there is removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX.EA
{
    public class ShelfArmory : MonoBehaviour
    {
        [SerializeField] private ShelfType type;
        [SerializeField] private string guiID;
        [SerializeField] private Transform container;
        [SerializeField] private Dir dir;
            
        private List<ItemShowArmory> _listItemShow = new List<ItemShowArmory>();
        private ItemShowArmoryManifest _showArmoryManifest;
        /// <summary>
        /// When false, spawned items start hidden and the shelf's MouseHandler is destroyed during
        /// SetupItem.
        /// </summary>
        private bool _isMouseHandle;
        private Renderer _renderer;
        private MouseHandler _mouseHandler;
        /// <summary>
        /// Guards Initialize so resolving services and subscribing to OnUnlockItem happen only
        /// once, even if SetupItem runs before Awake.
        /// </summary>
        private bool _initialize;

        private IArmoryRoomManagementScreen _armoryRoomManagementScreen;
        private IUnlockStatusProvider _unlockStatusProvider;
        private InventoryItemManifest _itemManifest;
        private GameConfig _gameConfig;

        public ShelfType Type { get => type; set => type = value; }
        public string GuiID { get => guiID; set => guiID = value; }
        public Dir Dir { get => dir; set => dir = value; }
        public bool IsMouseHandle { get => _isMouseHandle; set => _isMouseHandle = value; }
        public Renderer Renderer => _renderer;
        
        public Transform Container => container;
        
        private void Awake()
        {
            Initialize();
        }
        
        private void Initialize()
        {
            // A second run would subscribe OnUnlockItem twice.
            if (_initialize) return;
            _initialize = true;
            // set các renderer cho shelf
            _renderer = GetComponentInChildren<Renderer>();
            _armoryRoomManagementScreen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _itemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            _gameConfig = Resources.Load<GameConfig>("GameConfig");
            _showArmoryManifest = Resources.Load<ItemShowArmoryManifest>("Manifests/ItemShowArmoryManifest");
            if (_armoryRoomManagementScreen != null)
                _armoryRoomManagementScreen.OnUnlockItem += OnUnlockItem;
        }
        
        /// <summary>
        /// Kệ trưng bày
        /// </summary>
        /// <param name="datas">Ds item xuất trên kệ</param>
        /// <param name="itemManifest">Quản lý data item?</param>
        /// <param name="isDestroyCollider">true sẽ bỏ collider đk</param>
        public void SetupItem(List<ItemShowArmoryData> datas, InventoryItemManifest itemManifest, bool isDestroyCollider)
        {
            if (!_initialize)
            {
                Initialize();
            }
            // Entries whose item is missing from itemManifest or is not a weapon are skipped.
            if (datas != null && datas.Count > 0)
            {
                foreach (var data in datas)
                {
                    // Kiểm tra dữ liệu vũ khí
                    InventoryItemData item = itemManifest.GetItem(data.itemID);
                    if (item != null && item is InventoryWeaponData weaponData)
                    {
                        GameObject go = GameObject.Instantiate(weaponData.gridPrefab, container);
                        // Saved position, rotation and scale are local to container, so the layout
                        // moves with the shelf.
                        go.transform.localPosition = data.position;
                        go.transform.localRotation= data.rotation;
                        go.transform.localScale = data.scale;

                        // Chưa có voucher và chưa unlock thì ẩn đi
                        if (!_isMouseHandle)
                        {
                            go.SetActive(false);
                        }
                        // Gắn Component
                        GridItemController weaponController = go.GetComponent<GridItemController>();
                        BoxCollider collider = go.GetComponent<BoxCollider>();
                        // The collider and the model's origin are re-centred on the spawned
                        // object's pivot, so the saved position places the model itself.
                        collider.center = Vector3.zero;

                        weaponController.OriginTransform.localPosition = Vector3.zero;
                        
                        // Child heights are flattened onto the origin; for example a child at
                        // (0.1, 0.3, 0) moves to (0.1, 0, 0).
                        if (weaponController.OriginTransform.childCount > 0)
                        {
                            // Cây súng có bao đạn thì set lại pos cho bao đạn
                            for (int i = 0; i < weaponController.OriginTransform.childCount; i++)
                            {
                                var pos = weaponController.OriginTransform.GetChild(i).localPosition;
                                weaponController.OriginTransform.GetChild(i).localPosition = new Vector3(pos.x, 0, pos.z);
                            }
                        }
                        var itemShow = go.AddComponent<ItemShowArmory>();
                        itemShow.ItemID = weaponData.ItemID;
                        itemShow.ParentGuiID = guiID;
                        // The cache equals the saved layout, so ItemShowArmory.ResetTransform
                        // returns the item to where it was spawned.
                        itemShow.TransformCache = new TransformCache()
                        {
                            initialPosition = data.position,
                            initialRotation = data.rotation,
                            initialScale = data.scale,
                        };

                        _listItemShow.Add(itemShow);
                        
                        // The MouseHandler is looked up once and reused for later items.
                        if (_mouseHandler == null)
                            _mouseHandler = GetComponentInChildren<MouseHandler>();
                        // Unity's Destroy takes effect at the end of the frame, so these
                        // components still exist for the rest of this call.
                        Destroy(weaponController);
                        if (!_isMouseHandle)
                        {
                            Destroy(_mouseHandler);
                        }
                        if (isDestroyCollider)
                        {
                            Destroy(collider);
                        }
                    }
                }
            }
            // Init item với trạng thái hiển thị
            if (_unlockStatusProvider != null)
            {
                // The pass covers every item on this shelf, including those spawned by earlier
                // calls.
                var listItemIdUnlock = DataManager.Instance.GetAllItemUnlock();
                if (_listItemShow.Count > 0)
                {
                    foreach (var itemShow in _listItemShow)
                    {
                        // Status comes from the Resources manifest, not the itemManifest argument;
                        // items it lacks or the config filter rejects keep their current
                        // visibility.
                        var data = _itemManifest.items.Find(item => item.ItemID == itemShow.ItemID);
                        if (data == null) continue;
                        if (!_gameConfig.itemFilter.IsValid(data)) continue;
                        // An item is shown if DataManager lists it as unlocked and it has no
                        // voucher, or if IsItemUnlocked is true and it has a voucher; otherwise it
                        // keeps its current state, which is hidden when _isMouseHandle is false.
                        var isUnlocked = _unlockStatusProvider.IsItemUnlocked(data, out var voucher) && voucher;
                        if (listItemIdUnlock.Contains(itemShow.ItemID) && !voucher)
                        {
                            itemShow.gameObject.SetActive(true);
                        }

                        if (isUnlocked)
                        {
                            itemShow.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first active Collider found on this object or its children is toggled,
        /// whichever that is in the hierarchy.
        /// </summary>
        public void SetOnCollider(bool isOn)
        {
            Collider boxCollider = GetComponentInChildren<Collider>();
            if (boxCollider)
            {
                boxCollider.enabled = isOn; 
            }
        }

        private void OnDestroy()
        {
            if (_armoryRoomManagementScreen != null)
                _armoryRoomManagementScreen.OnUnlockItem -= OnUnlockItem;
        }

        /// <summary>
        /// Shows the first item on this shelf with the unlocked ID; IDs not on this shelf are
        /// ignored.
        /// </summary>
        private void OnUnlockItem(ItemID itemID)
        {
            if (_listItemShow.Count > 0)
            {
                var item = _listItemShow.Find(x => x.ItemID == itemID);
                if(item != null)
                    item.gameObject.SetActive(true);
            }
        }
        
    }
    
}
