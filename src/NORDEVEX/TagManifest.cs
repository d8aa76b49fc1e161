/*
 * Stores item tags and meta tags. GetTagByID searches only tags, not metaTags, and returns the
 * first match or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/TagManifest")]
	public class TagManifest : ScriptableObject
	{
		public List<ItemTag> tags;
		public List<ItemTag> metaTags;

		/// <summary>
		/// Renumbers tags to their 1-based list position; for example, the third tag gets value 3.
		/// </summary>
		private void UpdateTagID()
		{
			for (int i = 0; i < tags.Count; i++)
			{
				var targetTagID = i + 1;
				if (tags[i].value != targetTagID)
				{
					tags[i].value = targetTagID;
				}
			}
		}

		public ItemTag GetTagByID(int tagID)
		{
			return tags.Find(x => x.value == tagID);
		}
	}
}
