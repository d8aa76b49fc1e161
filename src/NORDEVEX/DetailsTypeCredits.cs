using System;
using System.Collections.Generic;

namespace NORDEVEX {
	/// <summary>
	/// One credits section: its category, the people in it, and for translation the translators
	/// with their language.
	/// </summary>
	[Serializable]
	public class DetailsTypeCredits {
		public TypeCredits typeCredits;
		public List<string> members = new List<string>();
		public List<CreditsTranslationMember> translationMembers = new List<CreditsTranslationMember>();
	}
}
