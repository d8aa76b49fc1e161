// Stand-in for I2.Loc.Localize (I2 Localization): a term whose translation is written into the TextMeshPro text on the same GameObject.
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        [System.NonSerialized] string LastLocalizedLanguage;

        void Awake() => OnLocalize();
        void OnEnable() => OnLocalize();

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) mTerm = primary;
            OnLocalize(true);
        }

        // A missing translation leaves the text as it is, as I2's text targets do.
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
            var language = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(language)) return;
            if (!Force && LastLocalizedLanguage == language) return;
            LastLocalizedLanguage = language;
            if (string.IsNullOrEmpty(mTerm)) return;
            var translation = LocalizationManager.GetTranslation(mTerm);
            var target = GetComponent<TMP_Text>();
            if (translation != null && target != null) target.text = translation;
        }
    }
}
