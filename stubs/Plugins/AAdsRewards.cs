// Stand-in for the reward-ads SDK wrappers Zenmetor.Plugins.AAds (offer walls, gifting, SponsorPay, video ads): no network, so no
// offer or video is ever filled; a SponsorPay reward query answers, on a later frame, unsuccessful with no rewards.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
    public interface IReward
    {
        int Amount { get; }
        string Type { get; }
        void Confirm();
    }

    public class RewardsReceivedEventArgs : EventArgs
    {
        public RewardsReceivedEventArgs(bool successful, IEnumerable<IReward> rewards)
        {
            Successful = successful;
            Rewards = rewards;
        }

        public bool Successful { get; private set; }
        public IEnumerable<IReward> Rewards { get; private set; }
    }

    public class VideoAdsReward
    {
        public string Network { get; private set; }
        public string Currency { get; private set; }
        public int Amount { get; private set; }
    }

    public class VideoAdsAwardEventArgs : EventArgs
    {
        public IEnumerable<VideoAdsReward> Rewards { get; private set; }
        public int Sum { get; private set; }
    }

    public static class Advertising
    {
        public static bool GetMoreGamesSupported { get { return false; } }

        public static void LaunchGetMoreGames() { SdkLog.Write("AAds.Advertising.LaunchGetMoreGames", "(no ad)"); }
        public static void LaunchGetFreeCredits() { SdkLog.Write("AAds.Advertising.LaunchGetFreeCredits", "(no ad)"); }
    }

    public static class Gifting
    {
        public static bool Supported { get { return false; } }

        public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

        public static void Init() { SdkLog.Write("AAds.Gifting.Init"); }
        public static void Launch() { SdkLog.Write("AAds.Gifting.Launch", "(not supported)"); }
    }

    public static class SponsorPay
    {
        public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

        public static void Init() { SdkLog.Write("AAds.SponsorPay.Init"); }

        public static void QueryRewards()
        {
            SdkLog.Write("AAds.SponsorPay.QueryRewards");
            SdkCallbacks.Later(() =>
            {
                if (RewardsReceived != null) RewardsReceived(null, new RewardsReceivedEventArgs(false, new IReward[0]));
            });
        }
    }

    public static class VideoAds
    {
        public static event EventHandler<VideoAdsAwardEventArgs> VideoAdsAwarded;

        public static void Init(GameObject owner) { SdkLog.Write("AAds.VideoAds.Init", owner.name); }
    }
}
