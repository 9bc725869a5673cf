/*
 * Keeps a single persistent app object that holds the level groups and item materials and decides
 * which level is current. On first start it caps the frame rate at 60, writes the app image to
 * disk once and loads settings. If no level is set yet, it picks a starting level, then starts the
 * background music. Level groups are found by casting the group enum to an array index, so the
 * array order must match the enum.
 */
using System.IO;
using UnityEngine;

public class AppManager : MonoBehaviour
{
	public Texture2D appImage;

	public Material[] itemMaterials;
	public Material[] itemHightlightMaterials;

	public LevelGroupInfo[] levelGroups;

	public static AppManager instance;

	public static LevelInfo currentLevel;

	void Awake()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);

			Application.targetFrameRate = 60;

			CopyAppImage();
			SettingsManager.Load(levelGroups);

			// Starts at local level 1 of the first group not yet achieved, or of the last group
			// when every group is achieved. The static field keeps this choice across scene loads.
			if (currentLevel == null) {
				var levelGroup = PopupPuzzle.LevelGroup.None;
				int localLevelNo = 1;

				for (int i = 0; i < levelGroups.Length; i++) {
					if (!SettingsManager.IsAchieved(levelGroups[i].group)) {
						levelGroup = levelGroups[i].group;
						break;
					}
				}

				if (levelGroup == PopupPuzzle.LevelGroup.None) {
					levelGroup = levelGroups[levelGroups.Length - 1].group;
				}

				var levelGroupInfo = GetLevelGroupInfo(levelGroup);
				currentLevel = new LevelInfo(levelGroup, levelGroupInfo.startLevelNo, localLevelNo);
			}

			AudioManager.PlayBGM();
		}
		else {
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	void CopyAppImage()
	{
		// The image is written only once; an existing file is left as it is.
		if (File.Exists(SnsManager.appImagePath)) {
			return;
		}

		var pngBytes = appImage.EncodeToPNG();
		File.WriteAllBytes(SnsManager.appImagePath, pngBytes);
	}

	public bool IsTutorial(LevelInfo levelInfo)
	{
		var levelGroupInfo = GetLevelGroupInfo(levelInfo.levelGroup);
		return levelGroupInfo.IsTutorial(levelInfo.localLevelNo);
	}

	public Tutorial GetCurrentTutorialPrefab()
	{
		var levelGroupInfo = GetCurrentLevelGroupInfo();
		return levelGroupInfo.GetTutorialPrefab(currentLevel.localLevelNo);
	}

	public LevelConfig GetCurrentLevelConfig()
	{
		return levelGroups[(int)currentLevel.levelGroup].levelConfig;
	}

	public LevelGroupInfo GetCurrentLevelGroupInfo()
	{
		return levelGroups[(int)currentLevel.levelGroup];
	}

	public LevelGroupInfo GetLevelGroupInfo(PopupPuzzle.LevelGroup levelGroup)
	{
		if ((int)levelGroup < levelGroups.Length) {
			return levelGroups[(int)levelGroup];
		}
		return null;
	}

	public LevelInfo GetNextLevel(LevelInfo levelInfo)
	{
		LevelInfo nextLevel = null;

		var levelGroupInfo = GetLevelGroupInfo(levelInfo.levelGroup);
		// Within a group, both the global and the local number advance; for example, local 5 with
		// levelNo 25 becomes local 6 with levelNo 26. After a group's last level, the next group's
		// first level follows only when the group is achieved and a next group exists; otherwise
		// null is returned.
		if (levelInfo.localLevelNo < levelGroupInfo.levelNum) {
			nextLevel = new LevelInfo(levelInfo.levelGroup, levelInfo.levelNo + 1, levelInfo.localLevelNo + 1);
		}
		else if (levelInfo.localLevelNo == levelGroupInfo.levelNum && SettingsManager.IsAchieved(levelInfo.levelGroup)) {
			var nIdx = (int)levelInfo.levelGroup + 1;
			var nextLevelGroupInfo = GetLevelGroupInfo((PopupPuzzle.LevelGroup)nIdx);
			if (nextLevelGroupInfo != null) {
				nextLevel = new LevelInfo(nextLevelGroupInfo.group, nextLevelGroupInfo.startLevelNo, 1);
				return nextLevel;
			}
		}

		return nextLevel;
	}

	public LevelInfo GetNextLevel()
	{
		return GetNextLevel(currentLevel);
	}

}
