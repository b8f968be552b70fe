// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): a requested ad loads (it
// fails when the device has no network); showing it prints the ad and raises opening, (for the
// rewarded video: started, rewarded, completed,) closed, in that order, at once. Uses the plug-in's
// own AdFailedToLoadEventArgs from src/GoogleMobileAds/Api.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            _loaded = Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            Console.WriteLine("ad: interstitial " + _adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            _loaded = false;
        }

        internal static bool Load(object sender, EventHandler<EventArgs> loaded, EventHandler<AdFailedToLoadEventArgs> failed)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                failed?.Invoke(sender, new AdFailedToLoadEventArgs { Message = "Network Error" });
                return false;
            }
            loaded?.Invoke(sender, EventArgs.Empty);
            return true;
        }
    }

    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd _instance = new RewardBasedVideoAd();
        private string _adUnitId;
        private bool _loaded;

        public static RewardBasedVideoAd Instance { get { return _instance; } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;
        public event EventHandler<EventArgs> OnAdCompleted;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            _adUnitId = adUnitId;
            _loaded = InterstitialAd.Load(this, OnAdLoaded, OnAdFailedToLoad);
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            Console.WriteLine("ad: rewarded video " + _adUnitId);
            // Unlike the real plug-in, where these events come as the player watches and closes
            // the ad, every event here is raised at once inside Show, and OnAdLeavingApplication
            // is never raised.
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            // The reward is fixed here, type continue and amount 1, whereas the real plug-in
            // passes the reward set up for the ad unit.
            OnAdRewarded?.Invoke(this, new Reward { Type = "continue", Amount = 1 });
            OnAdCompleted?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
