using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// In-App Purchase callback interface.
    /// </summary>
    internal interface IInAppPurchaseListener
    {
        /// <summary>
        /// Called when purchase is finished, callback only available in  when you load InterstitialAd.
        /// </summary>
        void FireOnInAppPurchaseFinished(IInAppPurchaseResult result);

        /// <summary>
        /// Callback to determine the SKU is valid one of the inventory, required by InAppBilling.
        /// </summary>
        /// <returns><c>true</c> if the SKU is valid; otherwise, <c>false</c>.</returns>
        bool FireIsValidPurchase(string sku);
    }
}
