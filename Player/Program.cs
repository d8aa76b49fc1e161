// Player: plays Unity's part for the game in a console. It loads the scene (the root prefabs that
// Resources/Scene.json lists; with `--scene NAME`, those of Resources/Scenes/NAME.json, e.g. EA, the armory
// exhibit editor), runs frames, feeds input and prints what is on screen. No game logic.
// Commands, one a line, from standard input or from the file given as the first other argument:
//   frames N | press ACTION | key KEYCODE | click PATH | rclick PATH | show [PATH] | quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--scene");
        string scene = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        string script = args.Where((a, i) => !a.StartsWith("--") && (at < 0 || i != at + 1)).FirstOrDefault();
        TextReader input = script != null ? File.OpenText(script) : Console.In;
        return Run(input, script != null || Console.IsInputRedirected, scene);
    }

    // Loads the scene (the game's, or the named one) and runs the commands of input; echo prints each command
    // before its output.
    public static int Run(TextReader input, bool echo, string scene = null)
    {
        var paths = SceneRoots(scene);
        if (paths == null)
        {
            Console.WriteLine($"no scene {scene}: Resources/Scenes/{scene}.json is missing");
            return 1;
        }
        var roots = Host.LoadScene(paths);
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

    // The scene: Resources/Scene.json, or Resources/Scenes/NAME.json for a named one, {"roots": ["path/of/prefab", ...]};
    // no Scene.json is an empty scene, no file for a named scene is null.
    static string[] SceneRoots(string scene)
    {
        string file = Path.Combine(Host.ResourcesRoot, scene == null ? "Scene.json" : Path.Combine("Scenes", scene + ".json"));
        if (!File.Exists(file)) return scene == null ? Array.Empty<string>() : null;
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        return doc.RootElement.GetProperty("roots").EnumerateArray().Select(e => e.GetString()).ToArray();
    }

    const float DefaultFontSize = 36f;
    static string Num(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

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

    // An object's line: its name, a UI object's scale when not 1, `alpha 0` when a CanvasGroup hides it (its own, or for the
    // first object shown a parent's too), a 3D object's world position when it has a collider, its texts, and a text's font
    // size when not TextMeshPro's default.
    static void Print(GameObject go, int depth)
    {
        if (!go.activeInHierarchy) return;
        var sb = new StringBuilder().Append(' ', depth * 2).Append(go.name);
        var s = go.transform.localScale;
        if (go.transform is RectTransform && s != Vector3.one) sb.Append("  scale ").Append(s.x == s.y && s.y == s.z ? Num(s.x) : $"({Num(s.x)}, {Num(s.y)}, {Num(s.z)})");
        for (var t = go.transform; t != null && (t == go.transform || depth == 0); t = t.parent)
            if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha == 0)) { sb.Append("  alpha 0"); break; }
        var p = go.transform.position;
        if (!(go.transform is RectTransform) && go.GetComponent<Collider>() != null) sb.Append($"  at ({Num(p.x)}, {Num(p.y)}, {Num(p.z)})");
        foreach (var text in go.GetComponents<Component>().OfType<IHostText>())
        {
            if (!string.IsNullOrEmpty(text.HostText)) sb.Append("  \"").Append(text.HostText.Replace("\n", "\\n")).Append('"');
            if (text is TMPro.TMP_Text t && t.fontSize != DefaultFontSize) sb.Append("  size ").Append(Num(t.fontSize));
        }
        Console.WriteLine(sb);
        foreach (Transform child in go.transform) Print(child.gameObject, depth + 1);
    }
}
