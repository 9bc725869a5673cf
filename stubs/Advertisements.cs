// Stand-in for the engine's video ad package: an ad is always ready and always finishes; showing one is a printed line.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady()
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("[VideoAd] shown");
            options.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
