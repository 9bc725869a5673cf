// Jobs J18-J22 and J24 in the "Level" scene, and the rules under them (enemies on routes, panel turns, play counts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PopupPuzzle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelFlowTests
{
	const string Clear = "Canvas/GameClearPanel/";

	/// <summary>
	/// Reads the static instance on each use, so after a scene reload it gives the new
	/// LevelManager; tests keep the old one in a local and compare with NotSame to prove a reload.
	/// </summary>
	static LevelManager Manager { get { return LevelManager.instance; } }
	static UILevel Ui { get { return Play.Find<UILevel>("UI"); } }
	static Enemy E(int i) { return Manager.enemies[i]; }

	// A fresh app with the given locks saved ("Locked.A" / "Locked.B"), at level select.
	static Play Start(string lockedA = null, string lockedB = null)
	{
		var play = new Play();
		// Both keys are written only when some lock is given, and the group left out gets its
		// default string; the app is restarted after the save so it starts with these locks.
		if (lockedA != null || lockedB != null) {
			PlayerPrefs.SetString("Locked.A", lockedA ?? "0,1,1");
			PlayerPrefs.SetString("Locked.B", lockedB ?? "1,1");
			PlayerPrefs.Save();
			play.Restart();
		}
		// Every test starts from level select, and the assert stops a test early if the title's
		// Play button did not lead there.
		play.Run("wait 1", "tap obj PlayButton/Button", "wait 8");
		Assert.Equal("SelectLevel", Application.loadedLevelName);
		return play;
	}

	// From level select: page to group B if asked, click the level's button, wait until Playing.
	static void Enter(Play play, bool nextPage, int level)
	{
		if (nextPage) {
			play.Run("click Canvas/LevelPagerPanel/Button_Next", "wait 2");
		}
		// Button names count from zero within the shown group, so level 1 is Level_0 and level 2
		// on the group B page is Level_1 (which the last-level test sees as levelNo 5).
		play.Run("click Canvas/LevelGroupPanelContainer/LevelGroupPanel(Clone)/Grid/Level_" + (level - 1), "wait 6");
		Assert.Equal(GameState.Playing, LevelManager.gameState);
	}

	static void WaitUntil(Play play, Func<bool> done)
	{
		// Polls in 0.05 s steps at most 400 times, about 20 s of play, then checks once more so
		// that a timeout fails the test instead of falling through.
		for (int i = 0; i < 400 && !done(); i++) {
			play.Run("wait 0.05");
		}
		Assert.True(done());
	}

	static float Param(Animator animator, string name)
	{
		// Reads the Animator's private parameter dictionary by reflection; a name never set gives
		// 0, so a 1 proves the parameter was set.
		var values = (Dictionary<string, float>)typeof(Animator).GetField("parameters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animator);
		return values.TryGetValue(name, out var v) ? v : 0f;
	}

	static bool Active(string path)
	{
		return Host.Find(path).activeInHierarchy;
	}

	[Fact]
	public void J18_Enemies()
	{
		var play = Start(null, "0,1");
		Enter(play, true, 1);
		var cols = new List<int>();
		// Samples E(1)'s column every 0.5 s for 14 s and keeps a column only when it changes, so
		// consecutive entries always differ.
		for (int i = 0; i < 28; i++) {
			play.Run("wait 0.5");
			int col = E(1).currentBlock.localCell.col;
			if (cols.Count == 0 || cols[cols.Count - 1] != col) {
				cols.Add(col);
			}
		}
		// A turn is an inner index whose step in and step out have opposite signs: for
		// 0,1,2,3,2,1,0 only index 3 gives (1)*(-1) < 0. Two turns plus reaching columns 0 and 3
		// mean the enemy patrols the whole row both ways. If it never moves, cols has one entry
		// and Range gets a count of -1 and throws.
		int turns = Enumerable.Range(1, cols.Count - 2).Count(i => (cols[i] - cols[i - 1]) * (cols[i + 1] - cols[i]) < 0);
		Assert.True(turns >= 2 && cols.Min() == 0 && cols.Max() == 3, string.Join(",", cols));
		// E1 stands on the only way into row 1: no route, no step.
		Assert.Equal(new[] { 1, 0 }, new[] { E(0).currentBlock.localCell.row, E(0).currentBlock.localCell.col });
		play.Run("tap block 0 0 1 3", "wait 2");
		Assert.Equal(0, Manager.player.steps);
		// Reaching the goal by the other route clears the level even with E(0) still in place.
		play.Run("tap block 0 0 0 3", "wait 8", "tap block 1 1 0 3", "wait 8");
		Assert.Equal(GameState.GameClear, LevelManager.gameState);
		// After the clear the enemy must stay put for 3 s, and every enemy's IsLose parameter must
		// be 1.
		var at = E(0).transform.position;
		play.Run("wait 3");
		Assert.Equal(at, E(0).transform.position);
		Assert.All(Manager.enemies, e => Assert.Equal(1f, Param(e.GetComponent<Animator>(), "IsLose")));
	}

	[Fact]
	public void J19_ClearALevel()
	{
		var play = Start();
		Enter(play, false, 1);
		// The clear writes a screenshot into the data folder and logs it before the panel is
		// checked.
		var output = play.Run("tap block 0 0 0 2", "wait 2", "tap panel 1 upper", "wait 4", "tap block 1 1 0 2", "wait 11");
		Assert.Contains("[Screenshot]", output);
		Assert.True(File.Exists(Path.Combine(play.dataDir, "screenshot.png")));
		// Each group key keeps one comma-separated entry per level; level 1 scores 5 steps and 3
		// stars. Level 2's lock flag going from 1 to 0 shows that 1 marks a locked level.
		Assert.Equal("5,0,0", PlayerPrefs.GetString("LevelScore.Steps.A"));
		Assert.Equal("3,0,0", PlayerPrefs.GetString("LevelScore.Stars.A"));
		Assert.Equal("0,0,1", PlayerPrefs.GetString("Locked.A"));
		Assert.Equal("5 <color=black>Steps</color>", Play.Find<Text>(Clear + "Steps/Text_Steps").text);
		Assert.True(Active(Clear + "Image_NewRecord") && Active(Clear + "Stars/Star_0") && Active(Clear + "Stars/Star_2"));
		Assert.True(Play.Find<Button>(Clear + "Button_NextLevel").interactable);
		output = play.Run("click " + Clear + "Button_Share");
		// The share line carries level number, stars, steps and the screenshot path, separated by
		// " | ".
		Assert.Contains("[Share] Level.1[★★★] cleared in 5 steps! #Puzzle | ", output);
		Assert.Contains(" | " + play.dataDir + "/screenshot.png", output);
		play.Run("click " + Clear + "Button_NextLevel", "wait 8");
		Assert.Equal("Level", Application.loadedLevelName);
		Assert.Equal(2, AppManager.currentLevel.levelNo);
		Assert.Equal(GameState.Playing, LevelManager.gameState);
	}

	// The last level: Next is off; Restart reloads it; the same steps again are no new record; Select level leaves.
	[Fact]
	public void LastLevelClear_RestartAndSelectLevel_BestKept()
	{
		// "1,0" opens only group B's second level, the last one, so Next must be off.
		var play = Start(null, "1,0");
		Enter(play, true, 2);
		play.Run("tap block 1 0 0 2", "wait 11");
		Assert.False(Play.Find<Button>(Clear + "Button_NextLevel").interactable);
		Assert.True(Active(Clear + "Image_NewRecord"));
		// Clearing again with the same taps ties the best, so the record image stays hidden; both
		// clears add to the play count, giving "0,2".
		play.Run("click " + Clear + "Button_Restart", "wait 7", "tap block 1 0 0 2", "wait 11");
		Assert.Equal(5, AppManager.currentLevel.levelNo);
		Assert.Equal(GameState.GameClear, LevelManager.gameState);
		Assert.False(Active(Clear + "Image_NewRecord"));
		Assert.Equal("0,2", PlayerPrefs.GetString("PlayNums.B"));
		play.Run("click " + Clear + "Button_SelectLevel", "wait 3");
		Assert.Equal("SelectLevel", Application.loadedLevelName);
	}

	[Fact]
	public void J20_Pause()
	{
		var play = Start();
		Enter(play, false, 1);
		const string Pause = "Canvas/PausePanel/";
		// Pausing logs a banner and freezes time: timeScale is 0 and Time.time does not move
		// during a 1 s wait.
		Assert.Contains("[Banner] show", play.Run("click Canvas/Button_Pause", "wait 1"));
		Assert.Equal(GameState.Pause, LevelManager.gameState);
		Assert.Equal(0f, Time.timeScale);
		float time = Time.time;
		play.Run("wait 1");
		Assert.Equal(time, Time.time);
		// Both toggles turn off, save 0 to prefs and show their Off images.
		play.Run("click " + Pause + "Button_Music", "click " + Pause + "Button_Sounds");
		Assert.False(SettingsManager.isMusicOn || SettingsManager.isSoundsOn);
		Assert.Equal(0, PlayerPrefs.GetInt("IsMusicOn") + PlayerPrefs.GetInt("IsSoundsOn"));
		Assert.True(Active(Pause + "Button_Music/Image_Off") && Active(Pause + "Button_Sounds/Image_Off"));
		Assert.Contains("[Banner] hide", play.Run("click " + Pause + "Button_Resume", "wait 1"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(GameState.Playing, LevelManager.gameState);
		var manager = Manager;
		// Restart from the pause panel reloads the scene, so Manager must now be a different
		// LevelManager.
		play.Run("click Canvas/Button_Pause", "wait 1", "click " + Pause + "Button_Restart", "wait 1");
		Assert.Equal("Level", Application.loadedLevelName);
		Assert.NotSame(manager, Manager);
		// The 6 s wait matches Enter's, letting the reloaded level reach Playing before it is
		// paused again.
		play.Run("wait 6", "click Canvas/Button_Pause", "wait 1", "click " + Pause + "Button_SelectLevel", "wait 2");
		Assert.Equal("SelectLevel", Application.loadedLevelName);
	}

	[Fact]
	public void J21_RestartPopup()
	{
		var play = Start();
		Enter(play, false, 1);
		// Two steps are taken first so that answering No can be shown to keep them.
		play.Run("tap block 0 0 0 2", "wait 2", "click Canvas/Button_Restart", "wait 1");
		Assert.True(Active("Canvas/RestartPanel"));
		Assert.Equal(0f, Time.timeScale);
		play.Run("click Canvas/RestartPanel/Button_No", "wait 1");
		Assert.False(Active("Canvas/RestartPanel"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(GameState.Playing, LevelManager.gameState);
		Assert.Equal(2, Manager.player.steps);
		var manager = Manager;
		// Answering Yes reloads the level: the new manager starts at 0 steps with the player back
		// in column 0.
		play.Run("click Canvas/Button_Restart", "wait 1", "click Canvas/RestartPanel/Button_Yes", "wait 7");
		Assert.NotSame(manager, Manager);
		Assert.Equal(GameState.Playing, LevelManager.gameState);
		Assert.Equal(0, Manager.player.steps);
		Assert.Equal(0, Manager.player.currentBlock.localCell.col);
	}

	[Fact]
	public void J22_Camera()
	{
		var play = Start();
		Enter(play, false, 1);
		var camera = Camera.main.transform;
		// Maps eulerAngles.y from 0..360 to -180..180 so a turn to the right reads negative; for
		// example 325 becomes -35.
		Func<float> yaw = () => camera.eulerAngles.y > 180f ? camera.eulerAngles.y - 360f : camera.eulerAngles.y;
		play.Run("press Canvas/Button_CameraRight", "wait 3");
		// Holding for 3 s turns about 35 degrees and stops there; releasing brings the camera back
		// to 0 within 3 s.
		Assert.InRange(yaw(), -35.5f, -34f);
		play.Run("release Canvas/Button_CameraRight", "wait 3");
		Assert.InRange(yaw(), -0.5f, 0.5f);
		play.Run("press Canvas/Button_CameraLeft", "wait 3", "release Canvas/Button_CameraLeft");
		Assert.InRange(yaw(), 34f, 35.5f);
		// Returning alone is slow (about 2 degrees left after 1 s); the View mode lands on the overview.
		play.Run("click Canvas/ScreenModeButton", "wait 1.05");
		Assert.InRange(yaw(), -0.01f, 0.01f);
		// Compares the pitch with 40 to two decimal places.
		Assert.Equal(40f, camera.eulerAngles.x, 2);
		Assert.Equal("ViewMode", Play.Find<Image>("Canvas/ScreenModeButton/Image").sprite.name);
		play.Run("click Canvas/ScreenModeButton");
		Assert.Equal("PlayMode", Play.Find<Image>("Canvas/ScreenModeButton/Image").sprite.name);
	}

	[Fact]
	public void J24_LeaveALevel()
	{
		var play = Start("0,0,1");
		Enter(play, false, 2);
		// Eight steps over 12 s pass both limits, so leaving with Escape counts one play for level
		// 2 of group A.
		play.Run("tap block 1 0 1 3", "wait 12");
		Assert.Equal(8, Manager.player.steps);
		play.Run("key escape", "wait 2");
		Assert.Equal("SelectLevel", Application.loadedLevelName);
		Assert.Equal("0,1,0", PlayerPrefs.GetString("PlayNums.A"));
	}

	// No play counted after <= 5 steps, after <= 10 s, or again after the clear (which counted one).
	[Fact]
	public void LeavingCountsAPlayOnlyAfterTenSecondsAndFiveSteps()
	{
		var play = Start("0,0,1", "0,1");
		Enter(play, false, 2);
		// Two steps in 12 s: long enough but too few steps, so this visit counts no play.
		play.Run("tap block 0 0 0 2", "wait 12");
		Assert.True(Ui.playingTime > 10f && Manager.player.steps == 2);
		play.Run("key escape", "wait 2");
		Enter(play, false, 2);
		// Eight steps in 7 s: enough steps but too short, so this visit counts no play either.
		play.Run("tap block 1 0 1 3", "wait 7");
		Assert.True(Ui.playingTime <= 10f && Manager.player.steps == 8);
		play.Run("key escape", "wait 2");
		// Group A is index 0 and level 2 is index 1, so the count is still 0 after both visits.
		Assert.Equal(0, SettingsManager.playNums[0][1]);
		Enter(play, true, 1);
		play.Run("wait 4", "tap block 0 0 0 3", "wait 8", "tap block 1 1 0 3", "wait 8");
		// The clear already counted a play, so leaving afterwards keeps "1,0" rather than adding a
		// second.
		Assert.True(LevelManager.gameState == GameState.GameClear && Ui.playingTime > 10f && Manager.player.steps == 7);
		play.Run("key escape", "wait 2");
		Assert.Equal("SelectLevel", Application.loadedLevelName);
		Assert.Equal("1,0", PlayerPrefs.GetString("PlayNums.B"));
	}

	// RouteFinder skips an idle enemy's block and a moving enemy's next block, but not the block it is leaving.
	[Fact]
	public void RouteFinderAndEnemies()
	{
		var play = Start(null, "0,1");
		Enter(play, true, 1);
		var finder = Play.Find<RouteFinder>("RouteFinder");
		// Runs FindRoute's enumerator to its end and returns the length of the route passed to the
		// callback; if the callback never runs the result stays -1, which no expected value
		// allows.
		Func<int, int, int> route = (from, to) => {
			int count = -1;
			var it = finder.FindRoute(new BlockCell(0, from), new BlockCell(0, to), r => count = r.Count);
			while (it.MoveNext()) { }
			return count;
		};
		// With E(1) idle in column 1, routes that need its block are empty, while 6 to 7 still
		// finds a one-step route.
		WaitUntil(play, () => E(1).isIdle && E(1).currentBlock.localCell.col == 1);
		Assert.Equal(new[] { 0, 0, 1 }, new[] { route(4, 7), route(4, 5), route(6, 7) });
		// While E(1) moves from column 1 to 2, its next block is blocked but the block it is
		// leaving is passable.
		WaitUntil(play, () => E(1).isMoving && E(1).currentBlock.localCell.col == 1 && E(1).nextBlock.localCell.col == 2);
		Assert.Equal(new[] { 0, 1, 0 }, new[] { route(7, 4), route(4, 5), route(4, 6) });
	}

	// Next turns forward across the last panel to the first; Previous back across the first; ties go to Previous.
	[Fact]
	public void PanelTurnDirectionAcrossTheEnds()
	{
		var play = Start(null, "0,1");
		Enter(play, true, 1);
		var two = LevelManager.GetPanelContainer(1);
		// With two panels, 0 to 1 is one step either way, a tie, so the upper (Previous) button is
		// chosen.
		Assert.Same(two.upperPanelButton, two.GetPanelButton(1));
		play.Run("tap panel 1 upper", "wait 4");
		Assert.Equal(1, two.currentPanelId);
		Assert.Same(two.upperPanelButton, two.GetPanelButton(0));
		play.Run("tap panel 1 lower", "wait 4");
		Assert.Equal(0, two.currentPanelId);
		var four = new GameObject("Four").AddComponent<BlockPanelContainer>();
		// Fills the private panelList by reflection so GetPanelButton can be tested on a container
		// with four panels and no scene.
		var panels = (List<BlockPanel>)typeof(BlockPanelContainer).GetField("panelList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(four);
		for (int i = 0; i < 4; i++) {
			panels.Add(new GameObject("P" + i).AddComponent<BlockPanel>());
		}
		four.upperPanelButton = new GameObject("U").AddComponent<PanelButton>();
		four.lowerPanelButton = new GameObject("L").AddComponent<PanelButton>();
		Func<int, int, PanelButton> button = (from, to) => {
			four.currentPanelId = from;
			return four.GetPanelButton(to);
		};
		// From 3 to 0 is one step forward across the end, so lower (Next); 0 to 3 is one step
		// back, so upper. From 0 to 2 both ways take two steps, and the tie gives upper; asking
		// for the current panel gives null.
		Assert.Same(four.lowerPanelButton, button(3, 0));
		Assert.Same(four.upperPanelButton, button(0, 3));
		Assert.Same(four.lowerPanelButton, button(1, 2));
		Assert.Same(four.upperPanelButton, button(2, 1));
		Assert.Same(four.upperPanelButton, button(0, 2));
		Assert.Null(button(2, 2));
	}
}
