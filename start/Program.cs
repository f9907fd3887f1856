using System;
using System.Globalization;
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
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            string arg = parts.Length > 1 ? parts[1] : "";
            var words = arg.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (parts[0])
            {
                case "frames": Engine.Frames(int.TryParse(arg, out int n) ? n : 1); break;
                case "click": Click(arg); break;
                case "type": Type(words[0], rest); break;
                case "drag": Drag(words[0], rest); break;
                case "back": Input.Tap(KeyCode.Escape); Engine.Frame(); break;
                case "pause": Engine.SendToAll("OnApplicationPause", true); Engine.Frame(); break;
                case "resume": Engine.SendToAll("OnApplicationPause", false); Engine.Frame(); break;
                case "show": Show(); break;
                case "quit": Quit(); return;
                default: Console.WriteLine("commands: frames N, click PATH, type PATH TEXT, drag PATH VALUE, back, pause, resume, show, quit"); break;
            }
        }
        Quit();
    }

    static void Click(string path)
    {
        var target = Touch<Transform>(path);
        if (target == null) return;
        target.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        Engine.Frame();
    }

    // The phone's keyboard hands its text to the input field at the path.
    static void Type(string path, string text)
    {
        var input = Touch<UIInput>(path);
        if (input == null) return;
        input.Type(text);
        Engine.Frame();
    }

    // A finger presses the slider at the end of its bar and moves to where the value lies along its track (its
    // widest widget), then lets go; the UI library reports the move in screen pixels.
    static void Drag(string path, string text)
    {
        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            Console.WriteLine("drag PATH VALUE: a value from 0 to 1");
            return;
        }
        var slider = Touch<UISimpleSlider>(path);
        if (slider == null) return;
        float track = slider.GetComponentsInChildren<UIWidget>().Max(w => w.GetWidth());
        var delta = new Vector2((value - slider.progressValue) * track / UIUtil.PixelsToLocal(), 0f);
        slider.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        slider.gameObject.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
        slider.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        Engine.Frame();
    }

    // What a finger touches at the path, unless a window above the one it lies in blocks input, as on the phone:
    // popups lie above the other windows, and among windows of one kind the later opened lies above.
    static T Touch<T>(string path) where T : Component
    {
        var target = Find(path);
        if (target == null) { Console.WriteLine("no active object at " + path); return null; }
        var touched = target.GetComponent<T>();
        if (touched == null) { Console.WriteLine("no " + typeof(T).Name + " at " + path); return null; }
        var windows = Singleton.nui.windowManager.activeWindows.OrderBy(w => w.GetDepthOrderPriority()).ToList();
        int at = -1;
        for (var t = target.transform; t != null && at < 0; t = t.parent) at = windows.FindIndex(w => w.transform == t);
        var blocker = at < 0 ? null : windows.Skip(at + 1).LastOrDefault(w => w.IsBlockingInput());
        if (blocker == null) return touched;
        Console.WriteLine("blocked by " + blocker.GetType().Name + " (" + PathOf(blocker.transform) + ")");
        return null;
    }

    // The open windows, oldest first, with the text of their active labels and the paths of their buttons, input
    // fields (with their text) and sliders (with their value).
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
            foreach (var input in window.GetComponentsInChildren<UIInput>())
                Console.WriteLine("  input: " + PathOf(input.transform) + " \"" + input.text + "\"");
            foreach (var slider in window.GetComponentsInChildren<UISimpleSlider>())
                Console.WriteLine("  slider: " + PathOf(slider.transform) + " " + slider.progressValue.ToString(CultureInfo.InvariantCulture));
        }
    }

    // As the engine finds a message, in the script's class or the classes it derives from.
    static bool IsButton(MonoBehaviour b)
    {
        for (var t = b.GetType(); b.enabled && t != typeof(MonoBehaviour); t = t.BaseType)
            if (t.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null) return true;
        return false;
    }

    // An open window goes by its type, whatever a caller named its object (a reused window keeps that name).
    static string NameOf(Transform t)
    {
        var window = Singleton.nui.windowManager.activeWindows.FirstOrDefault(w => w.transform == t);
        return window != null ? window.GetType().Name : t.name;
    }

    // A name that several active siblings share takes its place among them: "Buttons/MainButton(Clone)[2]".
    static string PathOf(Transform t)
    {
        var siblings = (t.parent == null ? Engine.Roots.Select(g => g.transform) : t.parent.Cast<Transform>())
            .Where(s => s.gameObject.activeInHierarchy && NameOf(s) == NameOf(t)).ToList();
        string name = siblings.Count > 1 ? NameOf(t) + "[" + (siblings.IndexOf(t) + 1) + "]" : NameOf(t);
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
            found = candidates.Where(c => c.gameObject.activeInHierarchy && NameOf(c) == name).Skip(index - 1).FirstOrDefault();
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
