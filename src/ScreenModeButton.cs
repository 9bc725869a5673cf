using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScreenModeButton : MonoBehaviour {

	public Sprite viewMode;

	public Sprite playMode;

	Image image;

	void Awake(){
		image = transform.FindChild ("Image").GetComponent <Image>();
	}

	public void SetViewMode(PopupPuzzle.ScreenMode screenMode){
		if (screenMode == PopupPuzzle.ScreenMode.View) {
			image.sprite = this.viewMode;
		} else {
			image.sprite = this.playMode;
		}
	}
	
}
