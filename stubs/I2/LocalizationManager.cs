// Stand-in for I2.Loc.LocalizationManager (I2 Localization): terms looked up in the registered language sources, the "I2Languages" resource first; a language switch re-localizes.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();
        static bool initialized;
        static string mCurrentLanguage;

        static LocalizationManager()
        {
            Host.ResetHooks.Add(() => { Sources.Clear(); initialized = false; mCurrentLanguage = null; });
        }

        // Setting a language no source has is ignored, as in I2.
        public static string CurrentLanguage
        {
            get { InitializeIfNeeded(); return mCurrentLanguage; }
            set
            {
                InitializeIfNeeded();
                string supported = GetSupportedLanguage(value);
                if (string.IsNullOrEmpty(supported) || mCurrentLanguage == supported) return;
                mCurrentLanguage = supported;
                LocalizeAll();
            }
        }

        // Sources come from Resources "I2Languages" (a LanguageSourceAsset) and any LanguageSource that wakes up;
        // the start language is the first enabled language.
        public static bool InitializeIfNeeded()
        {
            if (initialized) return false;
            initialized = true;
            var asset = Resources.Load<LanguageSourceAsset>("I2Languages");
            if (asset != null) AddSource(asset.mSource);
            return true;
        }

        public static void AddSource(LanguageSourceData Source)
        {
            if (Sources.Contains(Source)) return;
            Sources.Add(Source);
            Source.UpdateDictionary();
            if (mCurrentLanguage == null)
                foreach (var l in Source.mLanguages)
                    if (l.IsEnabled()) { mCurrentLanguage = l.Name; break; }
        }

        public static void RemoveSource(LanguageSourceData Source) => Sources.Remove(Source);

        static string GetSupportedLanguage(string Language)
        {
            foreach (var allowRegion in new[] { false, true })
                foreach (var s in Sources)
                {
                    int i = s.GetLanguageIndex(Language, allowRegion, false);
                    if (i >= 0) return s.mLanguages[i].Name;
                }
            return null;
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (Initialize) InitializeIfNeeded();
            foreach (var s in Sources) if (s.GetLanguageIndex(Language, false, SkipDisabled) >= 0) return true;
            if (AllowDiscartingRegion)
                foreach (var s in Sources) if (s.GetLanguageIndex(Language, true, SkipDisabled) >= 0) return true;
            return false;
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            InitializeIfNeeded();
            var list = new List<string>();
            foreach (var s in Sources)
                foreach (var l in s.GetLanguages(SkipDisabled))
                    if (!list.Contains(l)) list.Add(l);
            return list;
        }

        // null when no source has the term, as I2 does.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(Term)) return null;
            InitializeIfNeeded();
            foreach (var s in Sources)
                if (s.TryGetTranslation(Term, out var translation, overrideLanguage)) return translation;
            return null;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
            => GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);

        // Every Localize in the scene re-applies its term: the active ones now, inactive ones when forced
        // (the rest do it when they are enabled).
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var l in Object.FindObjectsOfType<Localize>(true)) l.OnLocalize(Force);
        }
    }
}
