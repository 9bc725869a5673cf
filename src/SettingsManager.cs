/*
 * Keeps level progress for each group in static jagged arrays: play counts, locks, and best steps
 * and stars. It also keeps the sound and music switches, and writes every change to PlayerPrefs at
 * once. The arrays are indexed by the group's enum value and the zero-based level. Load must run
 * first, because every other method indexes arrays that only Load creates. Each list is saved as
 * one comma-joined string per group, under a prefix plus the group name, and Load parses those
 * strings back.
 */
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Mutable record for one level. A steps value of 0 means no result is stored yet, and stars above
/// 0 means the level counts as cleared.
/// </summary>
public class LevelScore
{
	public int steps;
	public int stars;

	public LevelScore(int steps, int stars)
	{
		this.steps = steps;
		this.stars = stars;
	}
}
public class SettingsManager : MonoBehaviour
{
	public static bool isSoundsOn = true;
	public static bool isMusicOn = true;

	/// <summary>
	/// GetLevelScore hands out these same objects and SetLevelScore changes them in place, so a
	/// reference a caller holds sees later updates.
	/// </summary>
	public static LevelScore[][] levelScores;
	public static bool[][] isLockedLevel;
	public static int[][] playNums;

	public static bool IsCleared(LevelInfo levelInfo)
	{
		return (levelScores[(int)levelInfo.levelGroup][levelInfo.localLevelNo - 1].stars > 0);
	}

	public static bool IsLockedLevel(LevelInfo levelInfo)
	{
		return isLockedLevel[(int)levelInfo.levelGroup][levelInfo.localLevelNo - 1];
	}

	/// <summary>
	/// True only when every level in the group has at least one star; a group with no levels also
	/// gives true.
	/// </summary>
	public static bool IsAchieved(PopupPuzzle.LevelGroup levelGroup)
	{
		LevelScore[] levels = levelScores[(int)levelGroup];
		for(int i = 0; i < levels.Length; i++) {
			if(levels[i].stars == 0) {
				return false;
			}
		}
		return true;
	}

	public static void SwitchMusic()
	{
		isMusicOn = !isMusicOn;
		PlayerPrefs.SetInt("IsMusicOn", (isMusicOn ? 1 : 0));
		PlayerPrefs.Save();
	}

