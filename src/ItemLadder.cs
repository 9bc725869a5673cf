/*
 * Wall ladder that stands at the front of its block and grows or shrinks to reach the block in
 * front. Each Deploy calls Refresh, which measures the height gap and lets ExpandLadder add or
 * remove clone segments one scale unit apart and resize the collider. A height of 0 means the
 * ladder lies folded flat via the Fold coroutine. Panel folding deforms the base and every
 * segment, each lifted by its level.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// はしごアイテム
/// </summary>
public class ItemLadder : WallItem
{
	public bool isFixed = false;

	BoxCollider boxCollider;

	public override int type {
		get {
			if (isFixed) {
				return ItemType.FIX_LADDER;
			} else if (useLimit == -1) {
				return ItemType.LADDER;
			} else {
				return ItemType.BREAK_LADDER;
			}
		}
	}

	protected override void Init() {
		base.Init();

		boxCollider = gameObject.GetComponent<BoxCollider>();
	}

	protected override void Break() {
		for (int i = 0; i < transform.childCount; i++) {
			// Each segment bursts at its own level; Destroy takes effect at frame end, so
			// childCount stays stable during the loop.
			effects.PlayBreak(deployPosition + Vector3.up * (i + 1), i + 1);
			Destroy(transform.GetChild(i).gameObject);
		}
		height = 1.0f;

		base.Break();
	}

	public override void OnFinishUse() {
		base.OnFinishUse();

		// 指定した使用回数に応じて表示を変更
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).GetComponent<Renderer>().material = itemRenderer.material;
		}
	}

	public override void SetPosition(Block dstBlock) {
		// Always placed at the block's front floor point, whether or not the block already holds
		// the ladder.
		deployPosition = dstBlock.blockInfo.floorPosition.forward;
		transform.position = deployPosition;
	}
	
	public override bool IsDeployable(BlockInfo target) {
		BlockInfo fTarget = LevelManager.GetSideBlockInfo(target, BlockInfo.SIDE_F);
		// Both this block and its front neighbour must be isF, with the front ground higher than
		// this floor, so there is a positive height to climb.
		return target.isF && fTarget.isF && (fTarget.groundPosition.center.y - target.floorPosition.center.y) > 0f;
	}

	public override void OnStartDragging() {
		if (height == 0) {
			transform.localRotation = Quaternion.identity;
		}
		base.OnStartDragging();
	}
	
	public override void OnStopDragging(UILevel ui, Block dstBlock) {
		base.OnStopDragging(ui, dstBlock);
		// If Deploy left it with no height, the ladder folds flat once dropped.
		if (height == 0) {
			StartCoroutine(Fold(90, 0));
		}
	}

	public override void Deploy(Block dstBlock) {
		base.Deploy(dstBlock);
		Refresh();
	}

	public override void OpenCloseUpper(float scale, float angle, float sin, float cos) {
		if (height == 0) {
			float length = deployPosition.y;
			transform.position = new Vector3(deployPosition.x, length * sin, length * cos + deployPosition.z);
		} else {
			OpenCloseUpper(gameObject, scale, angle, sin, cos, this.orgVertices, 0);

			GameObject obj;
			for (int i = 0; i < transform.childCount; i++) {
				obj = transform.GetChild(i).gameObject;
				// Segments reuse the base vertices, offset by their level: segment i sits
				// (i+1)·scale higher.
				OpenCloseUpper(obj, scale, angle, sin, cos, this.orgVertices, (i+1) * scale);
			}
		}
	}

	public override void OpenCloseLower(float scale, float angle, float sin, float cos) {
		if (height == 0) {
			float bottomZ = LevelManager.scale * LevelManager.panelRowCount;
			float length = bottomZ - deployPosition.z;
			transform.position = new Vector3(deployPosition.x, length * sin + deployPosition.y, length * cos + bottomZ);
			transform.eulerAngles = new Vector3(-90 - angle, 0, 0);
		} else {
			OpenCloseLower(gameObject, scale, angle, sin, cos, this.orgVertices, 0);

			GameObject obj;
			for (int i = 0; i < transform.childCount; i++) {
				obj = transform.GetChild(i).gameObject;
				OpenCloseLower(obj, scale, angle, sin, cos, this.orgVertices, (i+1) * scale);
			}
		}
	}

	/// <summary>
	/// はしごの長さを計算する
	/// </summary>
	/// <param name="reqHeight">必要は高さ</param>
	/// <param name="visibleHeight">はしごの出ている高さ</param>
	/// <param name="scale">基本のブロック高さ</param>
	void ExpandLadder(float reqHeight, float visibleHeight, float scale) {
		// E.g. reqHeight 2.6 at height 1 gives nextHeight 3, so clones named "2" and "3" are
		// placed 1 and 2 scale units up. Level 1 is the ladder object itself, which is why h 1 is
		// skipped.
		int nextHeight = Mathf.RoundToInt(reqHeight);
		int childCount = transform.childCount;
		int curHeight = (int)height;
		if (curHeight == 0 && nextHeight > 0) transform.rotation = Quaternion.identity;
		if (nextHeight > curHeight) {
			for (int h = curHeight + 1; h <= nextHeight; h++) {
				if (h == 1) continue;
				GameObject cloneObj = CreateGameObject(h.ToString(), gameObject);
				cloneObj.transform.position = transform.position + Vector3.up * (h - 1) * scale;
				cloneObj.transform.rotation = transform.rotation;
				cloneObj.transform.parent = transform;
			}
		} else if (nextHeight < curHeight) {
			for (int i = 0; i < childCount; i++) {
				GameObject childObj = transform.GetChild(i).gameObject;
				// Segment names are their level numbers, as set by CreateGameObject above.
				int h = int.Parse(childObj.name);
				if (h > nextHeight) {
					Destroy(childObj);
				}
			}
		}

		if (nextHeight == 0) {
			StartCoroutine(Fold(90, 0));
		} else if (boxCollider != null) {
			//　当たり判定の調整
			boxCollider.center = new Vector3(boxCollider.center.x, nextHeight - visibleHeight + visibleHeight / 2.0f, boxCollider.center.z);
			boxCollider.size = new Vector3(boxCollider.size.x, visibleHeight, boxCollider.size.z);  // YOffsetの分は高さから取り除く
		}
		height = nextHeight;
	}
	
	/// <summary>
	/// 表示しているはしごの高さを変更
	/// </summary>
	public void Refresh() {
		
		if (currentBlock == null) return;

		SetPosition(currentBlock);
		
		BlockInfo target = LevelManager.GetSideBlockInfo(currentBlock.blockInfo, BlockInfo.SIDE_F);
		if (isFixed == true) {
			// Fixed ladders measure to the front block's floor for both values; others need the
			// front ground minus this floor, and show the front ground minus this ground.
			ExpandLadder(target.floorPosition.center.y - currentBlock.blockInfo.floorPosition.center.y, target.floorPosition.center.y - currentBlock.blockInfo.floorPosition.center.y, LevelManager.scale);
		} else {
			ExpandLadder(target.groundPosition.center.y - currentBlock.blockInfo.floorPosition.center.y, target.groundPosition.center.y - currentBlock.blockInfo.groundPosition.center.y, LevelManager.scale);
		}
	}

	/// <summary>
	/// Rotates about -x by a deltaTime share of the total each frame, then snaps to the exact end
	/// rotation to drop accumulated error.
	/// </summary>
	IEnumerator Fold(float fromDegree, float toDegree) {
		var startTime = Time.time;
		float duration = 0.5f;
		var rotate = toDegree - fromDegree;
		var startRotation = transform.localRotation;

		while (Time.time - startTime < duration) {
			var angle = rotate * (Time.deltaTime / duration);
			transform.Rotate(Vector3.left, angle);
			yield return null;
		}
		transform.localRotation = startRotation * Quaternion.AngleAxis(rotate, Vector3.left);
	}
}
