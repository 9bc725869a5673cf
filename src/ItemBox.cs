/*
 * A stackable box that is unlimited (BOX) or breakable (BREAK_BOX) depending on useLimit, and that
 * keeps its child renderers' materials in step with the main renderer.
 */
using UnityEngine;

public class ItemBox : StackableItem {

	public override int type {
		get {
			if (useLimit == -1) {
				return ItemType.BOX;
			} else {
				return ItemType.BREAK_BOX;
			}
		}
	}

	protected override void Break() {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<Renderer>().material = materialDefault;
		}

		base.Break();
	}

	public override void OnStartUse() {
		base.OnStartUse();

		// 指定した使用回数に応じて表示を変更
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<Renderer>().material = itemRenderer.material;
		}
	}
}
