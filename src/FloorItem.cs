/*
 * Places an item on a block or on top of a stack, with parentItem pointing at the stackable it
 * rests on. Deploy first detaches the item from its old parent. It then finds the destination's
 * top stackable and, after the base deployment, asks that item to take this one. The parent
 * callbacks make the item follow its parent when the parent moves, or drop onto the grandparent
 * when the parent breaks.
 */
using UnityEngine;
using System.Collections;

public class FloorItem : Item
{
	[HideInInspector] public StackableItem parentItem;

	protected override void Init()
	{
		base.Init();
		isFloorItem = true;
		parentItem = null;
	}

	public override void OnStartUse ()
	{
		base.OnStartUse ();

		// A negative useLimit leaves the material unchanged; otherwise useLevel indexes the shared
		// material list.
		if (useLimit < 0) {
			return;
		}

		itemRenderer.material = AppManager.instance.itemMaterials [useLevel];
	}

	protected override void Break()
	{
		currentBlock.RemoveItem (this);

		if (parentItem != null) {
			parentItem.RemoveItem (this);
		}

		base.Break();
	}

	public override bool IsDeployable(BlockInfo target)
	{
		if(target.isF && !LevelManager.instance.ExistCharacter(target)) {
			return true;
		}
		return false;
	}

	public override void Deploy(Block dstBlock)
	{
		Block prevBlock = currentBlock;

		if (parentItem != null) {
			parentItem.RemoveItem(this);
		}

		// Looked up before base.Deploy runs, so it is the top item already on the destination.
		StackableItem topItem = null;
		if(dstBlock != null) {
			topItem = dstBlock.blockInfo.GetTopStackableItem();
		}

		base.Deploy(dstBlock);
		
		// Skipped for stackable items.
		if(!isStackableItem) {
			UpdateMoveInfo(prevBlock, dstBlock);
		}

		if(topItem != null) {				
			topItem.PutItem(this);
		}
	}

	/// <summary>
	/// Moves the block registration from the old block to the parent's block, and records the
	/// stacked position as the deploy position.
	/// </summary>
	public virtual void OnParentItemDeployed(StackableItem parentItem)
	{
		if (currentBlock != null) {
			currentBlock.RemoveItem(this);
		}

		currentBlock = parentItem.currentBlock;

		SetPositionByParentItem(parentItem);
		deployPosition = transform.position;

		currentBlock.AddItem(this);
	}

	public void StartFallDown(float downHeight)
	{
		StartCoroutine(FallDown(downHeight));
	}

	private IEnumerator FallDown(float downHeight)
	{
		// Waits half a second, then moves for about half a second. Lerping from the current
		// position makes the motion ease out, and the final assignment snaps the item exactly to
		// the target. At 60 fps, time grows by about 0.033 each frame, so the move takes about 30
		// frames.
		yield return new WaitForSeconds(0.5f);

		Vector3 dstPos = transform.position + Vector3.down * downHeight;
		float time = 0f;
		float duration = 0.5f;

		while(time < 1f) {
			time += Time.deltaTime / duration;
			transform.position = Vector3.Lerp(transform.position, dstPos, time);
			yield return null;
		}

		transform.position = dstPos;

		deployPosition = transform.position;
		effects.PlayDeploy(deployPosition);
	}

	/// <summary>
	/// Hands the item to the grandparent's PutItem when there is one; otherwise the item is left
	/// without a parent.
	/// </summary>
	public virtual void OnParentItemBroken(StackableItem parentItem)
	{
		if(parentItem.parentItem != null) {
			parentItem.parentItem.PutItem(this);
		} else {
			this.parentItem = null;
		}
	}

	public virtual void SetPositionByParentItem(StackableItem parentItem)
	{
		// For example, a height of 1 and a scale of 2 place the item 2 units above its parent's
		// position.
		transform.position = parentItem.transform.position + Vector3.up * parentItem.height * LevelManager.scale;
	}

	protected void UpdateMoveInfo(Block prevBlock, Block dstBlock)
	{
		if(prevBlock != null) {
			LevelManager.UpdateMoveInfo (prevBlock.blockInfo, true, true, true, true);
		}
		if(dstBlock != null) {
			LevelManager.UpdateMoveInfo (dstBlock.blockInfo, true, true, true, true);
		}
	}
}
