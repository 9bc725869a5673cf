/*
 * Enumerations for where a banner sits on screen and for the gender value used in ad targeting.
 */
namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents valid ad positions.
    /// </summary>
    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    };

    /// <summary>
    /// Represents gender for targeting ads.
    /// </summary>
    public enum Gender
    {
        Unknown,
        Male,
        Female
    };
}
