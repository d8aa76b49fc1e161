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
        QualitySettings.vSyncCount = 1;
        UISettingsVSync.LoadSaveVsync();
        Assert.Equal(0, QualitySettings.vSyncCount);

        vsync.Next();
        Assert.Equal(1, PlayerPrefs.GetInt("vsync"));
    }

    [Fact]
    public void ExitConfirmRunsOnlyTheChosenCallbackAndClosesThePopup()
    {
        Host.Reset();
        var manager = new GameObject("PopUps").AddComponent<PopUpManager>();
        TestLifetimeScope.Start(manager);
        var window = new GameObject("Confirm");
        window.SetActive(false);
        var popup = window.AddComponent<ConfirmPopup>();
        var main = new GameObject("Main");
        main.AddComponent<CanvasGroup>();
        main.transform.SetParent(window.transform);
        var confirm = new GameObject("Yes").AddComponent<Button>();
        var cancel = new GameObject("No").AddComponent<Button>();
        ShopScene.Set(popup, "main", main.AddComponent<RectTransform>());
        ShopScene.Set(popup, "B_confirm", confirm);
        ShopScene.Set(popup, "B_cancel", cancel);
        ShopScene.Set(popup, "type", PopupType.CONFIRMATION);
        ShopScene.Set(popup, "titleHolder", new GameObject("Title").AddComponent<RectTransform>());
        ShopScene.Set(popup, "onlyMessageText", new GameObject("Message").AddComponent<TextMeshProUGUI>());
        ShopScene.Set(manager, "confirm", popup);
        ShopScene.Set(manager, "windows", new PopupWindowBase[] { popup });
        Host.Frame();
        Assert.False(window.activeSelf);

        int confirmed = 0, cancelled = 0;
        manager.ShowPopUpConfirm("Exit to menu?", OnConfirm: () => confirmed++, OnCancel: () => cancelled++);
        Assert.True(manager.IsShowing);
        Assert.True(window.activeSelf);
        confirm.onClick.Invoke();
        Host.Frames(30);
        Assert.Equal((1, 0), (confirmed, cancelled));
        Assert.False(window.activeSelf);
        Assert.False(manager.IsShowing);

        manager.ShowPopUpConfirm("Exit to menu?", OnConfirm: () => confirmed++, OnCancel: () => cancelled++);
        cancel.onClick.Invoke();
        confirm.onClick.Invoke();
        Host.Frames(30);
        Assert.Equal((1, 1), (confirmed, cancelled));
        Assert.False(manager.IsShowing);
    }
}
