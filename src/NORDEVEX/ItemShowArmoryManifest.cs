/*
 * Stores the armory layout in a ScriptableObject. It holds prefabs per shelf and wall type, placed
 * shelves and walls keyed by guiID, the items shown on each shelf keyed by item ID, and a separate
 * review transform per item. Methods find entries with linear searches. They edit an entry by
 * copying it out, changing it and writing it back at the same index. Lookups return null when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/ItemShowArmoryManifest")]
	public class ItemShowArmoryManifest : ScriptableObject
	{
		#region ItemArmoryReview

		public List<ItemShowArmoryData> listItemArmoryReview;
		#endregion

		#region Shelf Category
		
		[Header("Shelf")]
		public List<ShelfGameObject> _ShelfGameObjects;

		public List<ShelfData> _shelfDatas;

		/// <summary>
		/// Returns the prefab of the first entry with a matching type, so later entries of the same
		/// type are never used. An empty list or no match gives null.
		/// </summary>
		public GameObject GetPrefabShelf(ShelfType type)
		{
			if (_ShelfGameObjects.Count > 0)
			{
				foreach (var shelf in _ShelfGameObjects)
				{
					if (shelf.shelfType == type)
					{
						return shelf.prefab;
					}
				}
			}
		
			return null;
		}
		
		/// <summary>
		/// Adds only new guiIDs; a stored shelf with the same guiID is left unchanged. Change a
		/// stored shelf with UpdateTransformShelf instead. Shelves of type None are never stored.
		/// </summary>
		public void InsertShelf(ShelfData data)
		{
			if (data.shelfType == ShelfType.None)
			{
				return;
			}
			
			var id = _shelfDatas.FindIndex(x => x.guiID == data.guiID);
			if (id == -1)
			{
				_shelfDatas.Add(data);
			}
		}

		/// <summary>
		/// Does nothing for an unknown guiID. Writing the edited copy back at its index is what
		/// makes the change persist if ShelfData is a value type.
		/// </summary>
		public void UpdateTransformShelf(Vector3 pos, Dir dir, Vector3 scale, Quaternion rot, string guiID)
		{
			var id = _shelfDatas.FindIndex(x => x.guiID == guiID);
			if (id != -1)
			{
				var data = _shelfDatas[id];
				data.position = pos;
				data.dir = dir;
				data.scale = scale;
				data.rotation = rot;
				_shelfDatas[id] = data;
			}
		}
		
		/// <summary>
		/// Upserts one item on the shelf: an existing itemID takes the new position, rotation and
		/// scale, and an unknown one is appended. An unknown guiID changes nothing.
		/// </summary>
		public void UpdateItemsShowShelf(ItemShowArmoryData itemShowArmory, string guiID)
		{
			var id = _shelfDatas.FindIndex(x => x.guiID == guiID);
			if (id != -1)
			{
				var data = _shelfDatas[id];

				//find index item in list item show by item id
				var idItem = data.itemsShow.FindIndex(x => x.itemID == itemShowArmory.itemID);
				if (idItem != -1)//index not equal -1 -> data already exit -> update information
				{
					var itemData = data.itemsShow[idItem];
					itemData.itemID = itemShowArmory.itemID;
					itemData.position = itemShowArmory.position;
					itemData.rotation = itemShowArmory.rotation;
					itemData.scale = itemShowArmory.scale;
					
					data.itemsShow[idItem] = itemData;
				}
				else //we need insert item show into list item show
				{
					data.itemsShow.Add(itemShowArmory);
				}
				_shelfDatas[id] = data;
			}
		}

		/// <summary>
		/// Removes at most the first entry with this itemID from each shelf. The shelves themselves
		/// stay, even when left empty.
		/// </summary>
		public void RemoveItemsShowShelf(ItemID itemID) // right now just remove item -> don't thinking remove shelf after item not exit
		{
			foreach (var data in _shelfDatas)
			{
				var index = data.itemsShow.FindIndex(x => x.itemID == itemID);
				if (index != -1)
				{
					data.itemsShow.Remove(data.itemsShow[index]);
				}
			}
		}
		
		/// <summary>
		/// Searches every shelf, so an item shown on any shelf counts.
		/// </summary>
		public bool CheckItemContain(ItemID itemID)
		{
			foreach (var data in _shelfDatas)
			{
				foreach (var item in data.itemsShow)
				{
					if (item.itemID == itemID)
					{
						return true;
					}
				}
			}

			return false;
		}


		public void ClearListShelf() => _shelfDatas.Clear();
		
		public void ClearListShelfByGuiID(string guiID)
		{
			var b = false;
			var id = _shelfDatas.FindIndex(x => x.guiID == guiID);
			if (id != -1)
			{
				_shelfDatas.Remove(_shelfDatas[id]);
				b = true;
			}
		}

		#endregion
		
		#region ItemArmoryReview

		/// <summary>
		/// Moves every review entry to the same position. Rotation and scale are written back
		/// unchanged.
		/// </summary>
		public void RestAllPositionArmoryReview(Vector3 vector3)
		{
			if (listItemArmoryReview.Count > 0)
			{
				for (var i = 0; i < listItemArmoryReview.Count; i++)
				{
					var a = listItemArmoryReview[i];
					a.position = vector3;
					a.rotation = listItemArmoryReview[i].rotation;
					a.scale = listItemArmoryReview[i].scale;
					
					listItemArmoryReview[i] = a;
				}
			}
		}

		/// <summary>
		/// Upserts by itemID: appends a new entry, or overwrites the transform of the existing one.
		/// </summary>
		public void UpdateItemArmoryReview(ItemShowArmoryData itemShowArmoryData)
		{
			var id = listItemArmoryReview.FindIndex(x => x.itemID == itemShowArmoryData.itemID);
			if (id == -1)
			{
				listItemArmoryReview.Add(itemShowArmoryData);
			}
			else
			{
				var b = listItemArmoryReview[id];
				b.position = itemShowArmoryData.position;
				b.rotation = itemShowArmoryData.rotation;
				b.scale = itemShowArmoryData.scale;
				
				listItemArmoryReview[id] = b;
			}
		}

		/// <summary>
		/// Returns null both for an empty list and for an item with no entry.
		/// </summary>
		public ItemShowArmoryData? FindItemArmoryReview(ItemID itemID)
		{
			if (listItemArmoryReview.Count > 0)
			{
				var id = listItemArmoryReview.FindIndex(x => x.itemID == itemID);
				if (id != -1)
				{
					return listItemArmoryReview[id];
				}
			}

			return null;
		}
		#endregion

		#region ShelfWall

		
		[Header("Shelf Wall")]
		public List<ShelfWallGameObject> _ShelfWallGameObjects;

		public List<ShelfWallData> _shelfWallDatas;
		/// <summary>
		/// Upserts by guiID, and writes an existing wall back only when the compare finds a
		/// difference.
		/// </summary>
		public void InsertShelfWall(ShelfWallData data)
		{
			var id = _shelfWallDatas.FindIndex(x => x.guiID == data.guiID);
			
			if (id == -1)
			{
				_shelfWallDatas.Add(data);
			}
			else
			{
				var isEqual = CompareShelfWallArmoryData(data, _shelfWallDatas[id]);
				if (isEqual == false)
				{
					var newdata = _shelfWallDatas[id];
					newdata.type = data.type;
					newdata.position = data.position;
					newdata.rotation = data.rotation;
					newdata.scale = data.scale;

					_shelfWallDatas[id] = newdata;
				}
			}
		}

		public void RemoveShelfWall(string guiID)
		{
			var id = _shelfWallDatas.FindIndex(x => x.guiID == guiID);
		
			if (id != -1)
			{
				_shelfWallDatas.Remove(_shelfWallDatas[id]);
			}
		}

		public GameObject GetPrefabShelfWall(ShelfWallType type)
		{
			if (_ShelfWallGameObjects.Count > 0)
			{
				foreach (var shelfWall in _ShelfWallGameObjects)
				{
					if (shelfWall.type == type)
					{
						return shelfWall.prefab;
					}
				}
			}
		
			return null;
		}

		private bool CompareShelfWallArmoryData(ShelfWallData data1, ShelfWallData data2)
		{
			// Uses Equals rather than ==, so vectors and rotations must match exactly. Unity's ==
			// on these types tolerates tiny differences.
			if (data1.position.Equals(data2.position) && data1.rotation.Equals(data2.rotation) && data1.scale.Equals(data2.scale) && data1.type == data2.type)
			{
				return true;
			}

			return false;
		}
	
		private bool CompareItemShowArmoryData(ItemShowArmoryData data1, ItemShowArmoryData data2)
		{
			if (data1.position.Equals(data2.position) && data1.rotation.Equals(data2.rotation) && data1.scale.Equals(data2.scale))
			{
				return true;
			}

			return false;
		}
		#endregion
	}
}
