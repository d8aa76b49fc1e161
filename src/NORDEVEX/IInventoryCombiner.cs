using System;
using UnityEngine;

namespace NORDEVEX
{
	/// <summary>
	/// Combines matching items in the inventory for a price.
	/// </summary>
	public interface IInventoryCombiner
	{
		// The item is combined or not
        bool IsCombining();
        // The number of combinations the player item requires
        int NumberCombine { get; }
        bool CheckCanPurchaseItem();

        event Action<bool> OnUpdateUICombine;
        float GetPriceCombine();
        /// <summary>
        /// Checks whether another item can be combined with the current one.
        /// </summary>
        bool CheckAnotherItemCombinable(InstancedItem anotherItem);

        /// <summary>
        /// While locked, combining should not start.
        /// </summary>
        bool IsLock { get; }
    }
}
