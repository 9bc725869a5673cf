/*
 * Popup panel whose button handlers each play the click sound first, then either open one of three
 * fixed external web pages or close the panel.
 */
using UnityEngine;

public class CreditsPanel : PopupPanel {
	
	string musicUrl = "http://www.hmix.net/";
	string soundsUrl = "http://pocket-se.info/";
	string appUrl = "http://app-blog.example/";

	public void OnClickMusicURL() {
		AudioManager.PlayClickSound();
		Application.OpenURL (musicUrl);
	}

	public void OnClickSoundsURL() {
		AudioManager.PlayClickSound();
		Application.OpenURL (soundsUrl);
	}

	public void OnClickApplicationURL() {
		AudioManager.PlayClickSound();
		Application.OpenURL (appUrl);
	}

	public void OnClickClose()
	{
		AudioManager.PlayClickSound();
		Close();
	}
}
