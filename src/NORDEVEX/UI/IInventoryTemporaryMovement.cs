/*
 * Contract for moving a selection among temporary positions: selected item, menu and drag state,
 * stepping by index or direction, highlighting, delayed moves and putting items back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
	public interface IInventoryTemporaryMovement
	{
		GameObject ItemSelected { get; set; }
		bool OpenContextMenu { get; set; }
		bool IsDragging { get; }

		void MoveNextIndex();
		void MoveToIndex(int index, List<PositionShop3DData> list);
		void MovePreviousIndex();
		void MoveUp();
		void MoveDown();
		void HighlightItemSelected();
		void DelayMove(float delayTime);
		void PutBackToTemporary();
	}
}
