using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It creates what the first scene would hold, runs the frame loop,
/// and reads typed commands from standard input, one a line (see README.md).
/// </summary>
static class Program
{
    static void Main()
    {
        Console.WriteLine("Save folder: " + Application.persistentDataPath);
        // What the first scene holds: the game's hub and the App; they build the rest themselves.
        Singleton.MakeSureItExists();
        App.Instance.Create();
        Engine.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            string arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "frames": Engine.Frames(int.TryParse(arg, out int n) ? n : 1); break;
                case "click": Click(arg); break;
                case "back": Input.Tap(KeyCode.Escape); Engine.Frame(); break;
                case "pause": Engine.SendToAll("OnApplicationPause", true); Engine.Frame(); break;
                case "resume": Engine.SendToAll("OnApplicationPause", false); Engine.Frame(); break;
                case "show": Show(); break;
                case "quit": Quit(); return;
                default: Console.WriteLine("commands: frames N, click PATH, back, pause, resume, show, quit"); break;
            }
        }
        Quit();
    }

    static void Click(string path)
    {
        var target = Find(path);
        if (target == null) { Console.WriteLine("no active object at " + path); return; }
        target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        Engine.Frame();
    }

    // The open windows, oldest first, with the text of their active labels and the paths of their buttons.
    static void Show()
    {
        Console.WriteLine("level: " + Application.loadedLevelName);
        foreach (var window in Singleton.nui.windowManager.activeWindows)
        {
            Console.WriteLine("window " + window.GetType().Name + " (" + PathOf(window.transform) + ")");
            foreach (var label in window.GetComponentsInChildren<UILabel>().Where(l => l.enabled && !string.IsNullOrEmpty(l.text)))
                Console.WriteLine("  label: " + label.text.Replace("\n", " "));
            foreach (var button in window.GetComponentsInChildren<MonoBehaviour>().Where(IsButton).Select(b => b.transform).Distinct())
                Console.WriteLine("  button: " + PathOf(button));
        }
    }

    // As the engine finds a message, in the script's class or the classes it derives from.
    static bool IsButton(MonoBehaviour b)
    {
        for (var t = b.GetType(); b.enabled && t != typeof(MonoBehaviour); t = t.BaseType)
            if (t.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null) return true;
        return false;
    }

    // A name that several active siblings share takes its place among them: "Buttons/MainButton(Clone)[2]".
    static string PathOf(Transform t)
    {
        var siblings = (t.parent == null ? Engine.Roots.Select(g => g.transform) : t.parent.Cast<Transform>())
            .Where(s => s.gameObject.activeInHierarchy && s.name == t.name).ToList();
        string name = siblings.Count > 1 ? t.name + "[" + (siblings.IndexOf(t) + 1) + "]" : t.name;
        return t.parent == null ? name : PathOf(t.parent) + "/" + name;
    }

    static GameObject Find(string path)
    {
        Transform found = null;
        foreach (var part in path.Trim('/').Split('/'))
        {
            int bracket = part.LastIndexOf('[');
            int index = bracket > 0 && part.EndsWith("]") && int.TryParse(part.Substring(bracket + 1, part.Length - bracket - 2), out int i) ? i : 1;
            string name = index > 1 || part.EndsWith("[1]") ? part.Substring(0, bracket) : part;
            var candidates = found == null ? Engine.Roots.Select(g => g.transform) : found.Cast<Transform>();
            found = candidates.Where(c => c.gameObject.activeInHierarchy && c.name == name).Skip(index - 1).FirstOrDefault();
            if (found == null) return null;
        }
        return found.gameObject;
    }

    static void Quit()
    {
        Engine.Quit();
        Console.WriteLine("quit");
    }
}
