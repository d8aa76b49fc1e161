/*
 * Serializable snapshot of a run: the inventory grid size, unlocked cells and placed items, the
 * character's level, currencies and inventory points, plus floor and difficulty. GameProgress
 * wraps one snapshot in a ScriptableObject asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public class SerializableInventoryData
	{
		public int gridWidth;
		public int gridHeight;
		public List<Vector2Int> unlockedCells;
		public List<SerializableGridPlacedItem> items;
	}

	[Serializable]
	public class SerializableCharacterData
	{
		public CharacterID characterID;
		public int level;
		public double experience;
		public int gold;
		public int metaCurrency;
		public List<int> inventoryPoints;
	}

	[Serializable]
	public class SerializableGameProgress
	{
		public SerializableInventoryData inventoryData;
		public SerializableCharacterData characterData;
		public int floor;
		public int difficulty;
	}

	public class GameProgress : ScriptableObject
	{
		public SerializableGameProgress gameProgress;

		/// <summary>
		/// Writing each element back into the list keeps the tier change if the element type is a
		/// value type, because the loop variable would then be a copy.
		/// </summary>
		void MakeTier(ItemRarity tier)
		{
			for (int i = 0; i < gameProgress.inventoryData.items.Count; i++)
			{
				var item = gameProgress.inventoryData.items[i];
				item.tier = tier;
				gameProgress.inventoryData.items[i] = item;
			}
		}
	}
}
