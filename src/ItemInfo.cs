/*
 * Level-data record of an item's block position plus its ItemType, parsed from short text codes;
 * warp points also carry a numeric id.
 */
using UnityEngine;

[System.Serializable]
public class ItemInfo : BlockPosition {

	[HideInInspector]
	public int type;

	public int id = -1;

	public ItemInfo(string typeString, int containerId, int panelId, int localRow, int localCol)
	: base(containerId, panelId, localRow, localCol) {
		SetType(typeString);
	}

	public void SetType(string typeString) {
		this.type = GetType(typeString);
		if (this.type == ItemType.WARP_POINT) {
			// The characters after the leading W become the id, e.g. "W3" gives 3; a bare "W" or a
			// non-digit suffix makes int.Parse throw.
			this.id = int.Parse(typeString.Substring(1));
		}
	}

	public static int GetType(string typeString) {
		if (typeString == "G") {
			return ItemType.GOAL;
		} else if (typeString == "L") {
			return ItemType.LADDER;
		} else if (typeString == "BL") {
			return ItemType.BREAK_LADDER;
		} else if (typeString == "FL") {
			return ItemType.FIX_LADDER;
		} else if (typeString == "R") {
			return ItemType.ROCK;
		} else if (typeString == "F") {
			return ItemType.FIRE;
		} else if (typeString.StartsWith("W")) {
			return ItemType.WARP_POINT;
		} else if (typeString.StartsWith("T")) {
			return ItemType.THORN;
		} else if (typeString == "B") {
			return ItemType.BOX;
		} else if (typeString == "BB") {
			return ItemType.BREAK_BOX;
		}
		// Any unknown code maps to NONE.
		return ItemType.NONE;
	}
}
