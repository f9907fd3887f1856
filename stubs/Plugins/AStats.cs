// Stand-in for the analytics SDK wrapper AStats (Flurry, Kontagent, MobileAppTracking, Nanigans): every call is logged, nothing is sent.
public static class AStats
{
    public static void Init() { SdkLog.Write("AStats.Init"); }

    public static class Flurry
    {
        public static void StartSession() { SdkLog.Write("AStats.Flurry.StartSession"); }
        public static void EndSession() { SdkLog.Write("AStats.Flurry.EndSession"); }
    }

    public static class Kontagent
    {
        public static void LogEvent(string name, params string[] data) { SdkLog.Write("AStats.Kontagent.LogEvent", name, data); }
        public static void RevenueTracking(int cents, params string[] data) { SdkLog.Write("AStats.Kontagent.RevenueTracking", cents, data); }
    }

    public static class MobileAppTracking
    {
        public static void Init() { SdkLog.Write("AStats.MobileAppTracking.Init"); }
        public static void TrackAction(string action) { SdkLog.Write("AStats.MobileAppTracking.TrackAction", action); }
    }

    public static class Nanigans
    {
        public static void Init(string appId) { SdkLog.Write("AStats.Nanigans.Init", appId); }
        public static void LogEvent(string name, string data) { SdkLog.Write("AStats.Nanigans.LogEvent", name, data); }
        public static void TrackRevenue(string productId, double price) { SdkLog.Write("AStats.Nanigans.TrackRevenue", productId, (float)price); }
    }
}
