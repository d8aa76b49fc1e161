/*
 * Holds a language name and, in LanguageChange, applies it to I2 Localization, saves it under the
 * "Language" PlayerPrefs key and raises a void event for listeners.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class LanguageDropDown : MonoBehaviour
{
    public string language;
    [SerializeField] private VoidEvent OnLanguageChange;
    private List<string> list;

    private void Awake()
    {
        list = LocalizationManager.GetAllLanguages();
    }
    
    private void LanguageChange()
    {
        LocalizationManager.CurrentLanguage = language;
        PlayerPrefs.SetString("Language",language);
        PlayerPrefs.Save();
        OnLanguageChange.Raise();
    }
}
