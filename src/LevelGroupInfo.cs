/*
 * Describes one level group: its starting level number and count, its rendering config, and
 * tutorial prefabs keyed by localLevelNo.
 */
using UnityEngine;

[System.Serializable]
public class LevelGroupInfo
{
	public PopupPuzzle.LevelGroup group;
	public int startLevelNo;
	public int levelNum;
	public LevelConfig levelConfig;
	public TutorialInfo[] tutorials;

	/// <summary>
	/// Both lookups scan the tutorials array in order, so an empty array yields false or null, and
	/// with duplicate localLevelNo values the first entry wins.
	/// </summary>
	public bool IsTutorial(int localLevelNo)
	{
		for (int i = 0; i < tutorials.Length; i++) {
			if (tutorials[i].localLevelNo == localLevelNo) {
				return true;
			}
		}
		return false;
	}

	public Tutorial GetTutorialPrefab(int localLevelNo)
	{
		for (int i = 0; i < tutorials.Length; i++) {
			if (tutorials[i].localLevelNo == localLevelNo) {
				return tutorials[i].tutorialPrefab;
			}
		}
		return null;
	}
}
