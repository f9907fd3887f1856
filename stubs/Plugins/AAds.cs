// Stand-in for the ads SDK wrapper AAds (ChartBoost, PlayHaven, Tapjoy): no network, so there is never an ad to show.
using UnityEngine;

public static class AAds
{
    public static void Init(GameObject owner) { SdkLog.Write("AAds.Init", owner.name); }

    public static class ChartBoost
    {
        public static void Init() { SdkLog.Write("AAds.ChartBoost.Init"); }
        public static void Show(string location) { SdkLog.Write("AAds.ChartBoost.Show", location, "(no ad)"); }
    }

    public static class PlayHaven
    {
        public static void Init(string listener) { SdkLog.Write("AAds.PlayHaven.Init", listener); }
        public static void Show(string placement) { SdkLog.Write("AAds.PlayHaven.Show", placement, "(no ad)"); }
    }

    // The offer wall never opens and never pays points, so GetPoints gets no answer.
    public static class Tapjoy
    {
        public static void Init(string listener, string displayAdSize) { SdkLog.Write("AAds.Tapjoy.Init", listener, displayAdSize); }
        public static bool IsAvailable() { return false; }
        public static void GetPoints() { SdkLog.Write("AAds.Tapjoy.GetPoints", "(no points)"); }
        public static void ClearPoints() { SdkLog.Write("AAds.Tapjoy.ClearPoints"); }
        public static void ActionComplete(string actionId) { SdkLog.Write("AAds.Tapjoy.ActionComplete", actionId); }
    }
}
