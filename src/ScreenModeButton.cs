/*
 * Switches the screen between Play and View modes, starting in Play. Each click flips the stored
 * mode, swaps the icon and tells the main camera's CameraController.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScreenModeButton : MonoBehaviour {

	public Sprite viewMode;

	public Sprite playMode;

	Image image;

	PopupPuzzle.ScreenMode screenMode = PopupPuzzle.ScreenMode.Play;

	void Awake(){
		image = transform.FindChild ("Image").GetComponent <Image>();
	}

	/// <summary>
	/// Only changes the sprite; the stored screenMode that OnClick toggles stays as it was.
	/// </summary>
	public void SetViewMode(PopupPuzzle.ScreenMode screenMode){
		if (screenMode == PopupPuzzle.ScreenMode.View) {
			image.sprite = this.viewMode;
		} else {
			image.sprite = this.playMode;
		}
	}

	public void OnClick(){
		screenMode = (screenMode == PopupPuzzle.ScreenMode.Play) ? PopupPuzzle.ScreenMode.View : PopupPuzzle.ScreenMode.Play;
		SetViewMode (screenMode);
		Camera.main.GetComponent<CameraController> ().OnChangeScreenMode (screenMode);
	}
	
}
