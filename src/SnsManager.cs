/*
 * Builds share text from a message plus a hashtag of the product name, and passes it to
 * SocialConnector with a store address and an optional image path.
 */
using UnityEngine;

public class SnsManager
{
	public static string URL_DL_ANDROID = "https://play.google.com/store/apps/details?id=jp.dradadex.patanko";
	public static string URL_DL_IOS = "http://blog.example/";
	public static string appImagePath { get { return Application.persistentDataPath + "/patanko.png"; } }
	public static string screenshotPath { get { return Application.persistentDataPath + "/screenshot.png"; } }

	public static void Shot()
	{
		// A bare file name makes Unity write the file under persistentDataPath on mobile, which is
		// the location screenshotPath points to.
		Application.CaptureScreenshot("screenshot.png");
	}

	public static void Share(string message)
	{
		Share(message, null);
	}

	public static void Share(string message, string imagePath)
	{
		string tag = "#" + Application.productName;
		string text;

		if(message != null) {
			text = message + " " + tag;
		} else {
			text = tag;
		}
		
		SocialConnector.Share(text, URL_DL_ANDROID, imagePath);
	}
}
