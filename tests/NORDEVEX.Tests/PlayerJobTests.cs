using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Hellmade.Sound;
using NORDEVEX;
using TMPro;
using UnityEngine;
using VContainer;
using Xunit;

// The menu-side jobs as a user plays them: the scene as Player/ loads it, driven with the commands typed into Player.
public class PlayerJobTests
{
    const string Menu = "Game/MainMenuRoot/MenuCanvas";
    const string Buttons = Menu + "/MainMenuScreen/Buttons";
    const string Settings = "Game/Canvas/Settings";

    static JsonElement SavedPrefs(string dir) => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "playerprefs.json"))).RootElement;

    [Fact]
    public void BootShowsTheMainMenuWithItsButtonsLabelledInTheConfiguredKoreanAndNoCreditsOpen()
    {
        PlayerSession.NewSaveFolder();
        var shown = PlayerSession.Shows(PlayerSession.Run("frames 10", "show " + Menu)).Single();

        Assert.Contains("Start\n        Label  \"시작\"", shown);
        Assert.Contains("Options\n        Label  \"설정\"", shown);
        Assert.Contains("Credits\n        Label  \"제작진\"", shown);
        Assert.Contains("Exit\n        Label  \"종료\"", shown);
        Assert.DoesNotContain("  Credits\n    Title", shown);
    }

    [Fact]
    public void StartTakesTheMenuToTheHubWithItsStatuesAndGateAndSpawnsTheKnight()
    {
        PlayerSession.NewSaveFolder();
        var shows = PlayerSession.Shows(PlayerSession.Run("frames 10", "click " + Buttons + "/Start", "frames 60",
            "show Game/StartArea", "show Game/MainMenuRoot/MenuCanvas", "show Knight(Clone)"));

        var hub = shows[0].Split('\n').ToHashSet();
        Assert.Subset(hub, new HashSet<string> { "StartArea", "  HeroSpawn", "  StatueKnight", "  StatueSeal", "  TowerGate" });
        Assert.DoesNotContain("MainMenuScreen", shows[1]);
        Assert.StartsWith("Knight(Clone)\n", shows[2]);
        Assert.Contains("WeaponContainer", shows[2]);
    }

    [Fact]
    public void TurningDamageNumbersOffInTheGameplayTabIsSavedAndStillOffAfterARestart()
    {
        var dir = PlayerSession.NewSaveFolder();
        string[] openGameplayTab = { "frames 10", "click " + Buttons + "/Options", "frames 10", "click " + Settings + "/Tabs/Gameplay", "frames 5" };
        var first = PlayerSession.Shows(PlayerSession.Run(openGameplayTab.Concat(new[] {
            "show " + Settings + "/Gameplay/ShowDamageNumber", "click " + Settings + "/Gameplay/ShowDamageNumber/Toggle", "frames 5",
            "show " + Settings + "/Gameplay/ShowDamageNumber" }).ToArray()));
        Assert.Contains("On  \"켜기\"", first[0]);
        Assert.Contains("Off  \"끄기\"", first[1]);
        Assert.Equal(0, SavedPrefs(dir).GetProperty("ShowDamageNumber").GetInt32());

        CastingSystem.showDamageNumber = true;   // a new process starts with the declared default
        var restarted = PlayerSession.Shows(PlayerSession.Run(openGameplayTab.Append("show " + Settings + "/Gameplay/ShowDamageNumber").ToArray()));
        Assert.Contains("Off  \"끄기\"", restarted.Single());
        Assert.DoesNotContain("On  ", restarted.Single());
    }

    [Fact]
    public void LanguageLeftTwiceSkipsJapaneseWhichHasNoTermsAndSwitchesEveryLabelToEnglish()
    {
        var dir = PlayerSession.NewSaveFolder();
        var shows = PlayerSession.Shows(PlayerSession.Run("frames 10", "click " + Buttons + "/Options", "frames 10",
            "click " + Settings + "/General/Language/Left", "frames 5", "show " + Settings,
            "click " + Settings + "/General/Language/Left", "frames 5", "show " + Settings, "show " + Buttons + "/Start"));

        Assert.Contains("日本語", shows[0]);
        Assert.Contains("Title  \"설정\"", shows[0]);
        Assert.Contains(">English</font>", shows[1]);
        Assert.Contains("Title  \"Settings\"", shows[1]);
        Assert.Contains("Back\n    Label  \"Back\"", shows[1]);
        Assert.Contains("Label  \"Start\"", shows[2]);
        Assert.Equal("English", SavedPrefs(dir).GetProperty("Language").GetString());
    }

    [Fact]
    public void CreditsListTheManifestsSectionsInOrderAndBackFadesThemOut()
    {
        PlayerSession.NewSaveFolder();
        var shows = PlayerSession.Shows(PlayerSession.Run("frames 10", "click " + Buttons + "/Credits", "frames 10",
            "show " + Menu + "/Credits", "press Back", "frames 30", "show " + Menu));

        Assert.StartsWith("Credits\n  Title  \"제작진\"\n  Content\n", shows[0]);
        var lines = shows[0].Split('\n').Skip(3).Select(l => l.Trim()).ToArray();
        Assert.Equal(new[]
        {
            "CreditsTitle(Clone)  \"디렉터\"", "CreditsMember(Clone)  \"Director Name\"",
            "CreditsTitle(Clone)  \"게임 디자인\"", "CreditsMember(Clone)  \"Designer Name\"",
            "CreditsTitle(Clone)  \"프로그래밍\"", "CreditsMember(Clone)  \"Programmer One\"", "CreditsMember(Clone)  \"Programmer Two\"",
            "CreditsTitle(Clone)  \"번역\"", "CreditsMember(Clone)  \"Translator Name (Korean)\"",
        }, lines);
        Assert.DoesNotContain("Credits\n    Title", shows[1]);
        Assert.Contains("MainMenuScreen", shows[1]);
    }

    [Fact]
    public void TheMenuPlaysItsThemeAndEnteringTheHubFadesItOutForTheHubTheme()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Run("frames 10");
        var menuTheme = Resources.Load<AudioClip>("Audio/MainMenuTheme");
        var playing = EazySoundManager.ActiveAudio.Where(a => a.Type == Audio.AudioType.Music && a.IsPlaying && !a.Stopping).ToList();
        Assert.Same(menuTheme, playing.Single().Clip);

        PlayerSession.Run("frames 10", "click " + Buttons + "/Start", "frames 300");
        var hubTheme = Resources.Load<AudioClip>("Audio/StartAreaTheme");
        var music = EazySoundManager.ActiveAudio.Where(a => a.Type == Audio.AudioType.Music).ToList();
        Assert.Same(hubTheme, music.Single(a => a.IsPlaying).Clip);
        Assert.DoesNotContain(music, a => a.Clip == Resources.Load<AudioClip>("Audio/MainMenuTheme") && a.IsPlaying);
    }

    [Fact]
    public void OffASteamDeckPanelsKeepTheirScaleAndFontsAndTheConfigsDeckTestFlagAppliesTheHandheldSizes()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Run("frames 10");
        var panel = new GameObject("DeckPanel");
        panel.SetActive(false);
        panel.transform.SetParent(Host.FindByPath("Game/Canvas").transform);
        var text = new GameObject("Label").AddComponent<TextMeshProUGUI>();
        text.fontSize = 36;
        var support = panel.AddComponent<SteamSupport>();
        ShopScene.Set(support, "isScaleObject", true);
        ShopScene.Set(support, "scale", 0.8f);
        ShopScene.Set(support, "isUpdateSizeText", true);
        ShopScene.Set(support, "_steamSupportFontSizes", new List<SteamSupportFontSize> { new() { fontSize = 28, texts = new() { text } } });
        panel.AddComponent<RectTransform>();
        panel.SetActive(true);
        Host.Frame();
        Assert.Equal(Vector3.one, panel.transform.localScale);
        Assert.Equal(36f, text.fontSize);

        CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>().GameConfig.isTestSteamDeck = true;
        support.UpdateObject();
        Assert.Equal(new Vector3(0.8f, 0.8f, 0.8f), panel.transform.localScale);
        Assert.Equal(28f, text.fontSize);
    }
}
