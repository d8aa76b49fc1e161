/*
 * Moves a selection through the context menu's buttons with controller or keyboard navigation. It
 * runs only while the inventory is open and the movement region is the context menu. The first
 * such frame with buttons selects the last one. Navigation steps the index with a cooldown
 * coroutine, and Select fires the current button. Back closes the menu and returns the highlight
 * to the grid cell or the mouse position. Closing resets isIdBtn and isMoving, so the next opening
 * starts from the last button again.
 */
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX {
    public class InventoryContextMenuMovement : MonoBehaviour {
        private IInventoryMovement _inventoryMovement;
        private IInventoryManager _inventoryManager;
        private UIContextMenu contextMenu;
        private IInventoryHighlighter highlighter;
        private ICursorManager _cursorManager;

        private void Start() {
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            highlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            // Taken from the UIContextMenu singleton in Start; Update assumes it exists.
            contextMenu = UIContextMenu.Instance;
        }


        /// <summary>
        /// Index into contextMenu.ListBtn, kept within 0..Count-1 by MoveHighlightContextMenu.
        /// </summary>
        private int idBtn;
        /// <summary>
        /// True while DelayMove runs, which blocks further steps until the delay ends.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// Whether idBtn has been set for the current menu opening.
        /// </summary>
        private bool isIdBtn;

        private void Update() {
            if (_inventoryManager.InventoryState != InventoryState.Opened) {
                return;
            }

            if (_inventoryMovement.CurrentRegion != Region.ContextMenu) {
                return;
            }

            // The selection starts at the last button. For example, three buttons give idBtn 2.
            if (!isIdBtn && contextMenu.ListBtn.Count > 0) {
                idBtn = contextMenu.ListBtn.Count - 1;
                isIdBtn = true;
            }

            // Holding a direction steps once per TimeDelayMovement seconds, because each step
            // starts the cooldown coroutine.
            if (Utilities.GetNavigationVector() != Vector2Int.zero) {
                if (isMoving) {
                    return;
                }

                Vector2Int direction = Utilities.GetNavigationVector();
                MoveHighlightContextMenu(direction);
                StartCoroutine(DelayMove(_inventoryMovement.TimeDelayMovement));
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Select") && !_inventoryMovement.UsingKey) {
                // Tracking resets only when EmitOnClick reports true. Otherwise the menu stays
                // active at the same index.
                if (contextMenu.ListBtn[idBtn].EmitOnClick()) {
                    isIdBtn = false;
                    isMoving = false;
                    highlighter.ActiveContextMenu(false);
                }
            } else {
                _inventoryMovement.UsingKey = false;
            }

            if (UIGetInputRewired.Instance.GetButtonDown("Back") && !_inventoryMovement.UsingKey) {
                isIdBtn = false;
                isMoving = false;
                highlighter.ActiveContextMenu(false);
                // The highlight returns to the grid through the current cell on a controller, or
                // is recomputed from the mouse position otherwise.
                if (_cursorManager.GameControlState == ControlState.Controller) {
                    highlighter.OnHighlightCell();
                } else {
                    highlighter.UpdateHighlight(Input.mousePosition);
                }
            } else {
                _inventoryMovement.UsingKey = false;
            }
        }

        /// <summary>
        /// A positive y (up) lowers the index. For example, with three buttons and idBtn 1, y = 1
        /// gives 0. From idBtn 2, y = -1 gives 3, which is clamped back to 2.
        /// </summary>
        private void MoveHighlightContextMenu(Vector2Int pos) {
            idBtn = -pos.y + idBtn;
            if (idBtn < 0) {
                idBtn = 0;
            }

            if (idBtn > contextMenu.ListBtn.Count - 1) {
                idBtn = contextMenu.ListBtn.Count - 1;
            }

            contextMenu.SetButtonSelected(contextMenu.ListBtn[idBtn]);
        }

        private IEnumerator DelayMove(float timeDelay) {
            isMoving = true;
            yield return new WaitForSeconds(timeDelay);
            isMoving = false;
        }
    }
}
