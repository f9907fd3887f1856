/*
 * A provider's Init returns its implementation, which raises start, finish and reward events, with
 * the reward carrying an unsigned amount; Activate and Deactivate switch it on and off.
 */
using System;

namespace Zenmetor.VideoAds
{
    public interface IProvider
    {
        Zenmetor.VideoAds.Providers.IProviderImpl Init();
    }
}

namespace Zenmetor.VideoAds.Providers
{
    public interface IProviderImpl
    {
        event Action onStarted;
        event Action onFinished;
        event Action<uint> onReward;
        void Activate();
        void Deactivate();
        void Show();
        /// <summary>
        /// Check this before calling Show.
        /// </summary>
        bool isAvailable { get; }
        uint GetExpectedReward();
    }
}
