using System;
using System.IO;
using Xunit;

// The armory exhibit editor as a user runs it: Player with `--scene EA` (Resources/Scenes/EA.json), a click on a shelf
// to frame it, a second click to mark a point on it, Escape to walk again.
public class ExhibitEditorJobTests
{
    static string RunEditor(params string[] commands)
    {
        UnityEngine.Host.Reset();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { Assert.Equal(0, Program.Run(new StringReader(string.Join("\n", commands)), true, "EA")); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void ClickingAShelfFramesItAloneAndMarksAPointOnItThenEscapeBringsBackTheRoomAndTheHero()
    {
        const string Shelf = "ExhibitArmory/Shelves/ShelfStand/Model";
        var shows = PlayerSession.Shows(RunEditor("frames 2", "show",
            "click " + Shelf, "show",
            "click " + Shelf, "show ExhibitArmory/CameraController",
            "key Escape", "show"));

        Assert.Contains("    WallShelf", shows[0]);
        Assert.Contains("HeroEditor(Clone)", shows[0]);
        Assert.Contains("    ShelfStand", shows[1]);
        Assert.DoesNotContain("WallShelf", shows[1]);
        Assert.DoesNotContain("HeroEditor", shows[1]);
        Assert.Contains("Sphere", shows[2]);
        Assert.Contains("    WallShelf", shows[3]);
        Assert.Contains("HeroEditor(Clone)", shows[3]);
        Assert.DoesNotContain("Sphere", shows[3]);
        Assert.Null(NORDEVEX.EA.EAManager.Instance.CurrentShelfArmory);
    }
}
