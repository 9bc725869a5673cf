using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Interstitial related client interface.
    /// </summary>
    internal interface IGoogleMobileAdsInterstitialClient
    {
        /// <summary>
        /// Creates native Android InterstitialAd object.
        /// </summary>
        /// <param name="adUnitId">Ad unit identifier for the specific instance of this banner view..</param>
        void CreateInterstitialAd(string adUnitId);

        /// <summary>
        /// Loads the ad.
        /// </summary>
        /// <param name="request">Ad Request containing extra data.</param>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Determines whether the current InterstitialAd is loaded and ready to be shown.
        /// </summary>
        /// <returns><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</returns>
        bool IsLoaded();

        /// <summary>
        /// Shows the interstitial.
        /// </summary>
        void ShowInterstitial();

        /// <summary>
        /// Destroyes the interstitial.
        /// </summary>
        void DestroyInterstitial();

        /// <summary>
        /// Set In-App Purchase callback handler and Android Public Key.
        /// </summary>
        /// <param name="listener">In App Purchase callback handler.</param>
        /// <param name="androidPublicKey">Android public key.</param>
        void SetInAppPurchaseParams(IInAppPurchaseListener listener, string androidPublicKey);
    }
}
