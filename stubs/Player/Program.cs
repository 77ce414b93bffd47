// Stand-in for the Unity player: fills the scene table, loads the first scene, runs frames and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    /// <summary>
    /// Every tick passes this fixed step of 1/30 s. The Unity player instead measures each frame's
    /// time from the real clock.
    /// </summary>
    const float Frame = 1 / 30f;
    static Type[] types;
    static readonly HashSet<string> missing = new HashSet<string>();

    static int Main(string[] args)
    {
        string script = null, data = Path.Combine(Path.GetTempPath(), "unity-player-data"), scene = "Splash";
        for (int i = 0; i < args.Length; i += 2)
        {
            var value = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] == "--script") script = value;
            else if (args[i] == "--data") data = value;
            else if (args[i] == "--scene") scene = value;
            else Console.WriteLine($"unknown option {args[i]}");
        }
        Engine.ResourcesPath = Path.Combine(Path.GetDirectoryName(Assembly.Load("Game").Location), "Resources");
        Engine.PersistentDataPath = data;
        FillScenes();

        SceneManager.LoadScene(scene);
        Engine.Tick(Frame);
        if (script != null)
        {
            foreach (var line in File.ReadAllLines(script))
                if (!Command(line, true) || Engine.QuitRequested) break;
            return 0;
        }
        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) lines.Add(l); lines.Add(null); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        double next = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now < next) { Thread.Sleep((int)((next - now) * 1000) + 1); continue; }
            next += Frame;
            Engine.Tick(Frame);
            while (now >= waitUntil && lines.TryTake(out var line))
            {
                if (line == null) return 0;
                if (line.Trim().StartsWith("wait ") && float.TryParse(line.Trim().Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) waitUntil = now + s;
                else if (!Command(line, false)) return 0;
            }
        }
        return 0;
    }

    /// <summary>The scene table: scene name -> the classes at its root, found by name in the Game assembly.</summary>
    public static void FillScenes()
    {
        var game = Assembly.Load("Game");
        try { types = game.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        Scene("Splash", "IntroLogos", "AndroidLocalNotificationManager");
        Scene("Login", "LoginController");
        Scene("MainMenu", "MainMenu", "FlashSaleUI");
        foreach (var name in new[] { "DeckManager", "CardCatalogView", "PlaybookManager" })
            Scene(name, "DeckManager");
        Scene("PackOpening", "PackOpening", "PackContentsAnimator", "PackOpeningTutorialReferences");
        Scene("Practice", "PracticeManager");
        Scene("Arena", "ArenaMainController");
        Scene("Game", "GameUI", "GameCameraRig", "FaceoffManager", "GameTutorialReferences");
        Scene("Restart", "RestartController");
        Scene("Loading", "LoadingSceneController");
        // Any other script starts as a scene of its own name (the developer scenes and tools).
        foreach (var t in types.Where(t => IsScript(t) && !Engine.Scenes.ContainsKey(t.Name)))
            Engine.Scenes[t.Name] = new[] { t };
    }

    static bool IsScript(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition;

    /// <summary>
    /// A scene here is only a list of script classes found by name, unlike a Unity scene, which is
    /// a saved asset with its objects and settings.
    /// </summary>
    static void Scene(string name, params string[] classes)
    {
        var list = new List<Type>();
        foreach (var c in classes)
        {
            var t = types.FirstOrDefault(x => x.Name == c && IsScript(x));
            if (t != null) list.Add(t);
            else if (missing.Add(c)) Console.WriteLine($"player: class {c} is not in the Game assembly; scenes skip it");
        }
        Engine.Scenes[name] = list.ToArray();
    }

    // Runs one command; false = quit. In a script, input commands are followed by one frame and waits run frames at once
    // (a millisecond of real time each, for network replies).
    static bool Command(string line, bool fast)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        string cmd = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
        // A name with spaces is written in double quotes.
        var m = System.Text.RegularExpressions.Regex.Match(rest, "^(?:\"([^\"]*)\"|(\\S+))\\s*(.*)$");
        var two = m.Success && m.Groups[3].Value != "" ? new[] { m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, m.Groups[3].Value.Trim('"') } : new[] { rest.Trim('"') };
        rest = rest.Trim('"');
        switch (cmd)
        {
            case "quit": return false;
            case "screen":
                Engine.Out.Write($"--- screen: {SceneManager.GetActiveScene().name} at {Time.time:F1} s ---\n{Engine.Screen()}");
                return true;
            case "wait":
                if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var s))
                    for (float t = 0; t < s - 1e-4f; t += Frame) { Engine.Tick(Frame); Thread.Sleep(1); }
                else Engine.Out.WriteLine($"wait: not a number of seconds: '{rest}'");
                return true;
            case "click": Engine.Click(rest); break;
            case "key": Engine.Key(rest); break;
            case "type" when two.Length == 2: Engine.Type(two[0], two[1]); break;
            case "drag" when two.Length == 2: Engine.Drag(two[0], two[1]); break;
            default:
                Engine.Out.WriteLine($"unknown command: '{line.Trim()}' (commands: screen, click NAME, type NAME TEXT, drag FROM TO, key NAME, wait SECONDS, quit)");
                return true;
        }
        if (fast) Engine.Tick(Frame);
        return true;
    }
}
