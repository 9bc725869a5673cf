using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Object containing the detailed in-app purchase result.
    /// </summary>
    public interface IInAppPurchaseResult
    {
        /// <summary>
        /// Gets the SKU product id.
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Tells the Google Mobile Ads SDK that you are done with this in-app purchase request.
        /// </summary>
        void FinishPurchase();
    }
}
