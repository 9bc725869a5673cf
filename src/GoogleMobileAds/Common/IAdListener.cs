using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// IAdListener implementation.
    /// </summary>
    internal interface IAdListener
    {
        /// <summary>
        /// Flags the ad loaded event.
        /// </summary>
        void FireAdLoaded();

        /// <summary>
        /// Flags the ad failed to load event.
        /// </summary>
        /// <param name="message">Reason of ad failure.</param>
        void FireAdFailedToLoad(string message);

        /// <summary>
        /// Flags the ad opened event.
        /// </summary>
        void FireAdOpened();

        /// <summary>
        /// Flags the ad closing event.
        /// </summary>
        void FireAdClosing();

        /// <summary>
        /// Flags the ad closed event.
        /// </summary>
        void FireAdClosed();

        /// <summary>
        /// Flags the ad left application event.
        /// </summary>
        void FireAdLeftApplication();
    }
}