	public static void SwitchSounds()
	{
		isSoundsOn = !isSoundsOn;
		PlayerPrefs.SetInt("IsSoundsOn", (isSoundsOn ? 1 : 0));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Rewrites the whole group's list each time. For example, counts 3, 0, 1 are saved as "3,0,1".
	/// </summary>
	public static void UpdatePlayNums(LevelInfo levelInfo)
	{
		int groupIndex = (int)levelInfo.levelGroup;
		playNums[groupIndex][levelInfo.localLevelNo - 1]++;

		string output = null;
		for(int i = 0, n = playNums[groupIndex].Length; i < n; i++) {
			if(i == 0) {
				output = playNums[groupIndex][i].ToString();
			} else {
				output = output + "," + playNums[groupIndex][i].ToString();
			}
		}
		PlayerPrefs.SetString("PlayNums." + levelInfo.levelGroup.ToString(), output);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Returns early for a level that is already unlocked, so nothing is written; otherwise it
	/// saves all flags as "1" or "0".
	/// </summary>
	public static void UnlockLevel(LevelInfo levelInfo)
	{
		if(!IsLockedLevel(levelInfo)) {
			return;
		}

		int groupIndex = (int)levelInfo.levelGroup;
		isLockedLevel[groupIndex][levelInfo.localLevelNo - 1] = false;

		string output = null;
		for (int i = 0, n = isLockedLevel[groupIndex].Length; i < n; i++) {
			if(i == 0) {
				output = (isLockedLevel[groupIndex][i] ? "1" : "0");
			}
			else {
				output = output + "," + (isLockedLevel[groupIndex][i] ? "1" : "0");
			}
		}
		PlayerPrefs.SetString("Locked." + levelInfo.levelGroup.ToString(), output);
		PlayerPrefs.Save();
	}

	public static LevelScore GetLevelScore(LevelInfo levelInfo)
	{
		return levelScores[(int)levelInfo.levelGroup][levelInfo.localLevelNo - 1];
	}

	/// <summary>
	/// Every call counts a play through UpdatePlayNums, even when nothing improves. Steps are
	/// replaced when none are stored (0) or the new count is lower, and stars only ever rise.
	/// Example: stored 12 steps and 2 stars, new 10 steps and 1 star, gives steps 10, stars 2 and a
	/// result of true. New 14 steps and 3 stars gives stars 3 and a result of false, because the
	/// result reports only a steps change.
	/// </summary>
	public static bool SetLevelScore(LevelInfo levelInfo, LevelScore newScore)
	{
		UpdatePlayNums(levelInfo);

		LevelScore oldScore = GetLevelScore(levelInfo);
		bool isChangedSteps = (oldScore.steps == 0 || (oldScore.steps > 0 && newScore.steps < oldScore.steps));
		bool isGreaterStars = (newScore.stars > oldScore.stars);

		if(!isChangedSteps && !isGreaterStars) {
			return false;
		}
		if(isChangedSteps) {
			oldScore.steps = newScore.steps;
		}
		if(isGreaterStars) {
			oldScore.stars = newScore.stars;
		}
		
		string outputSteps = null;
		string outputStars = null;
		// oldScore is reused as the loop variable; the entry changed above was edited in place, so
		// its new values are written out here.
		for(int i = 0, n = levelScores[(int)levelInfo.levelGroup].Length; i < n; i++) {
			oldScore = levelScores[(int)levelInfo.levelGroup][i];

			if(i == 0) {
				outputSteps = oldScore.steps.ToString();
				outputStars = oldScore.stars.ToString();
			} else {
				outputSteps = outputSteps + "," + oldScore.steps.ToString();
				outputStars = outputStars + "," + oldScore.stars.ToString();
			}
		}
		
		// Stays null only when the group has no levels.
		if(outputSteps != null) {
			PlayerPrefs.SetString("LevelScore.Steps." + levelInfo.levelGroup.ToString(), outputSteps);
		}
		if(outputStars != null) {
			PlayerPrefs.SetString("LevelScore.Stars." + levelInfo.levelGroup.ToString(), outputStars);
		}

		PlayerPrefs.Save();

		return isChangedSteps;
	}

	public static void Load(LevelGroupInfo[] levelGroups)
	{
		if(PlayerPrefs.HasKey("IsMusicOn")) {
			isMusicOn = (PlayerPrefs.GetInt("IsMusicOn") == 1 ? true : false);
		}
		if(PlayerPrefs.HasKey("IsSoundsOn")) {
			isSoundsOn = (PlayerPrefs.GetInt("IsSoundsOn") == 1 ? true : false);
		}

		playNums = new int[levelGroups.Length][];
		isLockedLevel = new bool[levelGroups.Length][];
		levelScores = new LevelScore[levelGroups.Length][];

		string key;
		string input;
		int parsedValue;
		// Each group is filled with defaults first, and then any saved strings are laid over them.
		for(int i = 0; i < levelGroups.Length; i++) {
			playNums[i] = new int[levelGroups[i].levelNum];
			isLockedLevel[i] = new bool[levelGroups[i].levelNum];
			levelScores[i] = new LevelScore[levelGroups[i].levelNum];

			for(int j = 0; j < levelScores[i].Length; j++) {
				playNums[i][j] = 0;
				// IsTutorial takes the 1-based level number, and only tutorial levels start
				// unlocked.
				isLockedLevel[i][j] = !levelGroups[i].IsTutorial(j + 1);
				levelScores[i][j] = new LevelScore(0, 0);
			}

			key = "PlayNums." + levelGroups[i].group.ToString();
			if(PlayerPrefs.HasKey(key)) {
				input = PlayerPrefs.GetString(key);
				// An entry that fails to parse keeps its default, and a saved list shorter than
				// the group leaves the later levels at their defaults.
				string[] data = input.Split(new char[]{','});
				for(int j = 0; j < data.Length; j++) {
					if(System.Int32.TryParse(data[j], out parsedValue)) {
						playNums[i][j] = parsedValue;
					}
				}
			}

			key = "Locked." + levelGroups[i].group.ToString();
			if(PlayerPrefs.HasKey(key)) {
				input = PlayerPrefs.GetString(key);
				string[] data = input.Split(new char[]{','});
				for(int j = 0; j < data.Length; j++) {
					if(System.Int32.TryParse(data[j], out parsedValue)) {
						// Any nonzero value reads as locked.
						isLockedLevel[i][j] = (parsedValue == 0 ? false : true);
					}
				}
			}

			key = "LevelScore.Steps." + levelGroups[i].group.ToString();
			if(PlayerPrefs.HasKey(key)) {
				input = PlayerPrefs.GetString(key);
				string[] data = input.Split(new char[]{','});
				for(int j = 0; j < data.Length; j++) {
					if(System.Int32.TryParse(data[j], out parsedValue)) {
						levelScores[i][j].steps = parsedValue;
					}
				}
			}

			key = "LevelScore.Stars." + levelGroups[i].group.ToString();
			if(PlayerPrefs.HasKey(key)) {
				input = PlayerPrefs.GetString(key);
				string[] data = input.Split(new char[]{','});
				for(int j = 0; j < data.Length; j++) {
					if(System.Int32.TryParse(data[j], out parsedValue)) {
						levelScores[i][j].stars = parsedValue;
					}
				}
			}
		}
	}
}
