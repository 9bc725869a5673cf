/*
 * Floor obstacle item of type ROCK.
 */
using UnityEngine;

public class ItemRock : FloorItem {

	public override int type {
		get {
			return ItemType.ROCK;
		}
	}

	protected override void Init() {
		base.Init();

		isObstacleItem = true;
	}
}
