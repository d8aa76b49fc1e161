/*
 * Marks a displayed weapon with its item ID and its shelf's GuiID, and keeps the local transform
 * it was spawned with so ResetTransform can put it back after the user moves it.
 */
using UnityEngine;

namespace NORDEVEX.EA
{
    public class ItemShowArmory : MonoBehaviour
    {
        private TransformCache transformCache;
        private ItemID _itemID;

        private string parentGuiID; // ID của shelf chứa item này
        
        public ItemID ItemID { get => _itemID; set => _itemID = value; }
        public string ParentGuiID { get => parentGuiID; set => parentGuiID = value; }
        public TransformCache TransformCache { get => transformCache; set => transformCache = value; }
        
        /// <summary>
        /// The cached values are local, relative to the shelf container the item was spawned under.
        /// </summary>
        public void ResetTransform()
        {
            transform.localPosition = transformCache.initialPosition;
            transform.localRotation = transformCache.initialRotation;
            transform.localScale = transformCache.initialScale;
        }
    }
    
}
