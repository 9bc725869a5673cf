/*
 * Keeps one persistent object that owns a Google Mobile Ads banner and wraps Unity Ads video
 * playback. The first instance survives scene loads, and any later copy destroys itself. The
 * banner is requested in Start, shown or hidden on demand, and destroyed on application quit.
 * Video ads go through static helpers that always end by invoking the caller's callback.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

// https://developers.google.com/admob/unity/banner

public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    #region Banner

    BannerView bannerView;
    bool showDefaultBanner = true;

    public AdSize adSize = AdSize.SmartBanner;
    public AdPosition adPosition = AdPosition.Bottom;

    static string ADMOB_UNITID_BANNER_ANDROID = "ca-app-pub-0000000000000000/0000000001";
    static string ADMOB_UNITID_BANNER_IOS = "ca-app-pub-0000000000000000/0000000002";

    #endregion

    void Awake()
    {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        bannerView = RequestBanner(adSize, adPosition);
    }

    void OnDestroy()
    {
        if (instance == this) {
            instance = null;
        }
    }

    // Hide() 만으로는 Unity Editor에서 강제종료 에러가 나기 때문에, 종료 시 삭제하도록 함
    void OnApplicationQuit()
    {
        DestroyAds();
    }

    public void DestroyAds()
    {
        if (bannerView != null) {
            bannerView.Destroy();
        }
    }

    /// <summary>
    /// Builds a banner view, hooks its load events and starts loading; the view is returned to the
    /// caller rather than stored here.
    /// </summary>
    public BannerView RequestBanner(AdSize adSize, AdPosition adPosition)
    {
        string adUnitId = ADMOB_UNITID_BANNER_ANDROID;

        var bView = new BannerView(adUnitId, adSize, adPosition);

        // Register for ad events.
        bView.AdLoaded += HandleAdLoaded;
        bView.AdFailedToLoad += HandleAdFailedToLoad;

        // Load a banner ad.
        AdRequest request = new AdRequest.Builder().Build();
        bView.LoadAd(request);

        return bView;
    }

    public void ShowDefaultBanner()
    {
        showDefaultBanner = true;
        // A new banner is requested only when none exists; otherwise the existing view is shown
        // again.
        if (bannerView == null) {
            bannerView = RequestBanner(adSize, adPosition);
        }
        else {
            bannerView.Show();
        }
    }

    public void HideDefaultBanner()
    {
        showDefaultBanner = false;
        if (bannerView != null) {
            bannerView.Hide();
        }
    }

    public static bool IsReadyUnityAds()
    {
        return Advertisement.IsReady();
    }

    public static void ShowUnityAds(UnityAction callback)
    {
        if (Advertisement.IsReady()) {
            var options = new ShowOptions();
            // The callback runs for any show result, whether finished, skipped or failed. It runs
            // at once when no ad is ready, so callers continue either way.
            options.resultCallback = (result) =>
            {
                callback.Invoke();
            };
            Advertisement.Show(null, options);
        }
        else {
            callback.Invoke();
        }
    }

    /// <summary>
    /// A banner that fails to load is destroyed.
    /// </summary>
    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        if (bannerView != null) {
            bannerView.Destroy();
            bannerView = null;
        }
    }

    public void HandleAdLoaded(object sender, EventArgs args)
    {

    }

}
