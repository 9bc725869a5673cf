/*
 * Identifies a level by group, levelNo and localLevelNo, and rates a step count against baseSteps.
 */
using UnityEngine;

[System.Serializable]
public class LevelInfo
{
	public PopupPuzzle.LevelGroup levelGroup;
	public int levelNo;
	public int localLevelNo;
	public int baseSteps;

	public LevelInfo(PopupPuzzle.LevelGroup levelGroup, int levelNo, int localLevelNo)
	{
		this.levelGroup = levelGroup;
		this.levelNo = levelNo;
		this.localLevelNo = localLevelNo;
	}

	public void SetBaseStep(int baseSteps)
	{
		this.baseSteps = baseSteps;
	}

	/// <summary>
	/// The thresholds are inclusive: with baseSteps 20, up to 22 steps earns 3 stars, up to 26
	/// earns 2, and more earns 1, so at least one star is returned.
	/// </summary>
	public int GetStars(int steps)
	{
		if (steps <= baseSteps * 1.1f) {
			return 3;
		} else if (steps <= baseSteps * 1.3f) {
			return 2;
		} else {
			return 1;
		}
	}
}
