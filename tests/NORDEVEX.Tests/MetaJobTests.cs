/*
 * Tests the progression between runs, mostly by playing command scripts through Program.Run, the
 * same entry point a player session uses. RunBuild sets the shipped GameConfig's isReleaseBuild
 * flag, so a script can show the effect of the developer keys. The test reads the text printed by
 * the script's "show" commands back through PlayerSession.Shows. A later PlayerSession.Run in the
 * same save folder, or a Host.Reset followed by FlowScope.BootDataManager, checks what was saved.
 * ToArmoryGate is also reused by PlayerJobTests to walk from the menu to the armory gate.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using NORDEVEX.Collector;
using Steamworks;
using UnityEngine;
using Xunit;

// The jobs between runs: passive upgrades, the armory, achievements and the developer keys of a non-release build.
public class MetaJobTests
{
    const string Start = "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
    const string Prompt = "Game/Canvas/EntranceArmory";
    /// <summary>
    /// Ten frames for the menu, Start, sixty frames for the hub, then sixteen steps on Vertical- to
    /// stand at the armory gate.
    /// </summary>
    internal static readonly string[] ToArmoryGate = new[] { "frames 10", Start, "frames 60" }.Concat(Enumerable.Repeat("press Left Vertical-", 16)).Append("frames 20").ToArray();

    static GlobalGameData Materials => DataManager.Instance.GlobalGameData;

    // Player's session with the shipped GameConfig set to a release or a non-release build, as a build of either kind ships it.
    internal static string RunBuild(bool release, params string[] commands)
    {
        // The flag is set after Host.Reset and before Program.Run, on the GameConfig resource
        // loaded here.
        Host.Reset();
        Resources.Load<GameConfig>("GameConfig").isReleaseBuild = release;
        // Console output is swapped for a StringWriter so the "show" text can be returned. The
        // finally block restores it even when Program.Run throws.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { Program.Run(new StringReader(string.Join("\n", commands)), true); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // The monolith west of the spawn opens the passive upgrades; down picks the first card (Max Health: 10, 20, 40 for +2, +2, +4
    // Vitality), Select buys its next level. Period gives 100 of each material.
    [Fact]
    public void TheMonolithsUpgradeScreenBuysMaxHealthUpToItsMaxLevelWithMaterial1AndTheNextRunsHeroHasIt()
    {
        const string Upgrades = "Game/Canvas/UpgradeCharacter";
        PlayerSession.NewSaveFolder();
        // Thirty-seven steps west reach the monolith and Vertical- selects the first card. Of the
        // four Selects, three buy the levels costing 10, 20 and 40, so 100 - 70 = 30 Material1 is
        // left. The fourth finds the card at its max level, and no UpgradeButton remains.
        var shows = PlayerSession.Shows(RunBuild(false, new[] { "frames 10", Start, "frames 60", "key Period" }
            .Concat(Enumerable.Repeat("press Left Horizontal-", 37)).Concat(new[] { "frames 2", "press Left Vertical-" })
            .Concat(Enumerable.Repeat("press Select", 4)).Concat(new[] { "frames 2", "show " + Upgrades + "/Items/PassiveItem(Clone)",
            "show Game/Canvas/HUD/MetaCurrency", "click " + Upgrades + "/Back", "frames 2", "show " + Upgrades }).ToArray()));

        Assert.StartsWith("PassiveItem(Clone)\n  Name  \"최대 체력\"\n  Description  \"최대 체력 <color=#66FF66>+4HP</color>\"", shows[0]);
        Assert.DoesNotContain("UpgradeButton", shows[0]);
        Assert.Contains("Material1  \"30\"", shows[1]);
        // After Back the upgrade screen shows nothing.
        Assert.Equal("", shows[2]);

        // The next session's hub shows the saved materials, its run does not. Paused before the floor's first creep comes: each
        // level reached adds one to the Vitality line.
        var run = PlayerSession.Shows(PlayerSession.Run(new[] { "frames 10", Start, "frames 60", "show Game/Canvas/HUD/MetaCurrency" }
            .Concat(Enumerable.Repeat("press Left Vertical+", 16)).Concat(new[] { "frames 2", "press EnterGate", "frames 60",
            "show Game/Canvas/HUD/MetaCurrency", "press Pause Game", "frames 2", "show Game/Canvas/Pause/Root/StatPanel/Content" }).ToArray()));
        Assert.StartsWith("MetaCurrency\n  Material1  \"30\"", run[0]);
        // In the run the currency HUD is present but at alpha 0.
        Assert.StartsWith("MetaCurrency  alpha 0\n", run[1]);
        Assert.StartsWith("Content\n  StatValue(Clone)\n    Name  \"활력\"\n    Value  \"124\"", run[2]);
    }

    [Fact]
    public void TheHubsArmoryGateStaysShutWithoutMaterial2ThenOpensForOneAndStaysOpenAfterARestart()
    {
        PlayerSession.NewSaveFolder();
        // The first EnterGate, with no Material2, leaves the prompt up. Period grants the
        // materials, and the second EnterGate opens the gate for one Material2 (100 to 99) and
        // clears the prompt.
        var shows = PlayerSession.Shows(RunBuild(false, ToArmoryGate.Concat(new[] {
            "show " + Prompt, "press EnterGate", "frames 20", "show " + Prompt,
            "key Period", "press EnterGate", "frames 30", "show " + Prompt, "show Game/Canvas/HUD/MetaCurrency" }).ToArray()));

        Assert.StartsWith("EntranceArmory", shows[0]);
        Assert.StartsWith("EntranceArmory", shows[1]);
        Assert.Equal("", shows[2]);
        Assert.Contains("Material1  \"100\"\n  Material2  \"99\"", shows[3]);
        Assert.True(UnityEngine.Object.FindObjectOfType<StartAreaManager>().EnteredArmory);

        var hub = PlayerSession.Shows(PlayerSession.Run("frames 10", Start, "frames 60", "show Game/Canvas/HUD/MetaCurrency")).Single();
        Assert.Contains("Material1  \"100\"\n  Material2  \"99\"", hub);
        // The unlock was saved, so after the restart the gate is open. TryUnlockArmory returns
        // true and still leaves 99, taking no second payment.
        Assert.True(DataManager.Instance.IsArmoryUnlocked);
        Assert.True(DataManager.Instance.TryUnlockArmory());
        Assert.Equal(99, Materials.material2);
    }

    [Fact]
    public void AnArmoryLockedItemStaysOutOfTheUnlockedListUntilUnlockedAndTheUnlockIsSaved()
    {
        Host.Reset();
        FlowScope.NewSaveFolder();
        var data = FlowScope.BootDataManager();
        Assert.False(data.IsItemUnlocked(ItemID.Ring_1));
        Assert.True(data.IsItemUnlocked(ItemID.Sword1));
        Assert.DoesNotContain(ItemID.Ring_1, data.GetAllItemUnlock());

        // Unlocking twice stores the ring once: after the reboot the unlocked list holds a single
        // Ring_1.
        data.UnlockItem(ItemID.Ring_1);
        data.UnlockItem(ItemID.Ring_1);
        // Host.Reset and a fresh BootDataManager make the data come back from the save folder, not
        // from the old instance.
        Host.Reset();
        data = FlowScope.BootDataManager();
        Assert.True(data.IsItemUnlocked(ItemID.Ring_1));
        Assert.Single(data.GetAllItemUnlock(), ItemID.Ring_1);
    }

    // Steam's client is not there in the stand-in, so the test marks the game's SteamManager initialised, as a running client would.
    [Fact]
    public void CompletedConditionsShowTheirToastsOneAfterAnotherAndCompleteTheirSteamAchievements()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Run("frames 10");
        var steam = UnityEngine.Object.FindObjectOfType<SteamManager>();
        // m_bInitialized is private, so it is set through reflection on the scene's SteamManager
        // instance.
        typeof(SteamManager).GetField("m_bInitialized", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(steam, true);

        // One KillEnemy event with value 20 completes two conditions, and their toasts play in
        // sequence. At 30 frames the first shows. By 250 frames the name has changed to the
        // second. By 470 frames the toast is hidden.
        CollectorManager.Instance.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.KillEnemy, value = 20 });
        var toast = Host.FindByPath("Game/Canvas/CompletedAchievement(Clone)").GetComponent<NORDEVEX.UI.UICompletedAchievement>();
        var name = toast.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>();
        Host.Frames(30);
        Assert.True(toast.IsShowing);
        var first = name.text;
        Host.Frames(220);
        Assert.True(toast.IsShowing);
        Assert.NotEqual(first, name.text);
        Host.Frames(220);
        Assert.False(toast.IsShowing);

        Assert.True(SteamUserStats.GetAchievement("ACH_KILL_20", out var killed20) && killed20);
        Assert.True(SteamUserStats.GetAchievement("ACH_KILL_10_FLOOR", out var killed10) && killed10);
    }

    [Fact]
    public void DeveloperKeysChangeMaterialsOnlyInANonReleaseBuild()
    {
        PlayerSession.NewSaveFolder();
        // With isReleaseBuild true, Period is ignored and Material1 stays 0.
        RunBuild(true, "frames 10", "key Period", "frames 2");
        Assert.Equal(0, Materials.material1);

        // In the non-release build, after two Periods and a Comma, both materials read 100 on the
        // hub HUD and in GlobalGameData.
        var shown = PlayerSession.Shows(RunBuild(false, "frames 10", Start, "frames 60", "key Period", "key Period", "key Comma", "frames 2",
            "show Game/Canvas/HUD/MetaCurrency")).Single();
        Assert.Contains("Material1  \"100\"\n  Material2  \"100\"", shown);
        Assert.Equal(100, Materials.material2);
    }

    // The developer key J stands in for the quest that rewards the ring (its unlock condition); Period gives the materials.
    [Fact]
    public void TheArmoryTableShowsTheLockedRingAndItsRoundButtonPaysTheMaterialsAndSavesTheUnlock()
    {
        const string Room = "Game/Canvas/ArmoryRoom", Ring = Room + "/Root/ShopGrid/Items/Item_Ring_1_0_0";
        PlayerSession.NewSaveFolder();
        // Period and J come before the gate, so the ring's unlock condition is met and the gate is
        // paid for. Twenty-four Vertical- steps then walk to the armory table.
        var shows = PlayerSession.Shows(RunBuild(false, ToArmoryGate.Concat(new[] { "key Period", "key J", "press EnterGate", "frames 30" })
            .Concat(Enumerable.Repeat("press Left Vertical-", 24)).Concat(new[] {
            "frames 20", "show Game/Canvas/EntranceArmoryTable", "press EnterGate", "frames 30", "show " + Ring,
            "click " + Ring + "/Ring_1(Clone)", "frames 30", "show Game/Canvas/ItemInfo", "show " + Room + "/RoundButton",
            "click " + Room + "/RoundButton", "frames 10", "show " + Ring, "show " + Room + "/RoundButton", "show Game/Canvas/HUD/MetaCurrency",
            "click " + Room + "/Root/Back", "frames 30", "show " + Room }).ToArray()));

        Assert.StartsWith("EntranceArmoryTable", shows[0]);
        Assert.StartsWith("Item_Ring_1_0_0\n  Lock", shows[1]);
        // The ring's tooltip shows its cost of 10.
        Assert.Contains("10</color>", shows[2]);
        Assert.DoesNotContain("Root", shows[2]);   // an exhibit is neither sold nor combined: its tooltip has no menu
        // The round button is shown with no children listed before the purchase.
        Assert.Equal("RoundButton", shows[3]);
        Assert.DoesNotContain("Lock", shows[4]);
        // Paying takes 10 Material1 (100 to 90), removes the slot's Lock and leaves the round
        // button showing nothing.
        Assert.Equal("", shows[5]);
        Assert.Contains("Material1  \"90\"", shows[6]);
        // After Back the room lists no children, so its Root is no longer shown.
        Assert.Equal("ArmoryRoom", shows[7].Trim());

        // A fresh session in the same save folder proves that the unlock and the table's
        // activation were saved.
        PlayerSession.Run("frames 10");
        Assert.True(DataManager.Instance.IsItemUnlocked(ItemID.Ring_1));
        Assert.True(DataManager.Instance.HadActivateArmoryTable());
    }
}
