/*
 * Pause popup. Opening it shows the banner and freezes the game by setting timeScale to 0. Each
 * exit button records a target scene, restores timeScale to 1 and closes. When the close finishes,
 * OnClosedPanel either loads the recorded scene through UILevel or resumes the level. The music
 * and sound toggles flip the settings and show the "off" image while the setting is disabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PausePanel : PopupPanel {

	Text levelNoText;

	GameObject musicOff;

	GameObject soundsOff;

	string nextSceneName;

	void Start(){
		// Depends on the child paths Level_No/Text, Button_Music/Image_Off and
		// Button_Sounds/Image_Off existing under this panel.
		levelNoText = transform.FindChild ("Level_No").FindChild("Text").GetComponent<Text>();
		levelNoText.text = "Level. " + AppManager.currentLevel.levelNo;
		musicOff = transform.FindChild ("Button_Music").FindChild ("Image_Off").gameObject;
		musicOff.SetActive (!SettingsManager.isMusicOn);
		soundsOff = transform.FindChild ("Button_Sounds").FindChild ("Image_Off").gameObject;
		soundsOff.SetActive (!SettingsManager.isSoundsOn);
	}

	public void OnClickClose(){
		OnClickResume ();
	}

	public void OnClickSelectLevel(){
		nextSceneName = "SelectLevel";
		AudioManager.PlayClickSound ();
		Time.timeScale = 1f;
		Close ();
	}

	public void OnClickRestart(){
		// Restarting means reloading the current scene by its own name.
		nextSceneName = Application.loadedLevelName;
		AudioManager.PlayClickSound ();
		Time.timeScale = 1f;
		Close ();
	}

	public void OnClickResume(){
		// Null means no scene change, so the close finishes by resuming the level.
		nextSceneName = null;
		AudioManager.PlayClickSound ();
		Time.timeScale = 1f;
		Close ();
	}

	public void OnClickMusic(){
		AudioManager.PlayClickSound ();
		SettingsManager.SwitchMusic ();
		musicOff.SetActive (!SettingsManager.isMusicOn);
	}

	public void OnClickSounds(){
		AudioManager.PlayClickSound ();
		SettingsManager.SwitchSounds ();
		soundsOff.SetActive (!SettingsManager.isSoundsOn);
	}

	protected override void OnOpenedPanel(){
		base.OnOpenedPanel ();
		// Time is frozen only after the open completes, and every button restores it before Close.
		AdsManager.instance.ShowDefaultBanner ();
		Time.timeScale = 0f;
	}

	protected override void OnClosedPanel(){
		base.OnClosedPanel ();
		AdsManager.instance.HideDefaultBanner ();
		AudioManager.PlayBGM ();
		// A scene name was chosen, so that scene is loaded; otherwise gameplay resumes in place.
		if (nextSceneName != null) {
			UILevel ui = GameObject.Find ("UI").GetComponent<UILevel>();
			ui.StartLoadScene (nextSceneName);
		} else {
			LevelManager.instance.OnGameResume ();
		}
	}
}
