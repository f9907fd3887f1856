// Stand-ins for the older global SDK wrappers (Amazon sign-in, Facebook posting, Flurry events, Google Wallet, SponsorPay,
// Tapjoy events, the more-games link): calls are logged; no one is signed in or subscribed and nothing is posted.
using UnityEngine;

public static class Amazon
{
    public static bool IsSignedIn() { return false; }
}

public static class FacebookManager
{
    public static bool PostLevelUpMessageToWall(int level)
    {
        SdkLog.Write("FacebookManager.PostLevelUpMessageToWall", level, "(not posted)");
        return false;
    }
}

public static class Flurry
{
    public static void LogEvent(string name, string[] parameters) { SdkLog.Write("Flurry.LogEvent", name, parameters); }
}

public static class GWallet
{
    public static bool IsSubscriber() { return false; }
}

public static class GWalletHelper
{
    public static void Init(GameObject owner) { SdkLog.Write("GWalletHelper.Init", owner.name); }
}

public static class Internet
{
    public static string GetMoreGamesURL() { return string.Empty; }
}

public static class SponsorPay
{
    public static void QueryRewards() { SdkLog.Write("SponsorPay.QueryRewards", "(no rewards)"); }
}

public class TapjoyEvent { }
