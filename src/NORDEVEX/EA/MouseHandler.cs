using UnityEngine;

namespace NORDEVEX.EA
{
    /// <summary>
    /// Sits on a shelf's collider in the exhibit editor. A click on the shelf frames it (or marks
    /// a point once it is framed); a click on a weapon shown on the focused shelf selects that
    /// weapon for editing. Shelves outside the editor lose it in ShelfArmory.SetupItem.
    /// </summary>
    public class MouseHandler : MonoBehaviour
    {
        private ShelfArmory _shelfArmory;
        private CameraExhibitArmoryController _cameraController;

        private void Awake()
        {
            _shelfArmory = GetComponentInParent<ShelfArmory>();
            _cameraController = FindObjectOfType<CameraExhibitArmoryController>();
        }

        private void OnMouseDown()
        {
            var eaManager = EAManager.Instance;
            if (eaManager == null || _shelfArmory == null) return;

            if (eaManager.CurrentShelfArmory == _shelfArmory && eaManager.CameraMain != null
                && Physics.Raycast(eaManager.CameraMain.ScreenPointToRay(Input.mousePosition), out var hit))
            {
                var item = hit.collider.GetComponentInParent<ItemShowArmory>();
                if (item != null && item.ParentGuiID == _shelfArmory.GuiID)
                {
                    eaManager.CurrentItem = item;
                    return;
                }
            }

            if (_cameraController != null)
            {
                _cameraController.HandleOnMouseClick(_shelfArmory);
            }
        }
    }
}
