/*
 * Checks the VSync settings row round trip: a new save folder loads PlayerPrefs "vsync" as 1,
 * Action(0) saves 0, LoadSaveVsync applies that to QualitySettings.vSyncCount, and Next saves 1
 * again.
 */
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void VSyncToggleSavesItsValueAndTheSavedValueIsAppliedOnTheNextLaunch()
    {
        PlayerSession.NewSaveFolder();
        Host.Reset();
        new GameObject("Sound").AddComponent<SoundManager>();
        var row = new GameObject("VSync");
        row.SetActive(false);
        var toggle = row.AddComponent<Toggle>();
        var vsync = row.AddComponent<UISettingsVSync>();
        ShopScene.Set(vsync, "toglle", toggle);
        UISettingsVSync.LoadSaveVsync();
        Assert.Equal(1, PlayerPrefs.GetInt("vsync"));
        row.SetActive(true);
        Assert.True(toggle.isOn);

        vsync.Action(0);
        Assert.Equal(0, PlayerPrefs.GetInt("vsync"));
        // Set to 1 first, so reading 0 afterwards can only come from the saved value.
        QualitySettings.vSyncCount = 1;
        UISettingsVSync.LoadSaveVsync();
        Assert.Equal(0, QualitySettings.vSyncCount);

        vsync.Next();
        Assert.Equal(1, PlayerPrefs.GetInt("vsync"));
    }
}
