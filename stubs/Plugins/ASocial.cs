// Stand-in for the social SDK wrappers Zenmetor.Plugins.ASocial (Facebook, Play Game Services): calls are logged; no one ever logs in.
using System;

namespace Zenmetor.Plugins.ASocial
{
    public class FacebookEventArgs : EventArgs
    {
        public enum FaceBookLoginStatus { LOGIN_SUCCESS, LOGIN_CANCELED, LOGIN_FAILED }

        public FaceBookLoginStatus GetStatus() { return default(FaceBookLoginStatus); }
    }

    public static class Facebook
    {
        public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;

        public static void Init() { SdkLog.Write("ASocial.Facebook.Init"); }
    }

    public static class PlayGameServices
    {
        public static void Initialize(bool signInOnStart, bool showErrors, int clients)
        {
            SdkLog.Write("ASocial.PlayGameServices.Initialize", signInOnStart, showErrors, clients);
        }

        public static void ShowAchievements() { SdkLog.Write("ASocial.PlayGameServices.ShowAchievements"); }
    }
}
