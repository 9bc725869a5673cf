/*
 * Popup asking whether to restart. Yes reloads the current scene, and No resumes play. Opening it
 * shows the banner and freezes time; every button restores time before closing, and OnClosedPanel
 * then loads the chosen scene or resumes the level.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RestartPanel : PopupPanel {

	Text levelNoText;

	string nextSceneName;

	void Start(){
		levelNoText = transform.FindChild ("Level_No").FindChild("Text").GetComponent<Text>();
		levelNoText.text = "Level. " + AppManager.currentLevel.levelNo;
	}

	public void OnClickYes(){
		// The current scene is reloaded by name once the close finishes.
		nextSceneName = Application.loadedLevelName;
		AudioManager.PlayClickSound ();
		Time.timeScale = 1f;
		Close ();
	}

	public void OnClickNo(){
		// Null tells OnClosedPanel to resume instead of loading a scene.
		nextSceneName = null;
		AudioManager.PlayClickSound ();
		Time.timeScale = 1f;
		Close ();
	}

	protected override void OnOpenedPanel(){
		base.OnOpenedPanel ();
		AdsManager.instance.ShowDefaultBanner ();
		Time.timeScale = 0f;
	}

	protected override void OnClosedPanel(){
		base.OnClosedPanel ();
		AdsManager.instance.HideDefaultBanner ();
		AudioManager.PlayBGM ();
		if (nextSceneName != null) {
			UILevel ui = GameObject.Find ("UI").GetComponent<UILevel>();
			ui.StartLoadScene (nextSceneName);
		} else {
			LevelManager.instance.OnGameResume ();
		}
	}
}
