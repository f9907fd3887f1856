/*
 * Static rewarded-ad wrapper in which Init stores the reward amount once and Show raises
 * onStarted, onFinished and then onReward with that amount. The nested platform class does nothing
 * on initialize or when a user ID is set, and it reports ads as unavailable, so IsAvailable stays
 * false even after Init, while Show still fires all three events.
 */
using Zenmetor.RuntimeDataProtection;
using System;
using UnityEngine;

namespace Zenmetor.FlurryAds
{
    public static class FlurryAds
    {
        private class Logger : LoggerSingleton<FlurryAds.Logger>
        {
            public Logger()
            {
                // set proper logger name
                LoggerSingleton<Logger>.SetLoggerName("Package.FlurryAds");
            }
        }

        private static class platform
        {
            public static void Initialize(string apiKey, string adSpaceName)
            {
            }

            public static bool IsAvailable()
            {
                return false;
            }

            public static void SetUserID(string userId)
            {
            }

            public static void Show()
            {
                // The events fire in this order even if Init was never called, in which case the
                // reward passed is 0.
                FlurryAds.onStarted?.Invoke();
                FlurryAds.onFinished?.Invoke();
                FlurryAds.onReward?.Invoke(FlurryAds._rewardAmount);
            }
        }

        private static bool _isInitialized = false;

        /// <summary>
        /// Held as Encrypted&lt;uint&gt;, with implicit conversions to and from uint in the
        /// assignments and the return.
        /// </summary>
        private static Encrypted<uint> _rewardAmount = 0u;

        public static event Action onStarted;

        public static event Action onFinished;

        public static event Action<uint> onReward;

        public static void Init(string apiKey, string adSpaceName, uint rewardAmount)
        {
            // Later Init calls are ignored, so the first reward amount is kept.
            if (!FlurryAds._isInitialized)
            {
                FlurryAds.platform.Initialize(apiKey, adSpaceName);
                FlurryAds._rewardAmount = rewardAmount;
                FlurryAds._isInitialized = true;
            }
        }

        public static bool IsAvailable()
        {
            return FlurryAds._isInitialized && FlurryAds.platform.IsAvailable();
        }

        public static uint GetExpectedReward()
        {
            return FlurryAds._rewardAmount;
        }

        public static void Show()
        {
            FlurryAds.platform.Show();
        }

        public static void SetUserID(string userId)
        {
            FlurryAds.platform.SetUserID(userId);
        }
    }
}
