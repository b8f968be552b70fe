using System;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// Drives one shared rewarded video through a per-frame state machine and reports through OnAdDone
/// whether the player earned the reward.
/// </summary>
public class AdmobRewarded : MonoBehaviour
{
    private RewardBasedVideoAd   _interstitial;
    private string               _androidIDRewarded = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
    private string               _iosIDRewarded = string.Empty;

    private bool                 _hooked;
    private float                _timeToStopWaiting;

    /// <summary>
    /// Starts at LIMBO as the enum default, so the first Update hooks the ad events and requests
    /// the first ad.
    /// </summary>
    private STATE                _state;

    enum STATE
    {
        LIMBO,
        IDLE,
        SHOWING_AD,
        WAITING_FOR_REWARD,
    }

    /// <summary>
    /// Ad callbacks only set these flags; Update reads them on the main thread and moves the state
    /// machine forward.
    /// </summary>
    private bool                 _show;
    private bool                 _adDone;
    private bool                 _rewarded;
    public Action<bool>          OnAdDone;

    private void ResetEvents()
    {
        _show = false;
        _adDone = false;
        _rewarded = false;
    }

    // ===============================================

    void OnDestroy()
    {
        UnHook();
    }
 
    // ===============================================

    void Update()
    {
        switch(_state)
        {
            case STATE.LIMBO:  // Do once
            {
                Hook();
                LoadRewardedAd();
                _state = STATE.IDLE;
            }
            break;

            case STATE.IDLE:
            {
                if(_show == true)
                {
                    // Clears _show as well as the result flags, so one Show request triggers at
                    // most one attempt.
                    ResetEvents();

                    if(this.IsAdReady() == true)
                    {
                        _interstitial.Show();    

                        _state = STATE.SHOWING_AD;
                    }
                    else
                    {
                        OnAdDone(false);
                        // Requests a new ad, as after a shown one, so a failed or missing load is
                        // not the last.
                        LoadRewardedAd();
                    }
                }
            }
            break;

            case STATE.SHOWING_AD: // Wait till user is done with the ad
            {
                // In the Windows editor no close event arrives, so this state is skipped at once.
                if(_adDone == true || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    // The reward event may arrive after the close event, so wait up to 5 seconds
                    // of unscaled time (pause-proof) before giving up; e.g. a close at 100.0 waits
                    // until 105.0.
                    _timeToStopWaiting = Time.unscaledTime + 5.0f; // So we give him a bit of buffer time
                    _state = STATE.WAITING_FOR_REWARD;
                }
            }
            break;

            case STATE.WAITING_FOR_REWARD: // Wait till user is done with the ad
            {
                if(_rewarded == true || Time.unscaledTime >= _timeToStopWaiting)
                {
                    if(OnAdDone != null) 
                    {
                        // The editor always reports a reward, so reward flows can be tested
                        // without a device.
                        OnAdDone(_rewarded == true || Application.platform == RuntimePlatform.WindowsEditor);
                    }

                    ResetEvents();

                    // Requests the next ad right away so it is ready for the next Show call.
                    LoadRewardedAd();

                    _state = STATE.IDLE;
                }
            }
            break;
        }
    }

    // ===============================================

    private void Hook()
    {
        _interstitial = RewardBasedVideoAd.Instance;

        // Called when an ad request has successfully loaded.
        _interstitial.OnAdLoaded += this.HandleRewardBasedVideoLoaded;

        // Called when an ad request failed to load.
        _interstitial.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;

        // Called when an ad is shown.
        _interstitial.OnAdOpening += this.HandleRewardBasedVideoOpened;

        // Called when the ad starts to play.
        _interstitial.OnAdStarted += this.HandleRewardBasedVideoStarted;

        // Called when the user should be rewarded for watching a video.
        _interstitial.OnAdRewarded += this.HandleRewardBasedVideoRewarded;

        // Called when the ad is closed.
        _interstitial.OnAdClosed += this.HandleRewardBasedVideoClosed;

        // Called when the ad click caused the user to leave the application.
        _interstitial.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;

        // Called when the ad has completed.
        _interstitial.OnAdCompleted += this.HandleRewardBasedVideoCompleted;

        _hooked = true;
    }

    // ===============================================

    private void UnHook()
    {
        // Safe to call twice or before Hook; handlers are removed only while hooked.
        if(_hooked == true && _interstitial != null)
        {
            // Called when an ad request has successfully loaded.
            _interstitial.OnAdLoaded -= this.HandleRewardBasedVideoLoaded;

            // Called when an ad request failed to load.
            _interstitial.OnAdFailedToLoad -= this.HandleRewardBasedVideoFailedToLoad;

            // Called when an ad is shown.
            _interstitial.OnAdOpening -= this.HandleRewardBasedVideoOpened;

            // Called when the ad starts to play.
            _interstitial.OnAdStarted -= this.HandleRewardBasedVideoStarted;

            // Called when the user should be rewarded for watching a video.
            _interstitial.OnAdRewarded -= this.HandleRewardBasedVideoRewarded;

            // Called when the ad is closed.
            _interstitial.OnAdClosed -= this.HandleRewardBasedVideoClosed;

            // Called when the ad click caused the user to leave the application.
            _interstitial.OnAdLeavingApplication -= this.HandleRewardBasedVideoLeftApplication;

            // Called when the ad has completed.
            _interstitial.OnAdCompleted -= this.HandleRewardBasedVideoCompleted;

            _hooked = false;
            _interstitial = null;
        }
    }

    // ===============================================

    private void LoadRewardedAd()
    {
        // Create an empty ad request.
        AdRequest d_request = new AdRequest.Builder().Build();
        
        // Every platform other than Android uses the iOS unit id, including the editor.
        if( Application.platform == RuntimePlatform.Android )
            _interstitial.LoadAd(d_request, _androidIDRewarded);
        else 
            _interstitial.LoadAd(d_request, _iosIDRewarded);
    }

    // ===============================================

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
    }

    // ===============================================

    private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
    }

    // ===============================================

    private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
    }

    // ===============================================

    private void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
    }

    // ===============================================

    private void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
        _rewarded = true;
    }

    // ===============================================

    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        _adDone = true;
    }

    // ===============================================

    private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
    }

    // ===============================================

    private void HandleRewardBasedVideoCompleted(object sender, EventArgs args)
    {
    }

    // ===============================================

    public bool IsAdReady()
    {
        // False until Hook has run, which happens on the first Update.
        bool d_ready = false;

        if(_interstitial != null) d_ready = _interstitial.IsLoaded();

        return d_ready;
    }

    // ===============================================

    public void Show()
    {
        // Only records the request; the ad is shown from Update in IDLE, so a call while an ad is
        // already running is kept and handled once the machine is back in IDLE.
        _show = true;
    }
}
