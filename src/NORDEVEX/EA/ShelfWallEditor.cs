/*
 * A wall shelf placed by EAManager.InsertShelfWall. It carries a GUID string assigned at
 * placement, its type set in the inspector, and the local transform captured at placement, which
 * ResetTransform restores.
 */
using UnityEngine;

namespace NORDEVEX.EA
{
    public class ShelfWallEditor : MonoBehaviour
    {
        private TransformCache transformCache;
        [SerializeField] private ShelfWallType _shelfWallType;
        private string guiID;

        public string GuiID { get => guiID; set => guiID = value; }
        public TransformCache TransformCache { get => transformCache; set => transformCache = value; }
        public ShelfWallType ShelfWallType => _shelfWallType;
     
        /// <summary>
        /// Values are local, relative to the wallShelves parent it was instantiated under.
        /// </summary>
        public void ResetTransform()
        {
            transform.localPosition = transformCache.initialPosition;
            transform.localRotation = transformCache.initialRotation;
            transform.localScale = transformCache.initialScale;
        }
    }
}
