// Stand-in for the engine's Application: the save folder (named by the GAME_DATA_PATH environment variable),
// level loads (scenes are not written, so a level loads empty), the platform, and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer, WindowsEditor, OSXEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low, BelowNormal, Normal, High }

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
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "4.6"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        // The phone reports a connection, so the store and the bank open; the SDK stand-ins still send nothing.
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string loadedLevelName { get; private set; } = "";
        public static int loadedLevel { get; private set; }
        public static bool isLoadingLevel { get; private set; }

        internal static void SetLevel(string name, int index) { loadedLevelName = name; loadedLevel = index; isLoadingLevel = false; }
        internal static void ResetLevel() { loadedLevelName = ""; loadedLevel = 0; isLoadingLevel = false; }

        public static void LoadLevel(string name) { isLoadingLevel = true; Engine.LoadLevel(name, -1); }
        public static void LoadLevel(int index) { isLoadingLevel = true; Engine.LoadLevel("Level" + index, index); }
        public static AsyncOperation LoadLevelAsync(string name) { isLoadingLevel = true; return Engine.LoadLevel(name, -1); }
        public static AsyncOperation LoadLevelAsync(int index) { isLoadingLevel = true; return Engine.LoadLevel("Level" + index, index); }

        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        // The game ends at the end of the frame, as the engine ends it.
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitAtEndOfFrame(); }
    }
}
