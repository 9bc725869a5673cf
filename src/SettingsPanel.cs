/*
 * Popup with music and sound toggles. Start finds both child buttons and shows each Off image
 * while its SettingsManager flag is off; each click plays the click sound, flips the flag and
 * refreshes the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : PopupPanel {

	/// <summary>
	/// Pairs a toggle button with its child Image_Off, which is visible while that setting is off.
	/// </summary>
	public class SettingItem
	{
		public SlideButton slideButton;
		public Image offImage;

		public SettingItem(GameObject itemButton)
		{
			slideButton = itemButton.GetComponent<SlideButton>();
			offImage = itemButton.transform.FindChild ("Image_Off").gameObject.GetComponent<Image> ();
		}
	}

	SettingItem music;
	SettingItem sounds;

	void Start ()
	{
		music = new SettingItem (transform.FindChild ("Button_Music").gameObject);
		sounds = new SettingItem (transform.FindChild ("Button_Sounds").gameObject);
		music.offImage.gameObject.SetActive (!SettingsManager.isMusicOn);
		sounds.offImage.gameObject.SetActive (!SettingsManager.isSoundsOn);
	}
	
	/// <summary>
	/// The flag is read after SwitchMusic, so the image and playback follow the new state: on
	/// resumes the background music, off pauses it.
	/// </summary>
	public void OnClickMusic()
	{
		AudioManager.PlayClickSound ();
		SettingsManager.SwitchMusic ();
		music.offImage.gameObject.SetActive (!SettingsManager.isMusicOn);

		if (SettingsManager.isMusicOn) {
			AudioManager.PlayBGM ();
		} else {
			AudioManager.Pause ();
		}
	}

	public void OnClickSound()
	{
		AudioManager.PlayClickSound ();
		SettingsManager.SwitchSounds ();
		sounds.offImage.gameObject.SetActive (!SettingsManager.isSoundsOn);
	}

}
