// The start: plays the engine's part. It creates what the first scene would hold, runs the frame loop,
// and reads typed commands from standard input, one a line (see README.md).
using System;
using System.Linq;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Console.WriteLine("Save folder: " + Application.persistentDataPath);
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
        var target = GameObject.Find(path);
        if (target == null) { Console.WriteLine("no active object at " + path); return; }
        target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        Engine.Frame();
    }

    static void Show()
    {
        foreach (var root in Engine.Roots.Where(g => g.activeInHierarchy)) Show(root.transform, "");
    }

    static void Show(Transform t, string indent)
    {
        Console.WriteLine(indent + t.name + " [" + string.Join(", ", t.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name)) + "]");
        foreach (Transform child in t) if (child.gameObject.activeSelf) Show(child, indent + "  ");
    }

    static void Quit()
    {
        Engine.Quit();
        Console.WriteLine("quit");
    }
}
