// Shared by the phone SDK stand-ins: each call writes one log line, and an SDK's answer comes back on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class SdkLog
{
    // Write("AStats.Kontagent.LogEvent", "START", data) logs "AStats.Kontagent.LogEvent START {a, b}".
    internal static void Write(string call, params object[] args)
    {
        Debug.Log(args.Length == 0 ? call : call + " " + string.Join(" ", args.Select(Format)));
    }

    static string Format(object arg)
    {
        if (arg is string[] list) return "{" + string.Join(", ", list) + "}";
        return arg == null ? "null" : arg.ToString();
    }
}

// The SDKs answer through their callbacks asynchronously, as the native side does; this object delivers them.
internal class SdkCallbacks : MonoBehaviour
{
    static SdkCallbacks instance;
    readonly Queue<Action> due = new Queue<Action>();

    internal static void Later(Action answer)
    {
        if (!instance)
        {
            var go = new GameObject("SdkCallbacks");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SdkCallbacks>();
        }
        instance.due.Enqueue(answer);
    }

    void Update()
    {
        var now = due.ToList();
        due.Clear();
        foreach (var answer in now) answer();
    }
}
