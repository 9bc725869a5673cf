/*
 * Scripted tutorial that walks the player through an ordered list of operations, each aimed at a
 * block, an item or a panel, and moves a shared on-screen Pointer to show where to tap or drag.
 * StartNextOperation resolves each target through LevelManager and places the pointer. The input
 * code asks IsTarget so that only the current target responds, and it reports taps, drops, panel
 * openings and finished moves back through the On callbacks, which advance when the step is met.
 * After the last operation the pointer is stopped and hidden.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Only the target field matching targetType is read for a step; the other two are ignored.
	/// </summary>
	[System.Serializable]
	public class Operation
	{
		public enum TargetType
		{
			Block,
			Item,
			Panel
		}

		public TargetType targetType;
		public BlockTarget block;
		public ItemTarget item;
		public PanelTarget panel;
	}
	
	[System.Serializable]
	public class BlockTarget
	{
		public BlockPosition position;
	}

	[System.Serializable]
	public class ItemTarget
	{
		public BlockPosition position;
		/// <summary>
		/// Index into the source block's items list; an index at or past its count leaves the step
		/// without a target item, so no drag hint is shown.
		/// </summary>
		public int index;
		public BlockPosition toPosition;
	}
	
	[System.Serializable]
	public class PanelTarget
	{
		public int containerId;
		public int panelId;
	}

	public Operation[] operations;
	Operation currentOperation = null;
	Pointer pointer = null;

	/// <summary>
	/// Starts at -1 because StartNextOperation increments before reading, so the first operation
	/// used is index 0.
	/// </summary>
	int operationIndex = -1;

	Block targetBlock = null;
	Item targetItem = null;
	PanelButton targetPanel = null;

	Vector3 itemFromPosition;
	Vector3 itemToPosition;

	void Start()
	{
		GameObject canvas = GameObject.Find ("Canvas");
		pointer = canvas.transform.FindChild ("Pointer").GetComponent<Pointer> ();
	}

	/// <summary>
	/// Destroy(pointer) removes the Pointer component, not the GameObject it sits on.
	/// </summary>
	void OnDestroy()
	{
		StopTutorial ();
		Destroy (pointer);
	}

	public void StartTutorial()
	{
		operationIndex = -1;
		StartNextOperation ();
	}

	public void StopTutorial()
	{
		if (pointer != null) {
			pointer.Stop ();
			pointer.gameObject.SetActive(false);
		}
	}

	public bool IsTarget(Item item)
	{
		if (currentOperation.targetType != Operation.TargetType.Item) {
			return false;
		}
		return (item == targetItem);
	}

	public bool IsTarget(BlockInfo blockInfo)
	{
		if (currentOperation.targetType != Operation.TargetType.Block) {
			return false;
		}
		return (blockInfo == targetBlock.blockInfo);
	}

	public bool IsTarget(Block block)
	{
		if (currentOperation.targetType != Operation.TargetType.Block) {
			return false;
		}
		return (block == targetBlock);
	}

	/// <summary>
	/// Panel taps also count during Block steps, because a block whose panel is closed first needs
	/// that panel opened; StartNextOperation sets targetPanel for that case.
	/// </summary>
	public bool IsTarget(PanelButton panelButton)
	{
		if (currentOperation.targetType == Operation.TargetType.Panel || currentOperation.targetType == Operation.TargetType.Block) {
			return (panelButton == targetPanel);
		} else {
			return false;
		}
	}

	/// <summary>
	/// Moves the pointer to the drop spot that UpdateItemDragPosition computed for the current
	/// step.
	/// </summary>
	public void OnStartDraggingItem(Item item)
	{
		pointer.SetPosition (itemToPosition, Quaternion.identity, "Here");
	}

	/// <summary>
	/// Advances only if the item landed on the operation's toPosition; otherwise it recomputes the
	/// drag points from the item's new place and replays the drag hint.
	/// </summary>
	public virtual void OnDroppedItem(Item item)
	{
		if (!IsTarget (item)) return;

		if (currentOperation.item.toPosition.Equals (item.currentBlock.blockInfo)) {
			StartNextOperation ();
		} else {
			UpdateItemDragPosition ();
			pointer.StartDrag (itemFromPosition, itemToPosition);
		}
	}

	/// <summary>
	/// Hides the pointer but does not advance the step; a Block step completes when
	/// OnPlayerFinishedMove sees the player standing on the target block.
	/// </summary>
	public void OnTapBlockFloor(Block block)
	{
		if (!IsTarget (block)) return;

		if (targetBlock == block) {
			pointer.gameObject.SetActive(false);
		}
	}

	public void OnTapPanel(PanelButton panelButton)
	{
		if (!IsTarget (panelButton)) return;

		pointer.Stop();
		pointer.gameObject.SetActive(false);
	}

	/// <summary>
	/// If the container matches but the panel is wrong, the pointer is shown again. For Block
	/// steps, opening the right panel moves the pointer onto the block's ground center, rotated 180
	/// degrees about Z, without advancing.
	/// </summary>
	public void OnOpenedPanel(int containerId, int panelId)
	{
		if (currentOperation == null) return;

		if (currentOperation.targetType == Operation.TargetType.Panel) {
			if (currentOperation.panel.containerId == containerId) {
				if (currentOperation.panel.panelId == panelId) {
					StartNextOperation();
				} else {
					pointer.gameObject.SetActive(true);
				}
			}
		} else if (currentOperation.targetType == Operation.TargetType.Block) {
			if (targetBlock.blockInfo.containerId == containerId) {
				if (targetBlock.blockInfo.panelId == panelId) {
					pointer.SetPosition(targetBlock.blockInfo.groundPosition.center, 
					                    Quaternion.Euler(new Vector3(0, 0, 180)), 
					                    "Tap");
				} else {
					pointer.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Completes Block steps only, because IsTarget(Block) returns false for the other step types.
	/// </summary>
	public void OnPlayerFinishedMove(Player player)
	{
		if (IsTarget (player.currentBlock)) {
			StartNextOperation ();
		}
	}

	void StartNextOperation()
	{
		// Past the last operation, or when there are none (for length 0 the check is -1 >= -1),
		// the pointer is stopped and hidden and the index stays as it is.
		if (operationIndex >= operations.Length - 1) {
			pointer.Stop();
			pointer.gameObject.SetActive(false);
			return;
		}

		// Clearing all three targets first means a previous step's target no longer matches
		// IsTarget.
		targetBlock = null;
		targetPanel = null;
		targetItem = null;

		operationIndex++;
		currentOperation = operations [operationIndex];

		if (currentOperation.targetType == Operation.TargetType.Block) {
			targetBlock = LevelManager.GetBlock (currentOperation.block.position);
			if (targetBlock != null) {
				// If the block's panel is already open, the pointer goes to the block's floor;
				// otherwise it goes to the panel button that must be tapped first, offset 0.2
				// along -Z.
				if (LevelManager.IsPanelOpened (targetBlock.blockInfo)) {
					pointer.SetPosition (targetBlock.blockInfo.groundPosition.center, 
					                     Quaternion.Euler (new Vector3 (0, 0, 180)), 
					                     "Tap");
				} else {
					targetPanel = LevelManager.GetPanelContainer (targetBlock.blockInfo).GetPanelButton (targetBlock.blockInfo.panelId);
					if (targetPanel != null) {
						pointer.SetPosition (targetPanel.transform.position + Vector3.back * 0.2f, 
						                     Quaternion.identity, 
						                     "Tap");
					}
				}
			}
		} else if (currentOperation.targetType == Operation.TargetType.Panel) {
			targetPanel = LevelManager.GetPanelContainer (currentOperation.panel.containerId).GetPanelButton (currentOperation.panel.panelId);
			if (targetPanel != null) {
				pointer.SetPosition (targetPanel.transform.position + Vector3.back * 0.2f, 
				                     Quaternion.identity, 
				                     "Tap");
			}
		} else if (currentOperation.targetType == Operation.TargetType.Item) {
			targetItem = null;
			BlockInfo blockInfo = LevelManager.GetBlockInfo (currentOperation.item.position);
			if (currentOperation.item.index < blockInfo.items.Count) {
				targetItem = blockInfo.items[currentOperation.item.index];
			}
			if (targetItem != null) {
				UpdateItemDragPosition ();
				pointer.StartDrag (itemFromPosition, itemToPosition);
			}
		}
	}

	/// <summary>
	/// For wall items, the offset is half the item height up and 0.1 times scale along -Z, aimed at
	/// the destination's forward point. For floor items it is (0, 0.5, -0.5) times scale, aimed at
	/// the center; for example, with scale 1 and deployPosition (2, 0, 3) the start point is (2,
	/// 0.5, 2.5).
	/// </summary>
	void UpdateItemDragPosition ()
	{
		BlockInfo toBlockInfo = LevelManager.GetBlockInfo (currentOperation.item.toPosition);
		if (targetItem != null) {
			if (targetItem.isWallItem) {
				float height = targetItem.height / 2;
				Vector3 offset = new Vector3(0, height, -0.1f * LevelManager.scale);
				itemFromPosition = targetItem.deployPosition + offset;
				itemToPosition = toBlockInfo.groundPosition.forward + offset;
			} else {
				Vector3 offset = new Vector3(0, 0.5f, -0.5f) * LevelManager.scale;
				itemFromPosition = targetItem.deployPosition + offset;
				itemToPosition = toBlockInfo.groundPosition.center + offset;
			}
		}
	}

}
