/*
 * Stage routine that rounds its argument to the nearest integer and passes it to the inventory
 * manager's ExpandInventory, so 2.6 becomes 3.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/IncreaseInventorySpaceRoutine")]
    public class IncreaseInventorySpaceRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            var rt = Mathf.RoundToInt(t1);
            Debug.Log("IncreaseInventorySpaceRoutine..." + t1);
            CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>().ExpandInventory(rt);
        }
    }
}
