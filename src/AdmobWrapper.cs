/*
 * Runs one interstitial ad cycle per Show request, driven from Update as a three-state machine.
 * Show only raises a flag. In IDLE, Update picks up the flag and LoadAd builds and requests a
 * fresh ad. The ad's event handlers do nothing but set flags, which Update polls: in LOADING it
 * shows the ad or gives up, and in SHOWING it waits for the close. Every cycle ends in Done, which
 * destroys the ad and calls OnAdDone. Each InterstitialAd object serves one cycle only.
 */
using System;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using UnityEngine;

public class AdmobWrapper : MonoBehaviour
{
    private string          _androidID = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
    private string          _iosID = string.Empty;

    /// <summary>
    /// IDLE is the default enum value, so a new component starts out waiting for Show.
    /// </summary>
    private enum STATE
    {
        IDLE,
        LOADING,
        SHOWING,
    }

    private STATE           _state;
    private bool            _show;

    /// <summary>
    /// Set by the SDK event handlers and read only in Update.
    /// </summary>
    private bool            _adLoaded;
    private bool            _adFailed;
    private bool            _adDone;

    private InterstitialAd  _interstitial;
    public Action<bool>     OnAdDone;

    /// <summary>
    /// Clears the previous ad's results so a stale close or failure cannot end the next cycle at
    /// once. _show is left alone; IDLE clears it itself.
    /// </summary>
    private void ResetEvents()
    {
        _adDone = false;
        _adLoaded = false;
        _adFailed = false;
    }

    // ===============================================

    private void Hook()
    {
        // LoadAd calls this right after creating each new ad, so each instance gets its handlers
        // once.
        if(_interstitial != null)
        {
            // Called when an ad request has successfully loaded.
            _interstitial.OnAdLoaded += this.HandleOnAdLoaded;
            // Called when an ad request failed to load.
            _interstitial.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
            // Called when an ad is shown.
            _interstitial.OnAdOpening += this.HandleOnAdOpened;
            // Called when the ad is closed.
            _interstitial.OnAdClosed += this.HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            _interstitial.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;
        }
    }

    // ===============================================

    private void UnHook()
    {
        if(_interstitial != null)
        {
            // Called when an ad request has successfully loaded.
            _interstitial.OnAdLoaded -= this.HandleOnAdLoaded;
            // Called when an ad request failed to load.
            _interstitial.OnAdFailedToLoad -= this.HandleOnAdFailedToLoad;
            // Called when an ad is shown.
            _interstitial.OnAdOpening -= this.HandleOnAdOpened;
            // Called when the ad is closed.
            _interstitial.OnAdClosed -= this.HandleOnAdClosed;
            // Called when the ad click caused the user to leave the application.
            _interstitial.OnAdLeavingApplication -= this.HandleOnAdLeavingApplication;

            // Handlers are detached before Destroy, and the field is nulled so later null checks
            // skip the old ad.
            _interstitial.Destroy();
            _interstitial = null;
        }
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
            case STATE.IDLE:
            {
                if(_show == true)
                {
                    // A Show call made while an ad is loading or showing stays pending and starts
                    // another cycle once the state returns to IDLE.
                    _show = false;
                    ResetEvents();

                    if(this.LoadAd() == true)
                    {
                        _state = STATE.LOADING;
                    }   
                    else
                    {
                        // With no network, LoadAd returns false, so the cycle ends here and the
                        // state stays IDLE.
                        this.Done();
                    }
                }
            }
            break;

            case STATE.LOADING:
            {
                if(_adLoaded == true)
                {
                    // The loaded event alone is not trusted; if the ad reports it is not loaded,
                    // the cycle ends without showing.
                    if(_interstitial.IsLoaded() == true)
                    {
                        _interstitial.Show();
                        _state = STATE.SHOWING;
                    }
                    else
                    {
                        this.Done();
                        _state = STATE.IDLE;
                    }
                }
                else if(_adFailed == true || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    // In the Windows editor, LOADING ends on its first frame without showing
                    // anything.
                    this.Done();
                    _state = STATE.IDLE;
                }
            }
            break;

            case STATE.SHOWING:
            {
                // SHOWING has no timeout and waits only for the closed event.
                if(_adDone == true)
                {
                    this.Done();
                    _state = STATE.IDLE;
                }
            }
            break;
        }
    }

    // ===============================================

    private void Done()
    {
        // Destroying the ad here is what makes the next cycle load a new one.
        if(_interstitial != null)
        {
            _interstitial.Destroy();
            _interstitial = null;
        }

        // OnAdDone receives true on every path that reaches here, whether the ad was shown, failed
        // to load, or was never requested.
        if(OnAdDone != null) OnAdDone(true);
    }

    // ===============================================

    private bool LoadAd()
    {
        bool    adLoaded = false;

        if(_interstitial != null)
        {
            _interstitial.Destroy();
            _interstitial = null;
        }
        
        // With no network, no ad is created and false is returned.
        if(Application.internetReachability != NetworkReachability.NotReachable)
        {
            if(Application.platform == RuntimePlatform.Android) 
                _interstitial = new InterstitialAd(_androidID);
            else 
                _interstitial = new InterstitialAd(_iosID);

            if(_interstitial != null)
            {
                Hook();

                // Create an empty ad request.
                AdRequest d_request = new AdRequest.Builder().Build();

                _interstitial.LoadAd(d_request);
                
                // True means a request was sent, not that an ad is ready; the result arrives later
                // through HandleOnAdLoaded or HandleOnAdFailedToLoad.
                adLoaded = true;
            }
        }

        return adLoaded;
    }

  //
  // EVENT HANDLERS
  //
    private void HandleOnAdLoaded(object sender, EventArgs args)
    {
        _adLoaded = true;
    }

    // ===============================================

    private void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        _adFailed = true;
    }

    // ===============================================

    private void HandleOnAdOpened(object sender, EventArgs args)
    {
    }

    // ===============================================

    private void HandleOnAdClosed(object sender, EventArgs args)
    {
        _adDone = true;
    }

    // ===============================================

    private void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
    }

    // ===============================================

    public void Show()
    {
        // Only records the request; the work starts on the next Update while IDLE.
        _show = true;
    }
}
