/*
 * Shows the level-clear result popup and sends the player on from it. Start finds its labels,
 * images and stars by child name. SetScore stores the score and enables the next-level button only
 * when a next level exists. It has to run before the panel opens, because OnOpenedPanel starts the
 * counting animation from the stored score. Each navigation button records a scene name and closes
 * the panel, and OnClosedPanel loads that scene only if one was set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameClearPanel : PopupPanel
{
	UILevel ui;
	Text levelNoText;
	Button nextLevelButton;
	LevelInfo nextLevel;
	string nextSceneName;
	Image[] starImages;
	Image stepsImage;
	Text stepsText;
	Image newRecordImage;
	
	LevelInfo levelInfo;
	LevelScore levelScore;
	bool isNewRecord;

	void Start ()
	{
		ui = GameObject.Find ("UI").GetComponent<UILevel> ();

		// Level:
		this.levelNoText = transform.FindChild ("Level_No").FindChild ("Text").GetComponent<Text> ();
		levelNoText.text = "Level. " + AppManager.currentLevel.levelNo;
		
		newRecordImage = transform.FindChild ("Image_NewRecord").GetComponent<Image> ();

		Transform stepsTrans = transform.FindChild ("Steps");
		this.stepsImage = stepsTrans.FindChild ("Image_Steps").GetComponent<Image> ();
		this.stepsText = stepsTrans.FindChild ("Text_Steps").GetComponent<Text> ();

		// 星
		Transform starParent = transform.FindChild ("Stars");
		starImages = new Image[starParent.childCount];
		// Collects one Image for each child of Stars, in child order; ShowResult lights them in
		// that order.
		for (int i = 0; i < starParent.childCount; i++) {
			starImages [i] = starParent.GetChild (i).GetComponent<Image> ();
		}
	}

	public void SetScore (LevelInfo levelInfo, LevelScore score, bool isNewRecord)
	{
		this.levelInfo = levelInfo;
		this.levelScore = score;
		this.isNewRecord = isNewRecord;

		nextLevel = AppManager.instance.GetNextLevel ();
		this.nextLevelButton = transform.FindChild ("Button_NextLevel").GetComponent<Button> ();
		this.nextLevelButton.interactable = nextLevel != null;
	}

	public void OnClickShare()
	{
		AudioManager.PlayClickSound ();

		// Always exactly three symbols, filled up to the star count: 2 stars gives ★★☆.
		string starsString = string.Empty;
		for (int i = 1; i <= 3; i++)
		{
			if (i <= levelScore.stars)
			{
				starsString += "★";
			}
			else
			{
				starsString +=  "☆";
			}
		}
		// The "#,0" format groups thousands, so 1234 steps reads "1,234".
		string message = "Level." + levelInfo.levelNo + "[" + starsString + "] cleared in " + levelScore.steps.ToString ("#,0") + " steps!";

		SnsManager.Share (message, SnsManager.screenshotPath);
	}

	public void OnClickSelectLevel()
	{
		AudioManager.PlayClickSound ();

		this.nextSceneName = "SelectLevel";
		this.Close ();
	}
	
	public void OnClickRestart()
	{
		AudioManager.PlayClickSound ();

		this.nextSceneName = "Level";
		this.Close ();
	}
	
	public void OnClickNextLevel()
	{
		AudioManager.PlayClickSound ();

		this.nextSceneName = "Level";
		
		// 次のステージのInfoをアプリに渡す
		AppManager.currentLevel = nextLevel;
		
		this.Close ();
	}
	
	protected override void OnOpenedPanel ()
	{
		base.OnOpenedPanel ();

		AdsManager.instance.ShowDefaultBanner ();
		
		// 結果表示
		StartCoroutine (ShowResult (this.levelScore, this.isNewRecord));
	}

	protected override void OnClosedPanel ()
	{
		base.OnClosedPanel ();

		AdsManager.instance.HideDefaultBanner ();

		AudioManager.PlayBGM ();
		
		// Stays null when the panel closes without one of the navigation buttons, and then no
		// scene is loaded.
		if (this.nextSceneName != null)
		{
			this.ui.StartLoadScene (this.nextSceneName);
		}
	}
	
	private IEnumerator ShowResult (LevelScore score, bool isNewRecord)
	{
		this.stepsImage.gameObject.SetActive (true);
		this.stepsText.gameObject.SetActive (true);
		
		float waitTime = 0.13f;
		// Counts up in about ten ticks whatever the total. For 57 steps the stride is 6, showing
		// 1, 7, ..., 55, and then the exact 57 with its label. With 0 steps the loop does not run.
		int counter = score.steps / 10 + 1;

		for (int i = 1; i <= score.steps; i += counter)
		{
			stepsText.text = i.ToString ("#,0");
			AudioManager.Play2DSound (ui.effects.stepsCountSound);
			yield return new WaitForSeconds (waitTime);
		}
		stepsText.text = score.steps.ToString ("#,0") + " <color=black>Steps</color>";
		
		if (isNewRecord)
		{
			yield return new WaitForSeconds (0.3f);
			newRecordImage.gameObject.SetActive (true);
		}

		// 星
		for (int i = 0; i < starImages.Length; i++)
		{
			// Each star, lit or not, waits 0.45 seconds. Star i is lit when i+1 is within
			// score.stars, and only lit stars play the sound.
			yield return new WaitForSeconds (0.45f);

			if (i + 1 <= score.stars)
			{
				starImages[i].gameObject.SetActive (true);
				AudioManager.Play2DSound (ui.effects.starSound);
			}
			else
			{
				starImages [i].gameObject.SetActive (false);
			}
		}
	}
}
