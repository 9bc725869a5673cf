// Stand-in for the banner ad plug-in's types that src/ lacks; compiled with the game like the plug-in's own scripts. Each effect is one printed line.
using System;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine("[Banner] load");
            AdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            Console.WriteLine("[Banner] show");
        }

        public void Hide()
        {
            Console.WriteLine("[Banner] hide");
        }

        public void Destroy()
        {
            Console.WriteLine("[Banner] destroy");
        }
    }
}
