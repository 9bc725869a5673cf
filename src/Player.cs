/*
 * Drives the playable character through a level. StartMove runs a route coroutine block by block
 * and counts one step per block. It pauses while the UI holds an item and is resumed from Update.
 * When a move ends on an open warp point, the character warps to the linked point. If the
 * destination panel is closed, it parks in a waiting state, asks the level manager to open that
 * panel, and carries on later through ContinueWarp. The move and warp iterators are kept in fields
 * so a stopped coroutine can be restarted where it left off, and every finished path turns the
 * character back to 180 degrees about the up axis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Player : GameCharacter
{

	#region Animation Parameters

	protected const string PRM_IS_WIN = "IsWin";
	protected const string PRM_IS_DRON = "IsDron";
	protected const string PRM_IS_SURPRISED = "IsSurprised";

	#endregion

	public GameObject smokePrefab;

	/// <summary>
	/// Destination block held while the character waits for a closed panel to open before warping;
	/// cleared when a warp finishes.
	/// </summary>
	[HideInInspector]
	public BlockInfo toWarpBlock;

	/// <summary>
	/// Counts blocks walked plus warps completed; reset by Init and shown by UpdateSteps.
	/// </summary>
	[HideInInspector]
	public int steps = 0;

	bool isPaused = false;
	/// <summary>
	/// The running MoveRoute iterator. Update restarts this same iterator after a pause, so the
	/// move continues after its last yield instead of starting the route again. Null means no move
	/// is in progress.
	/// </summary>
	IEnumerator moveCoroutine = null;
	IEnumerator warpCoroutine = null;

	public override bool isPlayer
	{
		get { return true; }
	}

	void Update()
	{
		if (moveCoroutine == null) {
			return;
		}

		if (isPaused) {
			// Because && binds tighter than ||, the move resumes when neither a waiting nor a
			// dragging item is present, or whenever the current block is an isS block.
			if (ui.waitingItem == null && ui.draggingItem == null || currentBlock.isS) {
				isPaused = false;
				StartCoroutine(moveCoroutine);
			}
		}
	}

	public override void Init()
	{
		base.Init();

		isPaused = false;
		moveCoroutine = null;
		steps = 0;

		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
	}

	public override void OnGameClear(LevelScore levelScore)
	{
		base.OnGameClear(levelScore);

		StartCoroutine(GameClear());
	}

	/// <summary>
	/// Win pose for 3 s, then the IsDron animation for 2 s, then a pooled smoke effect, and 1 s
	/// later the character is hidden, about 6 s in all.
	/// </summary>
	IEnumerator GameClear()
	{
		animator.SetBool(PRM_IS_WIN, true);
		yield return new WaitForSeconds(3f);

		animator.SetBool(PRM_IS_DRON, true);
		yield return new WaitForSeconds(2f);

		PoolManager.Pools["Particles"].Spawn(smokePrefab, transform.position, smokePrefab.transform.localRotation);
		yield return new WaitForSeconds(1f);

		gameObject.SetActive(false);
	}

	protected override void OnFinishedMove(UnityAction callback)
	{
		base.OnFinishedMove(callback);

		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);

		// Clearing the iterator stops Update from trying to resume a move that has already ended.
		moveCoroutine = null;
		isPaused = false;

		//워프 체크
		var wp = CheckWarpPoint();
		// Landing on an open warp point chains straight into a warp, which receives the same
		// callback.
		if (wp != null) {
			StartWarp(wp, false, callback);
		}
	}

	protected override void OnCanceledMove()
	{
		moveCoroutine = null;

		base.OnCanceledMove();

		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
	}

	protected virtual void OnFinishedTrySlope(UnityAction callback)
	{
		state = CharacterState.Idle;
		animator.SetFloat(PRM_SPEED, 0f);

		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);

		//워프 체크
		var wp = CheckWarpPoint();
		if (wp != null) {
			StartWarp(wp, false, callback);
		}
		else if (callback != null) {
			callback.Invoke();
		}
	}

	protected void OnFinishedWarp(UnityAction callback)
	{
		state = CharacterState.Idle;
		animator.SetFloat(PRM_SPEED, 0f);

		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);

		warpCoroutine = null;
		toWarpBlock = null;

		if (callback != null) {
			callback.Invoke();
		}
	}

	public override void OnParentItemDeployed(StackableItem parentItem)
	{
		base.OnParentItemDeployed(parentItem);

		levelManager.OnPlayerFinishedMove();
	}

	public void StartMove(List<BlockInfo> routeList, BlockInfo selectedBlock, UnityAction callback)
	{
		state = CharacterState.Walking;
		animator.SetFloat(PRM_SPEED, 1f);
		moveCoroutine = MoveRoute(routeList, selectedBlock, callback);
		StartCoroutine(moveCoroutine);
	}

	public void WaitForWarp(BlockInfo toBlock)
	{
		state = CharacterState.WaitingWarp;
		toWarpBlock = toBlock;
	}

	void StartWarp(WarpPoint fromWp, bool withSurprise, UnityAction callback)
	{
		levelManager.SetContainersLocked(true); //컨테이너 락 (순간이동하는 동안엔 다른 컨테이너를 못 연다)

		var toPoint = fromWp.linkPoint.currentBlock.blockInfo;
		var panelContainer = LevelManager.GetPanelContainer(toPoint);

		//이동할 도착 지점의 패널이 닫혀 있는 경우
		if (toPoint.panelId != panelContainer.currentPanelId && currentBlock.containerId != panelContainer.containerId) {
			WaitForWarp(toPoint);
			levelManager.OpenPanel(toPoint.containerId, toPoint.panelId);
			return;
		}

		warpCoroutine = Warp(fromWp, withSurprise, callback);
		StartCoroutine(warpCoroutine);
	}

	public void ContinueWarp(UnityAction callback)
	{
		// With no paused warp, a fresh one is built from the warp point under the character.
		// Otherwise the stored iterator restarts just after the point where Warp stopped itself.
		// The object is reactivated because Warp hides it while waiting.
		if (warpCoroutine == null) {
			var fromWp = CheckWarpPoint();
			warpCoroutine = Warp(fromWp, false, callback);
		}

		gameObject.SetActive(true);
		StartCoroutine(warpCoroutine);
	}

	public void StartWarpWithSurprise(WarpPoint fromWp, UnityAction callback)
	{
		StartWarp(fromWp, true, callback);
	}

	public void StartTrySlope(BlockInfo blockS, UnityAction callback)
	{
		state = CharacterState.Walking;
		animator.SetFloat(PRM_SPEED, 1f);
		StartCoroutine(TrySlope(blockS, callback));
	}

	protected IEnumerator TrySlope(BlockInfo blockS, UnityAction callback)
	{
		var nowBlock = currentBlock;

		// Steps onto the slope block and back again, so the character ends on the block it started
		// from.
		yield return StartCoroutine(Move(blockS));
		yield return StartCoroutine(Move(nowBlock));
			
		currentBlock.OnCharacterStop(this);

		// 움직이지 못했을 때
		if (isCanceling) {
			OnCanceledMove();
			yield break;
		}
			
		OnFinishedTrySlope(callback);
	}

	protected IEnumerator MoveRoute(List<BlockInfo> routeList, BlockInfo selectedBlock, UnityAction callback)
	{
		bool isEnemyOnNextBlock = false;

		BlockInfo dstBlock = null;
		BlockInfo stopBlock = null;

		for (int i = 0; i < routeList.Count; i++) {
			dstBlock = routeList[i];

			stopBlock = null;
			nextBlock = null;

			//mudBlock
			if (dstBlock.isS) {
				// For an isS block, the enemy check and nextBlock use the block from
				// GetStoppableBlock, while the walk itself still targets dstBlock.
				stopBlock = routeFinder.GetStoppableBlock(dstBlock);
			}

			//If enemy exists on next block, cancel move
			if (stopBlock != null) {
				isEnemyOnNextBlock = levelManager.ExistEnemy(stopBlock);
			}
			else {
				isEnemyOnNextBlock = levelManager.ExistEnemy(dstBlock);
			}

			if (isEnemyOnNextBlock) {
				OnFinishedMove(callback);
				yield break;
			}

			if (!CanMove(dstBlock)) {
				OnFinishedMove(callback);
				yield break;
			}

			//mudBlock
			if (stopBlock != null) {
				nextBlock = stopBlock;
			}
			else {
				nextBlock = dstBlock;
			}

			yield return StartCoroutine(Move(dstBlock));
			// One step per block actually walked; a route cut short by an enemy or by CanMove
			// counts only the blocks before that point.
			UpdateSteps();

			//Cancel moew
			if (isCanceling && !currentBlock.isS) {
				OnCanceledMove();
				yield break;
			}

			// Pauses by stopping this same iterator, which halts at the yield below. Update's
			// StartCoroutine(moveCoroutine) then continues with the next route block. The move
			// never pauses on an isS block.
			if (ui.waitingItem != null || ui.draggingItem != null) {
				if (!currentBlock.isS) {
					isPaused = true;
					StopCoroutine(moveCoroutine);
					yield return null;
				}
			}
		}
			
		// Check Try Slope
		var slopeBlock = RouteFinder.CheckTrySlope(routeList, currentBlock, selectedBlock);
		if (slopeBlock != null) {
			StartTrySlope(slopeBlock, callback);
			yield break;
		}

		OnFinishedMove(callback);
	}

	IEnumerator Warp(WarpPoint fromPoint, bool withSurprise, UnityAction callback)
	{
		// Check the warp-point is assigned.
		if (fromPoint == null) {
			OnFinishedWarp(callback);
			yield break;
		}

		var toBlock = fromPoint.linkPoint.currentBlock.blockInfo;

		// Check the enemy exists on next block, then cancel move
		if (levelManager.ExistEnemy(toBlock)) {
			OnFinishedWarp(callback);
			yield break;
		}

		nextBlock = toBlock;

		if (withSurprise) {
			animator.SetBool(PRM_IS_SURPRISED, true);
			yield return new WaitForSeconds(1f);
			animator.SetBool(PRM_IS_SURPRISED, false);
		}

		BlockInfo fromBlock = fromPoint.currentBlock.blockInfo;

		state = CharacterState.Warping;

		yield return new WaitForSeconds(0.3f);
		transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
		ui.effects.PlayWarp();

		//Warp current pos -> warp-point pos
		Vector3 fromDownPos = fromBlock.groundPosition.center + Vector3.down * 1f * LevelManager.scale;

		Vector3 toDownPos = toBlock.groundPosition.center + Vector3.down * 1f * LevelManager.scale;

		float startTime = Time.time;
		Vector3 moveDistance = fromDownPos - transform.position;
		float duration = moveDistance.magnitude / speed;
		while ((Time.time - startTime) < duration) {
			// Each frame adds a slice of the distance sized by deltaTime/duration. With a linear
			// curve, the slices add up to about the whole distance: for example, 1 unit at speed 2
			// gives 0.5 s, or roughly 1/30 of the distance per frame at 60 fps. The position is
			// then snapped.
			transform.position += moveDistance * animCurve.Evaluate(Time.deltaTime / duration);
			yield return null;
		}

		fromBlock.OnCharacterExit(this);

		transform.position = toDownPos;
			
		//panelPosition
		if (!LevelManager.IsPanelOpened(toBlock)) {
			//Wait for next warp
			WaitForWarp(toBlock);
			// Hidden while waiting; ContinueWarp makes it visible again.
			gameObject.SetActive(false);

			levelManager.OpenPanel(toBlock.containerId, toBlock.panelId);

			//Pause warp
			StopCoroutine(warpCoroutine);

			yield return null;
		}

		ui.effects.PlayWarp();

		//When opened panel, warp warp-point pos -> dst-block pos
		startTime = Time.time;
		moveDistance = toBlock.groundPosition.center - transform.position;
		duration = moveDistance.magnitude / speed;
		while ((Time.time - startTime) < duration) {
			transform.position += moveDistance * animCurve.Evaluate(Time.deltaTime / duration);
			yield return null;
		}

		transform.position = toBlock.groundPosition.center;

		// The character is registered on the destination block only after it has risen to that
		// block's center.
		currentBlock = toBlock;
		toWarpBlock = null;
		warpCoroutine = null;

		state = CharacterState.Idle;
			
		toBlock.OnCharacterStop(this);
			
		var warpPoint = toBlock.GetItem(ItemType.WARP_POINT);
		if (warpPoint != null) {
			((WarpPoint)warpPoint).OnPlayerWarped();
		}

		UpdateSteps();

		OnFinishedWarp(callback);
	}

	public WarpPoint CheckWarpPoint()
	{
		// Only the topmost item counts, and it must be an opened warp point.
		var topItem = currentBlock.GetTopItem(); 
		if (topItem != null && topItem.type == ItemType.WARP_POINT && ((WarpPoint)topItem).isOpened) {
			return (WarpPoint)topItem;
		}

		return null;
	}

	void UpdateSteps()
	{
		steps++;

		// steps is at least 1 here, so this branch picks the singular label. The "#,0" format adds
		// group separators; for example, 1234 gives "1,234 steps" in a culture that uses commas.
		if (steps <= 1) {
			ui.controls.stepsText.text = steps.ToString("#,0") + " step";
		}
		else {
			ui.controls.stepsText.text = steps.ToString("#,0") + " steps";
		}
	}

}
