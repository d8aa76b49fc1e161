// Player: plays Unity's part for the game in a console. It loads the scene (the root prefabs that
// Resources/Scene.json lists), runs frames, feeds input and prints what is on screen. No game logic.
// Commands, one a line, from standard input or from the file given as the first argument:
//   frames N | press ACTION | key KEYCODE | click PATH | rclick PATH | show [PATH] | quit
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        string script = args.FirstOrDefault(a => !a.StartsWith("--"));
        TextReader input = script != null ? File.OpenText(script) : Console.In;
        return Run(input, script != null || Console.IsInputRedirected);
    }

    // Loads the scene and runs the commands of input; echo prints each command before its output.
    public static int Run(TextReader input, bool echo)
    {
        var roots = Host.LoadScene(SceneRoots());
        Console.WriteLine($"scene loaded: {roots.Length} root object(s)");

        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (echo) Console.WriteLine("> " + line);
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1].Trim() : null;
            try
            {
                switch (parts[0])
                {
                    case "frames":
                        Host.Frames(arg == null ? 1 : int.Parse(arg));
                        break;
                    case "press":
                        Host.PressAction(arg);
                        Host.Frame();
                        break;
                    case "key":
                        Host.PressKey(Enum.Parse<KeyCode>(arg, true));
                        Host.Frame();
                        break;
                    case "click":
                    case "rclick":
                        if (!Host.Click(arg, parts[0] == "click" ? 0 : 1)) Console.WriteLine($"nothing to click at {arg}");
                        Host.Frame();
                        break;
                    case "show":
                        Show(arg);
                        break;
                    case "quit":
                        return 0;
                    default:
                        Console.WriteLine($"unknown command: {parts[0]} (frames N, press ACTION, key KEYCODE, click PATH, rclick PATH, show [PATH], quit)");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                Console.WriteLine($"bad argument: {e.Message}");
            }
            if (Application.quitRequested) return 0;   // the game called Application.Quit
        }
        return 0;
    }

    // The scene: Resources/Scene.json, {"roots": ["path/of/prefab", ...]}; no file is an empty scene.
    static string[] SceneRoots()
    {
        string file = Path.Combine(Host.ResourcesRoot, "Scene.json");
        if (!File.Exists(file)) return Array.Empty<string>();
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        return doc.RootElement.GetProperty("roots").EnumerateArray().Select(e => e.GetString()).ToArray();
    }

    static void Show(string path)
    {
        if (path == null)
        {
            foreach (var root in Host.SceneRoots) Print(root, 0);
            return;
        }
        var go = Host.FindByPath(path);
        if (go == null) Console.WriteLine($"no object at {path}");
        else Print(go, 0);
    }

    static void Print(GameObject go, int depth)
    {
        if (!go.activeInHierarchy) return;
        var sb = new StringBuilder().Append(' ', depth * 2).Append(go.name);
        foreach (var text in go.GetComponents<Component>().OfType<IHostText>())
            if (!string.IsNullOrEmpty(text.HostText)) sb.Append("  \"").Append(text.HostText.Replace("\n", "\\n")).Append('"');
        Console.WriteLine(sb);
        foreach (Transform child in go.transform) Print(child.gameObject, depth + 1);
    }
}
