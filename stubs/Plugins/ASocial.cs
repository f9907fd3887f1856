// Stand-in for the social SDK wrappers Zenmetor.Plugins.ASocial (Facebook, Play Game Services): calls are logged; no one ever logs in.
using System;

namespace Zenmetor.Plugins.ASocial
{
    public class FacebookEventArgs : EventArgs
    {
        public enum FaceBookLoginStatus { LOGIN_SUCCESS, LOGIN_CANCELED, LOGIN_FAILED }

        readonly FaceBookLoginStatus status;

        public FacebookEventArgs(FaceBookLoginStatus status) { this.status = status; }

        public FaceBookLoginStatus GetStatus() { return status; }
    }

    public static class Facebook
    {
        public static bool initialized { get; private set; }

        public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;

        public static void Init() { initialized = true; SdkLog.Write("ASocial.Facebook.Init"); }
    }

    public static class PlayGameServices
    {
        public static bool initialized { get; private set; }

        public static void Initialize(bool signInOnStart, bool showErrors, int clients)
        {
            initialized = true;
            SdkLog.Write("ASocial.PlayGameServices.Initialize", signInOnStart, showErrors, clients);
        }

        public static void ShowAchievements() { SdkLog.Write("ASocial.PlayGameServices.ShowAchievements"); }
    }
}
