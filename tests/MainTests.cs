// Jobs J1-J11 (title screen "Main", level select "SelectLevel") and the progress rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PopupPuzzle.LevelGroup;
using static Xunit.Assert;

public class MainTests
{
	/// <summary>
	/// The [0] and [1] suffixes choose between the two page clones that share a name, one per level
	/// group.
	/// </summary>
	const string Pages = "Canvas/LevelGroupPanelContainer", Page0 = Pages + "/LevelGroupPanel(Clone)[0]", Page1 = Pages + "/LevelGroupPanel(Clone)[1]";
	const string Pager = "Canvas/LevelPagerPanel/", Next = "click " + Pager + "Button_Next", Back = "click " + Pager + "Button_Back";

	static string Scene
	{
		get { return Application.loadedLevelName; }
	}

	static bool Active(string path)
	{
		return Host.Find(path).activeSelf;
	}

	static string Name(LevelInfo level)
	{
		// Levels print as group-localLevelNo then "No." with the running level number across
		// groups; null prints "none", which GetNextLevel returns when there is no next level.
		return level == null ? "none" : level.levelGroup + "-" + level.localLevelNo + " No." + level.levelNo;
	}

	static Color[] PagerColors()
	{
		// The two pager dots are read in page order; the dot for the shown page takes
		// activePagerColor and the other is white.
		return Array.ConvertAll(new[] { 0, 1 }, i => Play.Find<Image>(Pager + "Pager/PagerImage(Clone)[" + i + "]").color);
	}

	static void ToSelectLevel(Play play)
	{
		play.Run("tap obj PlayButton/Button", "wait 7");
		Equal("SelectLevel", Scene);
	}

	// Saved progress as PlayerPrefs strings, then a new start of the app.
	static void Seed(Play play, params string[] keysAndValues)
	{
		// Arguments are read in key and value pairs, so an odd count throws on the last key;
		// Restart makes the app read the saved strings again.
		for (int i = 0; i < keysAndValues.Length; i += 2) {
			PlayerPrefs.SetString(keysAndValues[i], keysAndValues[i + 1]);
		}
		PlayerPrefs.Save();
		play.Restart();
	}

	[Fact]
	public void J01_StartTheApp()
	{
		// The frame rate is set to -1 first so that the check for 60 proves start-up sets it.
		Application.targetFrameRate = -1;
		var play = new Play();
		play.Run("wait 1");
		var app = AppManager.instance;
		True(Application.targetFrameRate == 60 && File.Exists(SnsManager.appImagePath));
		Equal("A-1 No.1", Name(AppManager.currentLevel));
		Contains("[Audio] play gameBGM (music)", play.Output);
		Contains("[Banner] load", play.Output);
		// After a failed banner load, one more load happens before level select is reached, so the
		// output holds exactly two "[Banner] load" lines.
		AdsManager.instance.HandleAdFailedToLoad(null, null);
		ToSelectLevel(play);
		Equal(2, play.Output.Split("[Banner] load").Length - 1);
		play.Run("click Canvas/Button_Home", "wait 1");
		// Going back home keeps the same AppManager instance alive.
		True(Scene == "Main" && AppManager.instance == app && app);
		// An app image that is already on disk is kept at start-up and not written over.
		File.WriteAllText(SnsManager.appImagePath, "kept");
		play.Restart();
		Equal("kept", File.ReadAllText(SnsManager.appImagePath));
	}

