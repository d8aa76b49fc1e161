using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Player as a user runs it: the scene loaded afresh, the commands typed, and what it printed. Sessions share a save
// folder (PlayerPrefs, ES3) until NewSaveFolder gives them a fresh one.
public static class PlayerSession
{
    public static string NewSaveFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "t10-player-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Host.PersistentDataPath = dir;
        return dir;
    }

    public static string Run(params string[] commands)
    {
        Host.Reset();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { Program.Run(new StringReader(string.Join("\n", commands)), true); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // What each `show` printed, in order: the lines after its echo up to the next command.
    public static List<string> Shows(string output)
    {
        var shows = new List<string>();
        List<string> current = null;
        foreach (var line in output.Split('\n').Select(l => l.TrimEnd('\r')))
        {
            if (line.StartsWith("> "))
            {
                if (current != null) shows.Add(string.Join("\n", current));
                current = line.StartsWith("> show") ? new List<string>() : null;
            }
            else current?.Add(line);
        }
        if (current != null) shows.Add(string.Join("\n", current));
        return shows;
    }
}
