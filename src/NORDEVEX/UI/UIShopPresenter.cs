using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Puts the rolled offers on the shop's spawn positions, one UIShopItem3D each. A locked offer
    /// keeps its position through a reroll; buying an offer (clicking it) goes through
    /// IInventoryManager.PurchaseItem and removes the offer when the item was placed.
    /// </summary>
    public class UIShopPresenter : MonoBehaviour
    {
        [SerializeField] private UIShopItem3D shopItemPrefab;
        [SerializeField] private Vector3 itemScale = Vector3.one;

        private readonly List<UIShopItem3D> _shopItems = new List<UIShopItem3D>();
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryManager _inventoryManager;

        private void Resolve()
        {
            _shopItem3DProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        }

        /// <summary>
        /// Fills every position without a locked offer, in order, from items; positions left over
        /// stay empty.
        /// </summary>
        public void PresentItems(List<InstancedItem> items)
        {
            Resolve();
            var positions = _shopItem3DProvider.Items3DPositionSpawn;
            while (_shopItems.Count < positions.Count) _shopItems.Add(null);

            var next = 0;
            for (var i = 0; i < positions.Count; i++)
            {
                var current = _shopItems[i];
                if (current != null && current.IsLock) continue;

                if (current != null)
                {
                    _shopItems[i] = null;
                    Destroy(current.gameObject);
                }

                if (next >= items.Count) continue;
                _shopItems[i] = CreateShopItem(items[next++], positions[i].transform);
            }

            _shopItem3DProvider.ArrangePosition();
        }

        public List<InstancedItem> GetListItemLock()
        {
            var result = new List<InstancedItem>();
            foreach (var shopItem in _shopItems)
            {
                if (shopItem != null && shopItem.IsLock) result.Add(shopItem.InstancedItem);
            }

            return result;
        }

        /// <summary>
        /// Empties the shop, locked offers included, for a newly loaded character.
        /// </summary>
        public void ResetNumberItem()
        {
            for (var i = 0; i < _shopItems.Count; i++)
            {
                if (_shopItems[i] != null) Destroy(_shopItems[i].gameObject);
                _shopItems[i] = null;
            }
        }

        private UIShopItem3D CreateShopItem(InstancedItem item, Transform parent)
        {
            var shopItem = Instantiate(shopItemPrefab, parent);
            shopItem.transform.localPosition = Vector3.zero;
            shopItem.SetItem(item, itemScale);
            shopItem.OnPurchase += instancedItem => HandlePurchase(shopItem, instancedItem);
            shopItem.OnItemDestroy += HandleItemDestroy;
            return shopItem;
        }

        private void HandlePurchase(UIShopItem3D shopItem, InstancedItem item)
        {
            if (_inventoryManager.PurchaseItem(item))
            {
                HandleItemDestroy(shopItem);
                Destroy(shopItem.gameObject);
            }
            else
            {
                shopItem.PlayErrorFeedback();
            }
        }

        private void HandleItemDestroy(UIShopItem3D shopItem)
        {
            var index = _shopItems.IndexOf(shopItem);
            if (index >= 0) _shopItems[index] = null;
        }
    }
}