	[Fact]
	public void J02_TitleAnimation()
	{
		var play = new Play();
		var chara = Play.Find<MeshFilter>("TitleChara");
		var columns = Play.Find<Title>("Title").containers;
		play.Run("wait 1");
		// One second in, every column is animating and shows its first character.
		All(columns, c => True(c.isOpeningOrClosing && c.currentCharId == 0 && c.chars[0].gameObject.activeSelf));
		// The Animator's parameters are read through reflection from a private dictionary in which
		// the flag reads 1.
		var pointer = typeof(Animator).GetField("parameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Play.Find<Animator>("Canvas/Pointer"));
		Equal(1f, ((Dictionary<string, float>)pointer)["IsHopping"]);
		True(chara.mesh.vertices[2].y < 0.9f && chara.mesh.vertices[2].z < -0.5f);
		play.Run("wait 5");
		All(columns, c => NotEqual(0, c.currentCharId));
		play.Run("wait 11");
		// After 17 s each column has stopped, and only its first character is active.
		All(columns, c => False(c.isOpeningOrClosing || c.currentCharId != 0));
		All(columns, c => Equal(new[] { true, false, false, false }, Array.ConvertAll(c.chars, ch => ch.gameObject.activeSelf)));
	}

	[Fact]
	public void J03_GoToLevelSelect()
	{
		var play = new Play();
		var button = Host.Find("PlayButton/Button").transform;
		float buttonY = button.position.y;
		play.Run("tap obj PlayButton/Button", "wait 3");
		// Three seconds after the tap the player is at x 2.5 and the button has dropped by more
		// than 0.1; the scene changes only after the smoke and the banner show.
		Equal(2.5f, Host.Find("Player").transform.position.x, 2);
		True(button.position.y < buttonY - 0.1f);
		play.Run("wait 2");
		True(Active("Smoke(Clone)") && Scene == "Main");
		Contains("[Banner] show", play.Run("wait 2"));
		Equal("SelectLevel", Scene);
	}

	[Fact]
	public void J04_Settings()
	{
		const string settings = "click Canvas/Button_Settings", music = "Canvas/SettingsPanel/Button_Music", sounds = "Canvas/SettingsPanel/Button_Sounds";
		var play = new Play();
		play.Run(settings, "wait 1");
		True(Active("Canvas/SettingsPanel"));
		// Turning music off pauses the BGM; once sounds are off, closing the panel plays no click.
		Contains("[Audio] pause gameBGM", play.Run("click " + music, "click " + sounds));
		True(Active(music + "/Image_Off") && Active(sounds + "/Image_Off"));
		DoesNotContain("[Audio] play click", play.Run(settings, "wait 1"));
		False(Active("Canvas/SettingsPanel"));
		int from = play.Output.Length;
		// Only output written after the restart is checked, so the music setting is shown to
		// survive a restart.
		play.Restart();
		DoesNotContain("gameBGM", play.Output.Substring(from));
		play.Run(settings, "wait 1");
		True(Active(music + "/Image_Off") && Active(sounds + "/Image_Off"));
		Contains("[Audio] play gameBGM (music)", play.Run("click " + music));
		False(Active(music + "/Image_Off"));
	}

	[Fact]
	public void J05_Credits()
	{
		const string click = "click Canvas/CreditsPanel/Button_";
		var play = new Play();
		play.Run("click Canvas/Button_Credits", "wait 1");
		string output = play.Run(click + "MusicURL", click + "SoundsURL", click + "AppURL");
		foreach (var url in new[] { "http://www.hmix.net/", "http://pocket-se.info/", "http://app-blog.example/" }) {
			Contains("[OpenURL] " + url, output);
		}
		play.Run(click + "Close", "wait 1");
		False(Active("Canvas/CreditsPanel"));
		play.Run("click Canvas/Button_Credits", "wait 1");
		True(Active("Canvas/CreditsPanel"));
		// A tap at (10, 10), away from the panel, also closes it.
		play.Run("tap at 10 10", "wait 1");
		False(Active("Canvas/CreditsPanel"));
	}

	[Fact]
	public void J06_ShareTheApp()
	{
		var play = new Play();
		// The share text joins the tag, the Android download link and the image path with " | ".
		string expected = "[Share] #Puzzle | " + SnsManager.URL_DL_ANDROID + " | " + SnsManager.appImagePath;
		Contains(expected, play.Run("click Canvas/Button_Share"));
	}

	[Fact]
	public void J07_Exit()
	{
		var play = new Play();
		play.Run("key escape", "wait 1");
		True(Active("Canvas/ExitPanel"));
		play.Run("click Canvas/ExitPanel/Button_No", "wait 1");
		// No closes the panel without quitting; Yes quits and also destroys the banner.
		False(Active("Canvas/ExitPanel") || play.Output.Contains("[Quit]"));
		string output = play.Run("key escape", "wait 1", "click Canvas/ExitPanel/Button_Yes");
		Contains("[Quit]", output);
		Contains("[Banner] destroy", output);
	}

	[Fact]
	public void J08_ShowProgress()
	{
		const string played = Page0 + "/Grid/Level_0/Unlocked(Clone)/";
		var play = new Play();
		// Saved progress gives level 1 six steps and two stars, locks level 3 and records three
		// plays of level 2.
		Seed(play, "LevelScore.Steps.A", "6,0,0", "LevelScore.Stars.A", "2,0,0", "Locked.A", "0,0,1", "PlayNums.A", "1,3,0");
		ToSelectLevel(play);
		Equal(2, Host.Find(Pages).transform.childCount);
		Equal("5 6", Play.Find<Text>(Page1 + "/Grid/Level_1/LevelNo").text + " " + Play.Find<Text>(played + "Steps/Text_Steps").text);
		// Two of three stars show at full alpha and the missing one at 0.3.
		Equal(new[] { 1f, 1f, 0.3f }, Array.ConvertAll(new[] { 0, 1, 2 }, i => Play.Find<Image>(played + "Stars/Star_" + i).color.a));
		// Level 3 is locked but shows Unlockable, because the level before it has been played
		// three times.
		True(Active(Page0 + "/Grid/Level_1/Unlocked(Clone)") && Active(Page0 + "/Grid/Level_2/Unlockable(Clone)"));
		// Label "5" is the running number of group B's second level; the badge stays hidden
		// because not every level has stars.
		True(Active(Page1 + "/Grid/Level_0/Locked(Clone)") && !Active(Page0 + "/Image_Badge"));
		True(Active(Page0) && !Active(Page1) && !PagerColors()[0].Equals(Color.white) && PagerColors()[1].Equals(Color.white));
	}

	[Fact]
	public void J09_TurnPages()
	{
		var play = new Play();
		ToSelectLevel(play);
		var pager = Play.Find<LevelPagerPanel>(Pager);
		play.Run(Back, "wait 1");
		Equal(A, pager.currentGroup);
		play.Run(Next, "wait 1", Next, "wait 1");
		// Back on the first page and Next on the last page keep the current page, so two Nexts
		// still end on group B, with its page at local zero.
		True(pager.currentGroup == B && Active(Page1) && !Active(Page0));
		Equal(Vector3.zero, Host.Find(Page1).transform.localPosition);
		Equal(new[] { Color.white, pager.activePagerColor }, PagerColors());
		play.Run(Back, "wait 1");
		True(pager.currentGroup == A && Active(Page0) && !Active(Page1));
	}

	[Fact]
	public void J10_PickALevel()
	{
		var play = new Play();
		Seed(play, "Locked.B", "0,1");
		ToSelectLevel(play);
		// A click on a locked level only logs that the button is not interactable, and the scene
		// stays on level select.
		Contains("not interactable", play.Run("click " + Page0 + "/Grid/Level_1", "wait 1"));
		Equal("SelectLevel", Scene);
		play.Run("click Canvas/Button_Home", "wait 1");
		Equal("Main", Scene);
		ToSelectLevel(play);
		play.Run("key escape", "wait 1");
		Equal("Main", Scene);
		ToSelectLevel(play);
		// The level click comes before the Home click, and the Level scene is what gets loaded.
		play.Run(Next, "wait 1", "click " + Page1 + "/Grid/Level_0", "click Canvas/Button_Home", "wait 1");
		Equal("Level", Scene);
		// Numbering runs on from group A's three levels, so B-1 is No.4.
		Equal("B-1 No.4", Name(AppManager.currentLevel));
	}

	[Fact]
	public void J11_UnlockByVideo()
	{
		const string button = Page0 + "/Grid/Level_1", unlock = button + "/Unlockable(Clone)/Button_Unlock";
		var play = new Play();
		Seed(play, "PlayNums.A", "3,0,0");
		ToSelectLevel(play);
		// Level 2 is locked, but one level 1 play short of... no: it shows an unlock button
		// because level 1 has been played three times.
		False(Play.Find<Button>(button).interactable);
		play.Run("click " + unlock, "wait 1");
		True(Active("Canvas/UnlockPanel"));
		play.Run("click Canvas/UnlockPanel/Button_No", "wait 1");
		// Answering No leaves the panel closed, shows no video ad and keeps the level locked.
		False(Active("Canvas/UnlockPanel") || play.Output.Contains("[VideoAd]") || !SettingsManager.isLockedLevel[0][1]);
		var key = Host.Find(unlock + "/Image_Key").transform;
		// The key image is moved away so the next check shows that unlocking puts it back at zero.
		key.localPosition = new Vector3(40f, 30f, 0f);
		Contains("[VideoAd] shown", play.Run("click " + unlock, "wait 1", "click Canvas/UnlockPanel/Button_OK", "wait 1.5"));
		Equal(Vector3.zero, key.localPosition);
		// Only the second entry is cleared in the saved lock string, and the button turns Unlocked
		// and interactable two seconds later.
		Equal("0,0,1", PlayerPrefs.GetString("Locked.A"));
		play.Run("wait 2");
		True(Active(button + "/Unlocked(Clone)") && Play.Find<Button>(button).interactable);
	}

	// Each level of a group as steps/stars/locked/plays.
	static string Progress(int group)
	{
		// Each level is written steps/stars/locked/plays, with locked as 1 or 0, and levels are
		// separated by spaces.
		var levels = Array.ConvertAll(SettingsManager.levelScores[group], score => score.steps + "/" + score.stars);
		for (int i = 0; i < levels.Length; i++) {
			levels[i] += "/" + (SettingsManager.isLockedLevel[group][i] ? 1 : 0) + "/" + SettingsManager.playNums[group][i];
		}
		return string.Join(" ", levels);
	}

	// Saved progress is read back after a restart; short lists and entries that are not numbers keep the defaults.
	[Fact]
	public void SavedProgressIsLoaded()
	{
		var play = new Play();
		SettingsManager.SetLevelScore(new LevelInfo(A, 1, 1), new LevelScore(7, 3));
		SettingsManager.UnlockLevel(new LevelInfo(A, 2, 2));
		SettingsManager.UpdatePlayNums(new LevelInfo(B, 5, 2));
		SettingsManager.UpdatePlayNums(new LevelInfo(B, 5, 2));
		play.Restart();
		// SetLevelScore also counts a play, hence the 1 on A-1, and the two UpdatePlayNums calls
		// give B-2 two plays; by default only A-1 is unlocked.
		Equal("7/3/0/1 0/0/0/0 0/0/1/0 | 0/0/1/0 0/0/1/2", Progress(0) + " | " + Progress(1));
		// Short or bad entries keep their defaults: plays "4" sets only A-1, "0,x" leaves level 2
		// locked even though it was saved unlocked, and "9,,abc" sets only the first steps value.
		Seed(play, "PlayNums.A", "4", "Locked.A", "0,x", "LevelScore.Steps.A", "9,,abc", "LevelScore.Stars.A", "2");
		Equal("9/2/0/4 0/0/1/0 0/0/1/0", Progress(0));
	}

	// Steps replaced when none stored or lower, stars only rise, the result reports a steps change.
	[Fact]
	public void SetLevelScoreKeepsTheBest()
	{
		new Play();
		// Each call also adds a play to A-1, so the last field counts 1 to 4.
		Func<int, int, string> set = (steps, stars) => SettingsManager.SetLevelScore(new LevelInfo(A, 1, 1), new LevelScore(steps, stars)) + " " + Progress(0).Split(' ')[0];
		// Traced: 12 is stored since none existed (True); 10 is lower and replaces it (True) while
		// the stars stay at 2; 14 is higher and kept out (False) while the stars rise to 3; an
		// equal 10 gives False.
		Equal("True 12/2/0/1", set(12, 2));
		Equal("True 10/2/0/2", set(10, 1));
		Equal("False 10/3/0/3", set(14, 3));
		Equal("False 10/3/0/4", set(10, 3));
		Equal("10,0,0 3,0,0", PlayerPrefs.GetString("LevelScore.Steps.A") + " " + PlayerPrefs.GetString("LevelScore.Stars.A"));
	}

	// Start level with all / only the first group achieved; next level in a group, after its last (achieved or not), after the last group.
	[Fact]
	public void StartAndNextLevel()
	{
		var play = new Play();
		// With every level starred, or only group A, the app starts at B-1.
		Seed(play, "LevelScore.Stars.A", "3,1,2", "LevelScore.Stars.B", "2,3");
		Equal("B-1 No.4", Name(AppManager.currentLevel));
		Seed(play, "LevelScore.Stars.B", "2,0");
		Equal("B-1 No.4", Name(AppManager.currentLevel));
		Seed(play, "LevelScore.Stars.A", "0,0,0", "LevelScore.Stars.B", "0,0");
		var app = AppManager.instance;
		Equal("A-3 No.3", Name(app.GetNextLevel(new LevelInfo(A, 2, 2))));
		// After A's last level, GetNextLevel gives none until every level of A has at least one
		// star, and then it gives B-1.
		Equal("none", Name(app.GetNextLevel(new LevelInfo(A, 3, 3))));
		foreach (var s in SettingsManager.levelScores[0]) {
			s.stars = 1;
		}
		Equal("B-1 No.4", Name(app.GetNextLevel(new LevelInfo(A, 3, 3))));
		SettingsManager.levelScores[1][0].stars = SettingsManager.levelScores[1][1].stars = 2;
		// After the last group it gives none even when every level there has stars.
		Equal("none", Name(app.GetNextLevel(new LevelInfo(B, 5, 2))));
	}

	// Three stars up to 1.1 x baseSteps, two up to 1.3 x, else one.
	[Fact]
	public void StarsAgainstBaseSteps()
	{
		var level = new LevelInfo(A, 1, 1);
		level.SetBaseStep(10);
		// With base 10, the limits are 11 for three stars and 13 for two: 9 and 11 give 3, 12 and
		// 13 give 2, and 14 gives 1.
		Equal(new[] { 3, 3, 2, 2, 1 }, Array.ConvertAll(new[] { 9, 11, 12, 13, 14 }, level.GetStars));
	}

	// A new page for group A (3 levels) made from these locks, play counts and stars.
	static Transform GroupPanel(bool[] locked, int[] plays, int[] stars)
	{
		// Group 0's arrays are overwritten before CreateGroupPanel reads them; the prefab comes
		// from the select scene, so that scene must already be loaded.
		SettingsManager.isLockedLevel[0] = locked;
		SettingsManager.playNums[0] = plays;
		SettingsManager.levelScores[0] = Array.ConvertAll(stars, s => new LevelScore(9, s));
		var prefab = Play.Find<LevelGroupPanelContainer>(Pages).levelGroupPanelPrefab;
		var panel = (LevelGroupPanel)UnityEngine.Object.Instantiate(prefab);
		panel.CreateGroupPanel(AppManager.instance.levelGroups[0]);
		return panel.transform;
	}

	static string Looks(bool[] locked, int[] plays)
	{
		string looks = "";
		foreach (Transform button in GroupPanel(locked, plays, new int[3]).FindChild("Grid")) {
			// Child 1 of each button is its state object, and "+" or "-" marks whether the button
			// is interactable.
			looks += button.GetChild(1).name.Replace("(Clone)", "") + (button.GetComponent<Button>().interactable ? "+ " : "- ");
		}
		return looks.Trim();
	}

	static string Badge(params int[] stars)
	{
		var badge = GroupPanel(new bool[3], new int[3], stars).FindChild("Image_Badge");
		return badge.gameObject.activeSelf ? badge.GetComponent<Image>().sprite.name : "none";
	}

	// Each level button's look from the locks and the previous level's plays; the badge from the stars.
	[Fact]
	public void GroupPanelLooksAndBadge()
	{
		ToSelectLevel(new Play());
		// A locked level looks Unlockable when the level before it has at least 3 plays, like the
		// 3 here, and Locked with 2; in the third case level 3 stays Locked because level 2 is
		// itself locked.
		Equal("Unlocked+ Unlocked+ Unlockable-", Looks(new[] { false, false, true }, new[] { 0, 3, 0 }));
		Equal("Unlocked+ Unlocked+ Locked-", Looks(new[] { false, false, true }, new[] { 5, 2, 0 }));
		Equal("Unlocked+ Unlockable- Locked-", Looks(new[] { false, true, true }, new[] { 3, 3, 3 }));
		// The lowest star count picks the badge: 3 gives gold, 2 silver, 1 bronze, and any 0 hides
		// the badge.
		Equal("BadgeGold BadgeSilver BadgeBronze none", Badge(3, 3, 3) + " " + Badge(3, 3, 1) + " " + Badge(3, 2, 1) + " " + Badge(3, 3, 0));
	}
}
