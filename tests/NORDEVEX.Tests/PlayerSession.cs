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
        var dir = Path.Combine(Path.GetTempPath(), "nordevex-player-save-" + Guid.NewGuid().ToString("N"));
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

    // Like Run, but a command is taken only once the last one has run (Program.Run reads them lazily), so a script
    // can decide its next step from the state the last one left.
    public static string Play(IEnumerable<string> commands)
    {
        Host.Reset();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        using var e = commands.GetEnumerator();
        try { Program.Run(new Prompt(e), true); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    sealed class Prompt : TextReader
    {
        readonly IEnumerator<string> commands;
        public Prompt(IEnumerator<string> commands) => this.commands = commands;
        public override string ReadLine() => commands.MoveNext() ? commands.Current : null;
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
