using System.Collections;
using System.Linq;
using DG.Tweening;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Shows the finished run's bag on the victory screen: a copy of the character's grid whose
    /// unlocked cells appear one after another, then its items grow into place. Runs on unscaled
    /// time, since the game is stopped behind the screen.
    /// </summary>
    public class GridEndGameController : MonoBehaviour
    {
        [SerializeField] private InventoryGridUIGameOver endGameGrid;
        [SerializeField] private float durationShowCell = 0.2f;
        [SerializeField] private float intervalShowCell = 0.03f;
        [SerializeField] private float durationShowItem = 0.3f;
        [SerializeField] private SetupCellShow setupCellShow;

        private Coroutine _routine;

        public void ShowInventoryGridEndGame()
        {
            if (_routine != null) StopCoroutine(_routine);
            _routine = StartCoroutine(ShowRoutine());
        }

        private IEnumerator ShowRoutine()
        {
            var inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            var sourceGrid = inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();

            endGameGrid.Initialization();
            endGameGrid.DurationShowCellTween = durationShowCell;
            endGameGrid.SetupCellShow = setupCellShow;
            endGameGrid.CreateGrid(sourceGrid.Grid.Width, sourceGrid.Grid.Height);

            foreach (var cell in sourceGrid.Grid.AllCells().Where(x => !sourceGrid.Grid[x].IsLocked).ToList())
            {
                endGameGrid.UnlockCell(cell);
                yield return new WaitForSecondsRealtime(intervalShowCell);
            }

            yield return new WaitForSecondsRealtime(durationShowCell);

            foreach (var placedItem in sourceGrid.AllPlacedItems().ToList())
            {
                endGameGrid.PlaceItem(placedItem.InstancedItem, placedItem.GridOrigin, placedItem.Direction, false, false);
            }

            // SetUpPlacedItem left every item at scale zero.
            foreach (var placedItem in endGameGrid.AllPlacedItems())
            {
                var itemController = placedItem.GetComponentInChildren<GridItemController>();
                if (itemController)
                {
                    itemController.OriginTransform.DOScale(Vector3.one, durationShowItem).SetUpdate(true);
                }
            }

            _routine = null;
        }
    }
}
