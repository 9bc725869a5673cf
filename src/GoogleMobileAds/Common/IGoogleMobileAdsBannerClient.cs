using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Banner related client interface.
    /// </summary>
    internal interface IGoogleMobileAdsBannerClient
    {
        /// <summary>
        /// Create native Android adView object.
        /// </summary>
        /// <param name="adUnitId">Ad unit identifier.</param>
        /// <param name="adSize">Ad size.</param>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Loads the ad.
        /// </summary>
        /// <param name="request">Ad Request containing extra data.</param>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the banner view.
        /// </summary>
        void ShowBannerView();

        /// <summary>
        /// Hides the banner view.
        /// </summary>
        void HideBannerView();

        /// <summary>
        /// Destroies the banner view.
        /// </summary>
        void DestroyBannerView();
    }
}
