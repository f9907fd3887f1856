// Stand-in for the engine's Input and Screen: the phone's keys, pressed for one frame by the start or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Escape, Menu }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Input
    {
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        /// <summary>Presses and lets go of a key during the next frame.</summary>
        public static void Tap(KeyCode key) { released.Add(key); }

        internal static void EndFrame() { released.Clear(); }

        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return released.Contains(key); }
        public static bool GetKey(KeyCode key) { return false; }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 320f; } }
        public static int sleepTimeout { get; set; }
    }
}
