// Stand-in for I2.Loc.LanguageSourceData, TermData, LanguageData, LanguageSourceAsset and LanguageSource (I2 Localization): languages and terms held as I2 serializes them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
        public byte Flags;   // bit 1: disabled
        public bool IsEnabled() => (Flags & 1) == 0;
    }

    [Serializable]
    public class TermData
    {
        public string Term = string.Empty;
        public string[] Languages = Array.Empty<string>();   // one translation per language of the source, in its order
        public string GetTranslation(int idx) => Languages != null && idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
    }

    // A language source as I2 keeps it: {"mLanguages": [{"Name", "Code"}], "mTerms": [{"Term", "Languages": [...]}]}.
    [Serializable]
    public class LanguageSourceData
    {
        public List<TermData> mTerms = new List<TermData>();
        public List<LanguageData> mLanguages = new List<LanguageData>();
        [NonSerialized] Dictionary<string, TermData> mDictionary;

        public void Awake()
        {
            LocalizationManager.AddSource(this);
            LocalizationManager.LocalizeAll(true);
        }
        public void OnDestroy() => LocalizationManager.RemoveSource(this);

        public void UpdateDictionary()
        {
            mDictionary = new Dictionary<string, TermData>(StringComparer.Ordinal);
            foreach (var t in mTerms)
                if (t != null && !string.IsNullOrEmpty(t.Term)) mDictionary[t.Term] = t;
        }

        public TermData GetTermData(string term)
        {
            if (string.IsNullOrEmpty(term)) return null;
            if (mDictionary == null) UpdateDictionary();
            return mDictionary.TryGetValue(term, out var data) ? data : null;
        }

        // By name, ignoring case; then, if allowed, by the name without its region ("English (Canada)" -> "English").
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            if (string.IsNullOrEmpty(language)) return -1;
            for (int i = 0; i < mLanguages.Count; i++)
                if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase)) return i;
            if (!AllowDiscartingRegion) return -1;
            string bare = WithoutRegion(language);
            for (int i = 0; i < mLanguages.Count; i++)
                if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Equals(WithoutRegion(mLanguages[i].Name), bare, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        static string WithoutRegion(string language)
        {
            int i = language.IndexOfAny(new[] { '(', '[' });
            return (i < 0 ? language : language.Substring(0, i)).Trim();
        }

        public List<string> GetLanguages(bool skipDisabled = true)
        {
            var list = new List<string>();
            foreach (var l in mLanguages) if (!skipDisabled || l.IsEnabled()) list.Add(l.Name);
            return list;
        }

        // The term's text in the language; an empty one falls back to the first language that has a text,
        // as I2's default "Fallback" for missing translations; "---" means deliberately empty.
        public bool TryGetTranslation(string term, out string Translation, string overrideLanguage = null)
        {
            Translation = null;
            int index = GetLanguageIndex(overrideLanguage ?? LocalizationManager.CurrentLanguage, true, false);
            var data = index >= 0 ? GetTermData(term) : null;
            if (data == null) return false;
            Translation = data.GetTranslation(index);
            if (Translation == "---") { Translation = ""; return true; }
            if (!string.IsNullOrEmpty(Translation)) return true;
            for (int i = 0; i < mLanguages.Count; i++)
            {
                var t = data.GetTranslation(i);
                if (!string.IsNullOrEmpty(t) && t != "---" && mLanguages[i].IsEnabled()) { Translation = t; return true; }
            }
            Translation = null;
            return false;
        }
    }

    // The "I2Languages" asset in Resources, which LocalizationManager loads first.
    public class LanguageSourceAsset : ScriptableObject
    {
        public LanguageSourceData mSource = new LanguageSourceData();
    }

    // A source kept on a GameObject (such as the game's i2Loader prefab): registered while it exists.
    public class LanguageSource : MonoBehaviour
    {
        public LanguageSourceData mSource = new LanguageSourceData();
        void Awake() => mSource.Awake();
        void OnDestroy() => mSource.OnDestroy();
    }
}
