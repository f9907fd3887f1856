// Stand-in for the Android helper wrapper AJavaTools: a Google Play build on an unrooted device with a fixed id.
using UnityEngine;

public static class AJavaTools
{
    public static void Init(GameObject owner) { SdkLog.Write("AJavaTools.Init", owner.name); }

    public static class DeviceInfo
    {
        public static string GetAndroidID() { return "0123456789abcdef"; }
        public static bool IsDeviceRooted() { return false; }
    }

    public static class Properties
    {
        public static bool IsBuildGoogle() { return true; }
        public static bool IsBuildAmazon() { return false; }
        public static bool IsBuildTStore() { return false; }
        public static string GetBuildTag() { return "local"; }
    }
}
