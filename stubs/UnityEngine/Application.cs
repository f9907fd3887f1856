// Stand-in for the engine's Application: the save folder (named by the GAME_DATA_PATH environment variable),
// level loads (scenes are not written, so a level loads empty), the platform, and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }

        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? "save" : dir);
            }
        }

        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        // The phone reports a connection, so the store and the bank open; the SDK stand-ins still send nothing.
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string loadedLevelName { get; private set; } = "";

        internal static void SetLevel(string name) { loadedLevelName = name; }
        internal static void ResetLevel() { loadedLevelName = ""; }

        public static void LoadLevel(string name) { Engine.LoadLevel(name, -1); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevel(name, -1); }

        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        // The game ends at the end of the frame, as the engine ends it.
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitAtEndOfFrame(); }
    }
}
