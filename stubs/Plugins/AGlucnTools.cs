// Stand-in for the store-channel SDK wrapper AGlucnTools (billing, gifting, channel settings): a plain Google Play build whose
// billing answers unpaid. Only a test sets IAP.testPurchaseResult to make a purchase succeed; no game code sets it.
using System;

public enum GlucnChannelType
{
    GooglePlay,
    GlucnChannelTypeCmcc,
    GlucnChannelTypeCt,
    GlucnChannelTypeCu,
    GlucnCNDDBY,
    GlucnCNSony,
    GlucnCNLeNovo,
    GlucnCNYinLu,
    UC_SDK,
    UNICOM_WO_SDK,
}

public enum GlucnPurchaseResult { Success, Failed, Cancel }

public static class AGlucnTools
{
    public static void Init() { SdkLog.Write("AGlucnTools.Init"); }

    public static class Settings
    {
        public static GlucnChannelType GetChannel() { return GlucnChannelType.GooglePlay; }
    }

    public static class IAP
    {
        public static GlucnPurchaseResult testPurchaseResult = GlucnPurchaseResult.Failed;

        public static event Action<GlucnPurchaseResult, string> BuyCompleteCallback;

        // The store answers on a later frame through BuyCompleteCallback.
        public static void BuyProduct(string productId)
        {
            SdkLog.Write("AGlucnTools.IAP.BuyProduct", productId);
            SdkCallbacks.Later(() =>
            {
                SdkLog.Write("AGlucnTools.IAP.BuyComplete", testPurchaseResult, productId);
                if (BuyCompleteCallback != null) BuyCompleteCallback(testPurchaseResult, productId);
            });
        }

        public static bool GetIsSdkSoundEnabled() { return true; }
        public static void SdkExitGame() { SdkLog.Write("AGlucnTools.IAP.SdkExitGame"); }
        public static void SdkViewMoreGame() { SdkLog.Write("AGlucnTools.IAP.SdkViewMoreGame"); }
    }

    // Gifts come from the channel's servers; with no network none is delivered.
    public static class Gifting
    {
        public static event Action<string> DeliverGiftCallback;
    }
}
