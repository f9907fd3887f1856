namespace Zenmetor
{
    #region Using Statements

    using UnityEngine;

    #endregion

    /// <summary>
    /// Import, assemble and setup ChartBoost SDK
    /// </summary>

    public class ChartBoost
    {
        #region Initialization

        private static bool isInitialized = false;

        private static void ChartBoost_initialize(string appId, string appSignature)
        {
        }

        /// <summary>
        /// Initialize ChartBoost using the specified application id and signature.
        /// </summary>
        public static void Init(string appId, string appSignature)
        {
            // Only the first call reaches ChartBoost_initialize. Later calls are ignored even with
            // other ids, and nothing clears the flag.
            if (!isInitialized)
            {
                ChartBoost_initialize(appId, appSignature);
                isInitialized = true;
            }
        }

        #endregion

        #region Controlling ChartBoost behavior

        private static void ChartBoost_showInterstitial(string location)
        {
        }

        /// <summary>
        /// Show interstitial ChartBoost SDK window at the default location.
        /// </summary>
        public static void ShowInterstitial()
        {
            // A null location means the default location.
            ChartBoost.ShowInterstitial(null);
        }

        /// <summary>
        /// Show interstitial ChartBoost SDK window at the specified location.
        /// </summary>
        public static void ShowInterstitial(string location)
        {
            ChartBoost_showInterstitial(location);
        }
        #endregion
    }
}
