/*
 * Serializable credit data: a translator entry that can name its language in English, and a
 * ScriptableObject asset holding the credits list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX {
	[Serializable]
	public struct CreditsTranslationMember {
		public string nameMember;
		public Language language;
		public TranslationType translationType;

		/// <summary>
		/// Maps the language to an English display name. Chinese is shown as "Traditional Chinese",
		/// and any language not listed yields an empty string.
		/// </summary>
		public string GetString() {
			switch (language) {
				case Language.English: return "English";
				case Language.Japanese: return "Japanese";
				case Language.German: return "German";
				case Language.Chinese: return "Traditional Chinese";
				case Language.SimplifiedChinese: return "Simplified Chinese";
				case Language.Vietnamese: return "Vietnamese";
				case Language.Russian: return "Russian";
				case Language.Korean: return "Korean";
				default: return "";
			}
		}
	}
	
	
	
	[CreateAssetMenu(menuName = "Database/CreditsManifest")]
	public class CreditsManifest : ScriptableObject {
		public List<DetailsTypeCredits> list;
	}
	
}
