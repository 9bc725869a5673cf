// Stand-in for the share plug-in, compiled with the game like the plug-in's own script: a share is one printed line.
using System;

public static class SocialConnector
{
    public static void Share(string text, string url, string imagePath)
    {
        Console.WriteLine("[Share] " + text + " | " + url + " | " + imagePath);
    }
}
