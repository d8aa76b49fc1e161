/*
 * Stage routine asset whose Do only logs a message and does not read its argument.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/AddGoldRoutine")]
    public class AddGoldRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            Debug.Log("AddGoldRoutine...");
        }
    }
}
