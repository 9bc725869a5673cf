namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Implement this to customize in-app purchase behavior on client-side.
    /// </summary>
    public interface IInAppPurchaseHandler
    {
        /// <summary>
        /// Gets or sets the License key for Android application.
        /// </summary>
        /// <value>The android public key.</value>
        string AndroidPublicKey { get; }

        /// <summary>
        /// Raises the in app purchase finished event.
        /// </summary>
        void OnInAppPurchaseFinished(IInAppPurchaseResult result);

        /// <summary>
        /// Determines whether the given SKU is a valid purchase.
        /// </summary>
        /// <returns><c>true</c> if is valid purchase the specified sku; otherwise, <c>false</c>.</returns>
        bool IsValidPurchase(string sku);
    }
}
