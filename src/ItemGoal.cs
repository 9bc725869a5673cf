/*
 * Goal item that may only be deployed on goal blocks and that carries a "GoalButton" child whose
 * mesh folds along with the body. When the player character stops on it, the button and the player
 * are pushed down together before the level is told the game is cleared.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// ゴールアイテム
/// </summary>
public class ItemGoal : StackableItem
{
	GameObject button;
	protected Vector3[] orgButtonVertices;

	public override int type {
		get {
			return ItemType.GOAL;
		}
	}

	protected override void Init() {
		base.Init();

		this.button = transform.FindChild("GoalButton").gameObject;
		MeshFilter meshFilter = this.button.GetComponent<MeshFilter>();
		// Snapshot of the button's undeformed vertices, used the same way orgVertices is used for
		// the body.
		this.orgButtonVertices = meshFilter.mesh.vertices;
	}

	public override bool IsDeployable(BlockInfo target) {
		return target.isGoal;
	}

	public override void OnCharacterStop(GameCharacter target)
	{
		base.OnCharacterStop(target);

		if (target.isPlayer) {
			StartCoroutine(GameClear(target));
		}
	}

	public override void OpenCloseUpper(float scale, float angle, float sin, float cos) {
		OpenCloseUpper(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
		OpenCloseUpper(this.button, scale, angle, sin, cos, this.orgButtonVertices, 0);
	}
	
	public override void OpenCloseLower(float scale, float angle, float sin, float cos) {
		OpenCloseLower(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
		OpenCloseLower(this.button, scale, angle, sin, cos, this.orgButtonVertices, 0);
	}

	/// <summary>
	/// ゲームクリア演出
	/// </summary>
	IEnumerator GameClear(GameCharacter target)
	{
		yield return StartCoroutine(
			PushDown(target)
		);

		LevelManager.instance.OnGameClear();		//ゲームクリアー

		yield return new WaitForSeconds(7f);	//ゲームクリアーの演出
	}

	/// <summary>
	/// 演出
	/// </summary>
	IEnumerator PushDown(GameCharacter target)
	{
		var duration = 0.2f;
		var startPos = button.transform.position;
		// E.g. height 1 lowers the button by 0.88 units over 0.2 seconds, with the character kept
		// height above it.
		var endPos = startPos + Vector3.down * (height - 0.1f - 0.02f);

		var time = 0f;
		while (time < 1) {
			time += Time.deltaTime / duration;
			// Vector3.Lerp clamps time, so an overshoot past 1 on the last frame stays at endPos.
			button.transform.position = Vector3.Lerp(startPos, endPos, time);
			target.transform.position = Vector3.Lerp(startPos, endPos, time) + Vector3.up * height;
			yield return null;
		}
		
		button.transform.position = endPos;
		target.transform.position = endPos + Vector3.up * height;
	}
}
