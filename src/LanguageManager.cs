/*
 * Chooses the startup language in Awake, applies it to I2 Localization, saves it to PlayerPrefs
 * and publishes it through a string variable.
 */
using I2.Loc;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using NORDEVEX;

public class LanguageManager : MonoBehaviour
{
    [SerializeField] private StringVariable _language;
    [SerializeField] private bool useCheatLanguage;
    [SerializeField] private string languageChange;
    private void Awake()
    {
        var language = "English";
        // A saved "Language" value is used only when useLanguageControl is set; otherwise the
        // Korean flag decides, and the write below overwrites any saved value.
        if (DataManager.Instance.GameConfig.useLanguageControl)
        {
            if (PlayerPrefs.HasKey("Language"))
            {
                language = PlayerPrefs.GetString("Language");
            }
            else
            {
                language = DataManager.Instance.GameConfig.useLanguageKorean ? "Korean" : "English";
            }
        }
        else
        {
            language = DataManager.Instance.GameConfig.useLanguageKorean ? "Korean" : "English";
        }
        LocalizationManager.CurrentLanguage = language;
        PlayerPrefs.SetString("Language",language);
        PlayerPrefs.Save();
        _language.Value = language;
    }
}
