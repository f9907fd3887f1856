// Stand-in for the maker's native SDK bridges (Kontagent, MobileAppTracking, Nanigans, store IAP, native alerts, PlayHaven):
// calls are logged; the store never completes a transaction, PlayHaven has no content, and no one answers an alert.
namespace Zenmetor.Kontagent
{
    public static class Kontagent
    {
        public static void StartSession(string apiKey) { SdkLog.Write("Kontagent.StartSession", apiKey); }
        public static void StopSession() { SdkLog.Write("Kontagent.StopSession"); }
        public static void RevenueTracking(int cents) { SdkLog.Write("Kontagent.RevenueTracking", cents); }
    }
}

namespace Zenmetor.MobileAppTracking
{
    public static class MobileAppTracking
    {
        public static void TrackSuccessfulPurchase(string productId, string transactionId, string receipt)
        {
            SdkLog.Write("MobileAppTracking.TrackSuccessfulPurchase", productId, transactionId);
        }
    }
}

namespace Zenmetor
{
    public static class Nanigans
    {
        public static void Init(string appId) { SdkLog.Write("Nanigans.Init", appId); }
        public static void TrackPurchase(string productId, uint cents) { SdkLog.Write("Nanigans.TrackPurchase", productId, cents); }
    }

    public static class IAP
    {
        public static void ValidateProducts(string[] productIds) { SdkLog.Write("IAP.ValidateProducts", (object)productIds); }
        public static void StartProcessing() { SdkLog.Write("IAP.StartProcessing"); }
        public static void FinalizeTransaction(string productId) { SdkLog.Write("IAP.FinalizeTransaction", productId); }
    }

    public static class NativeMessage
    {
        // Returns the index of the pressed button; headless nobody presses one, so -1.
        public static int ShowAlertSync(string title, string message, string[] buttons)
        {
            SdkLog.Write("NativeMessage.ShowAlertSync", title, message, buttons);
            return -1;
        }
    }

    public static class PlayHavenInterface
    {
        public static void CancelCurrentContentRequest() { SdkLog.Write("PlayHavenInterface.CancelCurrentContentRequest"); }
        public static string GetBadgeNumber() { return string.Empty; }
    }
}
