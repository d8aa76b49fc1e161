/*
 * Tests the main menu side of the game as a player session drives it: boot, Start into the hub,
 * the credits, the settings screen, the language switch, the music and the Steam Deck tooltip
 * scaling. Each test starts a save folder and reads the text printed by "show" commands. Tests
 * that check persistence run a second session in the same folder, and the settings file it reads
 * back is playerprefs.json. Static state that outlives a session is reset by hand before a
 * restart. The deck test works on a temporary copy of the resources tree so the shipped files are
 * never rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Cinemachine;
using Hellmade.Sound;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using Xunit;

// The menu-side jobs as a user plays them: the scene as Player/ loads it, driven with the commands typed into Player.
public class PlayerJobTests
{
    const string Menu = "Game/MainMenuRoot/MenuCanvas";
    const string Buttons = Menu + "/MainMenuScreen/Buttons";
    const string Settings = "Game/Canvas/Settings";

    /// <summary>
    /// Reads the saved preferences file from the save folder that a test created.
    /// </summary>
    static JsonElement SavedPrefs(string dir) => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "playerprefs.json"))).RootElement;

    [Fact]
    public void BootShowsTheMainMenuWithItsButtonsLabelledInTheConfiguredKoreanAndNoCreditsOpen()
    {
        PlayerSession.NewSaveFolder();
        var shown = PlayerSession.Shows(PlayerSession.Run("frames 10", "show " + Menu)).Single();

        // Indentation separates the menu buttons, nested deeper, from the Credits panel. The panel
        // would show as Credits with a Title child two spaces in, and its absence means the panel
        // is closed.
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

        // Each line's position suffix after "  at " is dropped but its indentation kept. Subset
        // then checks for the hub's parts regardless of their order or of other children.
        var hub = shows[0].Split('\n').Select(l => l.Split("  at ")[0]).ToHashSet();
        Assert.Subset(hub, new HashSet<string> { "StartArea", "  HeroSpawn", "  StatueKnight", "  StatueSeal", "  TowerGate" });
        Assert.DoesNotContain("MainMenuScreen", shows[1]);
        Assert.StartsWith("Knight(Clone)  at (0, 0, 0)\n", shows[2]);   // at the hub's HeroSpawn
        Assert.Contains("WeaponContainer", shows[2]);
    }

    // Gameplay: damage numbers off, Show DPS on; Graphics: the next resolution, windowed, the frame-rate cap on, the
    // top-down camera. A restart shows them so and has them in force: the screen, the frame rate, the camera, the HUD's DPS.
    [Fact]
    public void SettingsChangedByClicksAreSavedAndInForceAfterARestart()
    {
        PlayerSession.NewSaveFolder();
        const string G = Settings + "/Graphics", P = Settings + "/Gameplay";
        string[] open = { "frames 10", "click " + Buttons + "/Options", "frames 10" };
        // showTabs shows both tabs before anything is clicked. The first run's asserts therefore
        // read the defaults: DPS off, quality Low, 1920 x 1080.
        string[] showTabs = { "click " + Settings + "/Tabs/Gameplay", "frames 5", "show " + P, "click " + Settings + "/Tabs/Graphics", "frames 5", "show " + G };
        var first = PlayerSession.Shows(PlayerSession.Run(open.Concat(showTabs).Concat(new[] {
            "click " + Settings + "/Tabs/Gameplay", "frames 5", "click " + P + "/ShowDamageNumber/Toggle", "click " + P + "/ShowDPS/Toggle",
            "click " + Settings + "/Tabs/Graphics", "frames 5", "click " + G + "/Resolution/Right", "click " + G + "/ScreenMode/Right",
            "click " + G + "/FrameRateCap/Toggle", "click " + G + "/CameraAngle/Right", "frames 5" }).ToArray()));
        Assert.Contains("ShowDPS\n    Label  \"DPS 표시\"\n    Toggle\n      Off", first[0]);
        Assert.Contains("Quality\n    Label  \"품질\"\n    Dropdown\n      Caption  \"낮음\"", first[1]);
        Assert.Contains("Caption  \"1920 x 1080\"", first[1]);

        // A new process starts with the declared defaults, and without the screen-mode row's static language handler
        // (subscribed once, never dropped) of the last one.
        CastingSystem.showDamageNumber = true;
        UISettingsScreenMode.OnChangeLanguage = null;
        List<string> restarted;
        try { restarted = PlayerSession.Shows(PlayerSession.Run(open.Concat(showTabs).Append("show Game/Canvas/HUD/Stats").ToArray())); }
        finally { UISettingsScreenMode.OnChangeLanguage = null; }
        Assert.Contains("ShowDPS\n    Label  \"DPS 표시\"\n    Toggle\n      On", restarted[0]);
        Assert.Contains("ShowDamageNumber\n    Label  \"피해량 표시\"\n    Toggle\n      Off", restarted[0]);
        // One Right on Resolution moves from 1920 x 1080 to 1600 x 900. Screen mode becomes
        // windowed and the camera angle becomes top-down.
        foreach (var caption in new[] { "\"1600 x 900\"", "\"창 모드\"", "\"탑다운\"" }) Assert.Contains("Caption  " + caption, restarted[1]);
        Assert.Contains("FrameRateCap\n    Label  \"프레임 제한\"\n    Toggle\n      On", restarted[1]);
        Assert.Contains("Value  \"60 FPS\"", restarted[1]);
        Assert.DoesNotContain("VSync", restarted[1]);
        // The restart applies the saved values to the engine as well: the screen size and mode, a
        // 60 frame cap and the top-down follow offset of (0, 16, -7.5).
        Assert.Equal((1600, 900, FullScreenMode.Windowed, 60), (Screen.width, Screen.height, Screen.fullScreenMode, Application.targetFrameRate));
        var camera = Host.FindByPath("Game/TrackingCamera").GetComponent<CinemachineVirtualCamera>();
        Assert.Equal(new Vector3(0, 16, -7.5f), camera.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset);
        Assert.Contains("\n  Dps", restarted[2]);
    }

    // The credits, first shown in Korean, are shown again after the switch.
    [Fact]
    public void LanguageLeftTwiceSkipsJapaneseWhichHasNoTermsAndSwitchesEveryLabelToEnglish()
    {
        var dir = PlayerSession.NewSaveFolder();
        // The credits are opened and closed while the language is still Korean, so their content
        // already exists before the switch.
        var output = PlayerSession.Run("frames 10", "click " + Buttons + "/Credits", "frames 10", "press Back", "frames 30",
            "click " + Buttons + "/Options", "frames 10", "click " + Settings + "/Tabs/Graphics", "frames 5", "click " + Settings + "/Tabs/General", "frames 5",
            "click " + Settings + "/General/Language/Left", "frames 5", "show " + Settings,
            "click " + Settings + "/General/Language/Left", "frames 5", "show " + Settings, "show " + Buttons + "/Start",
            "click " + Settings + "/Tabs/Graphics", "frames 5", "show " + Settings + "/Graphics",
            "click " + Settings + "/Back", "frames 30", "click " + Buttons + "/Credits", "frames 10", "show " + Menu + "/Credits", "show " + Buttons);
        var shows = PlayerSession.Shows(output);

        // The first Left selects Japanese, but the title stays Korean because Japanese has no
        // terms. The second Left reaches English.
        Assert.Contains("日本語", shows[0]);
        Assert.Contains("Title  \"설정\"", shows[0]);
        Assert.Contains(">English</font>", shows[1]);
        Assert.Contains("Title  \"Settings\"", shows[1]);
        Assert.Contains("Back\n    Label  \"Back\"", shows[1]);
        Assert.Contains("Label  \"Start\"", shows[2]);
        // The Graphics tab, built in Korean, redraws its captions in English.
        Assert.Contains("Quality\n    Label  \"Quality\"\n    Dropdown\n      Caption  \"Low\"", shows[3]);
        Assert.Contains("Caption  \"Default\"", shows[3]);
        // The chosen language is written to playerprefs.json as "English".
        Assert.Equal("English", SavedPrefs(dir).GetProperty("Language").GetString());
        Assert.Contains("CreditsTitle(Clone)  \"Director\"", shows[4]);
        Assert.DoesNotContain("디렉터", shows[4]);
        // Options and Back stop and start every button's arrow, and the selected one shows it.
        Assert.DoesNotContain("NullReferenceException", output);
        Assert.Contains("Credits\n    Label  \"Credits\"\n    Hover\n    Arrow\n  Exit", shows[5]);

        // The next starts are in English: the shop, a developer build's armory and the game-over screen (the developer key
        // Minus hurts the hero to death on floor two) show words, no bracketed term keys.
        IEnumerable<string> ShopToGameOver()
        {
            // No new save folder is made, so these sessions read the English setting saved above.
            foreach (var c in ShopJobTests.ToTheDevShop()) yield return c;
            yield return "show Game/Canvas/InventoryManagementScreen";
            yield return "click Game/Canvas/InventoryManagementScreen/BtnNextLevel";
            yield return "frames 200";
            // Minus is pressed at most 60 times, with the state re-read before each press, so the
            // script ends even if game over never comes.
            for (int i = 0; i < 60 && !GameStateMachine.Instance.IsState(StateID.GameOver); i++) { yield return "key Minus"; yield return "frames 10"; }
            yield return "frames 30";
            yield return "show Game/Canvas/GameOver/Root";
        }
        var screens = PlayerSession.Shows(PlayerSession.Play(ShopToGameOver()));
        // The resulting screens are: [0] shop, [1] game over, [2] armory table, [3] the ring's
        // tooltip. None may contain a bracket.
        screens.AddRange(PlayerSession.Shows(MetaJobTests.RunBuild(false, MetaJobTests.ToArmoryGate.Append("key Period").Append("press EnterGate").Append("frames 30")
            .Concat(Enumerable.Repeat("press Left Vertical-", 24)).Concat(new[] { "frames 20", "show Game/Canvas/EntranceArmoryTable", "press EnterGate",
            "frames 30", "click Game/Canvas/ArmoryRoom/Root/ShopGrid/Items/Item_Ring_1_0_0/Ring_1(Clone)", "frames 30", "show Game/Canvas/ItemInfo/Content" }).ToArray())));

        Assert.Contains("Reroll -", screens[0]);
        Assert.Contains("Difficulty: ", screens[0]);
        Assert.Contains("Title  \"Game Over\"", screens[1]);
        Assert.Contains("Material 1", screens[3]);
        Assert.All(screens, s => Assert.DoesNotContain("[", s));
    }

    [Fact]
    public void CreditsListTheManifestsSectionsInOrderAndBackFadesThemOut()
    {
        PlayerSession.NewSaveFolder();
        var shows = PlayerSession.Shows(PlayerSession.Run("frames 10", "click " + Buttons + "/Credits", "frames 10",
            "show " + Menu + "/Credits", "press Back", "frames 30", "show " + Menu));

        Assert.StartsWith("Credits\n  Title  \"제작진\"\n  Content\n", shows[0]);
        // The first three lines are the panel, its title and Content. The rest must list each
        // section title followed by its members, in manifest order.
        var lines = shows[0].Split('\n').Skip(3).Select(l => l.Trim()).ToArray();
        Assert.Equal(new[]
        {
            "CreditsTitle(Clone)  \"디렉터\"", "CreditsMember(Clone)  \"Director Name\"",
            "CreditsTitle(Clone)  \"게임 디자인\"", "CreditsMember(Clone)  \"Designer Name\"",
            "CreditsTitle(Clone)  \"프로그래밍\"", "CreditsMember(Clone)  \"Programmer One\"", "CreditsMember(Clone)  \"Programmer Two\"",
            "CreditsTitle(Clone)  \"번역\"", "CreditsMember(Clone)  \"Translator Name (Korean)\"",
        }, lines);
        // After Back and 30 frames the Credits panel no longer shows its title.
        Assert.DoesNotContain("Credits\n    Title", shows[1]);
        Assert.Contains("MainMenuScreen", shows[1]);
    }

    [Fact]
    public void TheMenuPlaysItsThemeAndEnteringTheHubFadesItOutForTheHubTheme()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Run("frames 10");
        var menuTheme = Resources.Load<AudioClip>("Audio/MainMenuTheme");
        // Only one music clip may be playing and not stopping on the menu, and it must be the menu
        // theme.
        var playing = EazySoundManager.ActiveAudio.Where(a => a.Type == Audio.AudioType.Music && a.IsPlaying && !a.Stopping).ToList();
        Assert.Same(menuTheme, playing.Single().Clip);

        // After Start and 300 frames the hub theme is the music clip playing, and the menu theme
        // is not playing.
        PlayerSession.Run("frames 10", "click " + Buttons + "/Start", "frames 300");
        var hubTheme = Resources.Load<AudioClip>("Audio/StartAreaTheme");
        var music = EazySoundManager.ActiveAudio.Where(a => a.Type == Audio.AudioType.Music).ToList();
        Assert.Same(hubTheme, music.Single(a => a.IsPlaying).Clip);
        Assert.DoesNotContain(music, a => a.Clip == Resources.Load<AudioClip>("Audio/MainMenuTheme") && a.IsPlaying);
    }

    // The scene's SteamSupport (the item tooltip) as Player loads it: the shipped config keeps the tooltip's scale and
    // fonts; the config's deck test switch on applies the handheld scale and font sizes.
    [Fact]
    public void TheConfigsSteamDeckSwitchScalesTheItemTooltipAndSetsItsFontSizes()
    {
        PlayerSession.NewSaveFolder();
        var tooltip = PlayerSession.Shows(PlayerSession.Run("frames 10", "show Game/Canvas/ItemInfo")).Single();
        // With the shipped config the tooltip shows no scale and no font sizes.
        Assert.StartsWith("ItemInfo\n  Content\n    Tier\n    Description\n", tooltip);

        var shipped = Host.ResourcesRoot;
        // A unique folder under the temp path receives a full copy of the resources, so the
        // shipped config is never edited.
        var deck = Path.Combine(Path.GetTempPath(), "nordevex-deck-resources-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(deck, Path.GetRelativePath(shipped, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        var config = Path.Combine(deck, "GameConfig.json");
        // The flag is switched by plain text replacement, so the match depends on the file's exact
        // spacing around the colon.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"isTestSteamDeck\": false", "\"isTestSteamDeck\": true"));
        try
        {
            Host.ResourcesRoot = deck;
            tooltip = PlayerSession.Shows(PlayerSession.Run("frames 10", "show Game/Canvas/ItemInfo")).Single();
        }
        finally { Host.ResourcesRoot = shipped; Directory.Delete(deck, true); }
        // With the switch on, the tooltip is scaled to 0.8 and its Tier and Description text are
        // set to size 30.
        Assert.StartsWith("ItemInfo  scale 0.8\n  Content\n    Tier  size 30\n    Description  size 30\n", tooltip);
    }
}
