// Stand-in for the engine's Input and Screen: the phone's keys, pressed for one frame by the start or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape }
    public enum DeviceOrientation { LandscapeLeft, LandscapeRight }
    public enum ScreenOrientation { LandscapeLeft, LandscapeRight }

    public static class Input
    {
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        /// <summary>Presses and lets go of a key during the next frame.</summary>
        public static void Tap(KeyCode key) { released.Add(key); }

        internal static void EndFrame() { released.Clear(); }

        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }
}
