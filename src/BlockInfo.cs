/*
 * Holds a block's encoded shape, its items, its occupant and its floor points, and decides which
 * neighbouring blocks a character can step to. The constructor decodes the shape string, and the
 * block meshes later report floor points through SetLocalFloorPosition. Those points become world
 * positions and then ground positions raised by any stacked items. UpdateAllSide asks LevelManager
 * for each neighbour and fills canMove from per-side checks, which compare obstacles and edge
 * heights. Adding or removing items rebuilds the item bit flags and the ground height, and
 * character events lock the block and are forwarded to its top stackable item.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BlockInfo : BlockPosition
{
	/// <summary>
	/// Indexed by the SIDE_ constants below, through UpdateSide.
	/// </summary>
	public bool[] canMove = new bool[4];		//F, R, L, B

	private static Dictionary<string, int> dic;

	/// <summary>
	/// type packs three fields: the low 8 bits hold the kind, bits 8-9 the height, and bit 10 the
	/// direction.
	/// </summary>
	private static int MSK_TYPE = 0xFF;					//(1111 1111) 
	private static int TYPE_N = 0;						//Normal(0000 0000)   
	private static int TYPE_F = 1;						//Flat(0000 0001)
	private static int TYPE_K = 2;						//Kink(0000 0010)
	private static int TYPE_S = 4;						//Skew(0000 0100)

	private static int MSK_HEIGHT = 0x300;				//(0011 0000 0000)
	private static int HEIGHT_0 = 0;						//(0000 0000 0000)
	private static int HEIGHT_1 = 0x100;				//(0001 0000 0000)
	private static int HEIGHT_2 = 0x200;				//(0010 0000 0000)

	private static int MSK_DIRECT = 0x400;				//(0100 0000 0000)
	private static int DIRECT_L = 0;						//(0000 0000 0000)
	private static int DIRECT_R = 0x400;				//(0100 0000 0000)

	public static int N = TYPE_N;

	public static int F0 = TYPE_F | HEIGHT_0;
	public static int F1 = TYPE_F | HEIGHT_1;
	public static int F2 = TYPE_F | HEIGHT_2;

	/// <summary>
	/// For example, KR2 is 2 | 0x400 | 0x200 = 0x602, which reads back as isK, isDirectR and
	/// localHeight 2.
	/// </summary>
	public static int KR1 = TYPE_K | DIRECT_R | HEIGHT_1;
	public static int KR2 = TYPE_K | DIRECT_R | HEIGHT_2;

	public static int KL1 = TYPE_K | DIRECT_L | HEIGHT_1;
	public static int KL2 = TYPE_K | DIRECT_L | HEIGHT_2;

	public static int SR1 = TYPE_S | DIRECT_R | HEIGHT_1;
	public static int SR2 = TYPE_S | DIRECT_R | HEIGHT_2;

	public static int SL1 = TYPE_S | DIRECT_L | HEIGHT_1;
	public static int SL2 = TYPE_S | DIRECT_L | HEIGHT_2;

	public static int SIDE_L = 0;
	public static int SIDE_R = 1;
	public static int SIDE_F = 2;
	public static int SIDE_B = 3;

	// temporal data
	[HideInInspector] public int type;							//description follows block type
	[HideInInspector] public bool isStart = false;					//block start or not
	[HideInInspector] public bool isGoal = false;						//block goal or not
	[HideInInspector] public bool isItemDeployable = false;
	[HideInInspector] public bool isItemDraggable = false;
	[HideInInspector] public bool isLocked;

	/// <summary>
	/// floorPosition is world space, localFloorPosition is relative to the block's transform, and
	/// groundPosition is floorPosition raised by the stacked item heights.
	/// </summary>
	[HideInInspector] public FloorPosition floorPosition;
	[HideInInspector] public FloorPosition localFloorPosition;
	[HideInInspector] public FloorPosition groundPosition;

	/// <summary>
	/// The OR of ItemType.ID over every item in items, rebuilt after each add or remove.
	/// </summary>
	[HideInInspector] public int itemsFlag;
	/// <summary>
	/// Kept in insertion order; the Top lookups scan from the end, so the most recently added item
	/// counts as the top one.
	/// </summary>
	[HideInInspector] public List<Item> items = new List<Item> ();
	[HideInInspector] public List<StackableItem> stackableItems = new List<StackableItem> ();
	[HideInInspector] public GameCharacter character;

	[HideInInspector]
	public bool isF
	{
		get
		{
			return (type & MSK_TYPE) == TYPE_F;
		}
	}

	[HideInInspector]
	public bool isK
	{
		get
		{
			return (type & MSK_TYPE) == TYPE_K;
		}
	}

	[HideInInspector]
	public bool isS
	{
		get
		{
			return (type & MSK_TYPE) == TYPE_S;
		}
	}

	[HideInInspector]
	public bool isDirectL
	{
		get
		{
			// Direction L is the absence of bit 10, so this is also true for N and F types, which
			// carry no direction.
			return (type & MSK_DIRECT) == DIRECT_L;
		}
	}

	[HideInInspector]
	public bool isDirectR
	{
		get
		{
			return (type & MSK_DIRECT) == DIRECT_R;
		}
	}

	[HideInInspector]
	public int localHeight
	{
		get
		{
			// Yields 0, 1 or 2; for example, 0x602 & 0x300 is 0x200, which shifted right by 8
			// gives 2.
			return (type & MSK_HEIGHT) >> 8;
		}
	}

	public BlockInfo (string typeString, int containerId, int panelId, int localRow, int localCol)
		: base (containerId, panelId, localRow, localCol)
	{
		SetType (typeString);

		// These must exist before Init, which recomputes groundPosition from floorPosition.
		floorPosition = new FloorPosition ();
		localFloorPosition = new FloorPosition ();
		groundPosition = new FloorPosition ();

		Init ();
	}

	/// <summary>
	/// Resets the per-play state: no character, no items, and every side blocked until
	/// UpdateAllSide runs. The ground falls back to the bare floor because the stackable list is
	/// empty.
	/// </summary>
	public void Init ()
	{
		character = null;

		itemsFlag = 0;
		isItemDeployable = false;

		for (int i = 0; i < items.Count; i++)
		{
			items [i] = null;
		}
		items.Clear ();

		for (int i = 0; i < stackableItems.Count; i++)
		{
			stackableItems [i] = null;
		}
		stackableItems.Clear ();

		for (int i = 0; i < canMove.Length; i++)
		{
			canMove [i] = false;
		}

		UpdateGroundPosition (LevelManager.scale);
	}

	/// <summary>
	/// Any string not listed leaves type at 0, which reads as N.
	/// </summary>
	private void SetType (string typeString)
	{
		switch (typeString)
		{
			case "N":
			type = N;
			break;
			
			case "F0":
			type = F0;
			break;
			
			case "F1":
			type = F1;
			break;
			
			case "F2":
			type = F2;
			break;
			
			case "KR1":
			type = KR1;
			break;
			
			case "KR2":
			type = KR2;
			break;
			
			case "KL1":
			type = KL1;
			break;
			
			case "KL2":
			type = KL2;
			break;
			
			case "SR1":
			type = SR1;
			break;
			
			case "SR2":
			type = SR2;
			break;
			
			case "SL1":
			type = SL1;
			break;
			
			case "SL2":
			type = SL2;
			break;
		}
	}

	/// <summary>
	/// Records the block-relative floor points, then rebuilds the world and ground points from the
	/// block's current transform.
	/// </summary>
	public void SetLocalFloorPosition (Block block, Vector3 center, float scale)
	{
		localFloorPosition.Set (center, scale);
		UpdateFloorPosition (block, scale);
	}

	public void SetLocalFloorPosition (Block block, Vector3 center, float[] heights, float scale)
	{
		localFloorPosition.Set (center, heights, scale);
		UpdateFloorPosition (block, scale);
	}

	/// <summary>
	/// Asks LevelManager for the neighbour in each of the four directions; a null neighbour marks
	/// that side as blocked.
	/// </summary>
	public void UpdateAllSide ()
	{
		for (int i = 0; i < canMove.Length; i++)
		{
			BlockInfo side = LevelManager.GetSideBlockInfo (this, i);
			UpdateSide (side, i);
		}
	}

	public void UpdateSide (BlockInfo side, int sideId)
	{
		if (sideId == SIDE_L)
		{
			canMove [sideId] = CheckSideL (side);
		}
		else if (sideId == SIDE_R)
		{
			canMove [sideId] = CheckSideR (side);
		}
		else if (sideId == SIDE_F)
		{
			canMove [sideId] = CheckSideF (side);
		}
		else if (sideId == SIDE_B)
		{
			canMove [sideId] = CheckSideB (side);
		}
	}

	public bool HasItem (Item item)
	{
		return items.Contains (item);
	}

	/// <summary>
	/// True only when every bit of ItemType.ID for that type is present in itemsFlag.
	/// </summary>
	public bool HasItem (int itemType)
	{
		int itemId = ItemType.ID (itemType);
		return (itemsFlag & itemId) == itemId;
	}

	/// <summary>
	/// Returns the first item whose ID matches, or null if there is none.
	/// </summary>
	public Item GetItem (int type)
	{
		int typeId = ItemType.ID (type);

		for (int i = 0; i < items.Count; i++)
		{
			if (ItemType.ID (items [i].type) == typeId)
			{
				return items [i];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the most recently added floor item, skipping other kinds, or null.
	/// </summary>
	public Item GetTopItem ()
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			if (items [i].isFloorItem)
			{
				return items [i];
			}
		}

		return null;
	}

	public StackableItem GetTopStackableItem ()
	{
		if (stackableItems.Count > 0)
		{
			return stackableItems [stackableItems.Count - 1];
		}

		return null;
	}

	/// <summary>
	/// Stopping unlocks the block but keeps the character registered; entering locks it, and
	/// exiting unlocks it and clears the character.
	/// </summary>
	public void OnCharacterStop (GameCharacter character)
	{
		isLocked = false;
		this.character = character;

		if (stackableItems.Count > 0)
		{
			stackableItems [stackableItems.Count - 1].OnCharacterStop (character);
		}
	}

	public void OnCharacterEnter (GameCharacter character)
	{
		isLocked = true;
		this.character = character;

		if (stackableItems.Count > 0)
		{
			stackableItems [stackableItems.Count - 1].OnCharacterEnter (character);
		}
	}

	public void OnCharacterExit (GameCharacter character)
	{
		isLocked = false;
		this.character = null;

		if (stackableItems.Count > 0)
		{
			stackableItems [stackableItems.Count - 1].OnCharacterExit (character);
		}
	}

	/// <summary>
	/// A stackable item counts toward the ground height only once the top stackable item arrives,
	/// at which point the ground is recomputed over all stackables.
	/// </summary>
	public void AddItem (Item item)
	{
		items.Add (item);

		if (item.isStackableItem)
		{
			StackableItem stackableItem = (StackableItem)item;
			stackableItems.Add (stackableItem);

			if (stackableItem.isTopStackableItem)
			{
				UpdateGroundPosition (LevelManager.scale);
			}
		}

		UpdateItemsFlag ();
	}

	/// <summary>
	/// The index is taken before removal; afterwards, every floor item that was above the broken
	/// one drops by its height times the level scale. Broken items not found here cause nothing to
	/// fall, because RemoveItem returns early.
	/// </summary>
	public void OnBrokenItem (Item item)
	{
		int index = items.IndexOf (item);
		RemoveItem (item);

		if (index != -1)
		{
			for (int i = index; i < items.Count; i++)
			{
				if (items [i].isFloorItem)
				{
					((FloorItem)items [i]).StartFallDown (item.height * LevelManager.scale);
				}
			}
		}
	}

	/// <summary>
	/// Removing any stackable recomputes the ground, so characters and movement checks see the
	/// lower surface.
	/// </summary>
	public void RemoveItem (Item item)
	{
		if (!items.Contains (item))
		{
			return;
		}

		items.Remove (item);

		if (item.isStackableItem)
		{
			StackableItem stackableItem = (StackableItem)item;
			stackableItems.Remove (stackableItem);
			UpdateGroundPosition (LevelManager.scale);
		}

		UpdateItemsFlag ();
	}

	/// <summary>
	/// Deployable when the item's own rule allows this block and every item already here is covered
	/// by the item's CTL mask; an empty block (flag 0) always passes the mask test.
	/// </summary>
	public bool IsItemDeployable (Item item)
	{
		if (item.IsDeployable (this))
		{
			return (itemsFlag & ItemType.CTL (item.type)) == itemsFlag;
		}

		return false;
	}

	private void UpdateItemsFlag ()
	{
		itemsFlag = 0;

		for (int i = 0; i < items.Count; i++)
		{
			itemsFlag |= ItemType.ID (items [i].type);
		}
	}

	/// <summary>
	/// Local points are offsets from the block's world position; the ground must be rebuilt after
	/// them because it is derived from floorPosition.
	/// </summary>
	private void UpdateFloorPosition (Block block, float scale)
	{
		floorPosition.center = block.transform.position + localFloorPosition.center;
		floorPosition.left = block.transform.position + localFloorPosition.left;
		floorPosition.right = block.transform.position + localFloorPosition.right;
		floorPosition.forward = block.transform.position + localFloorPosition.forward;
		floorPosition.back = block.transform.position + localFloorPosition.back;

		UpdateGroundPosition (scale);
	}

	/// <summary>
	/// For example, two stackables of height 0.5 raise every ground point by 1.0 above the floor.
	/// </summary>
	private void UpdateGroundPosition (float scale)
	{
		float totalHeight = 0;
		for (int i = 0; i < stackableItems.Count; i++)
		{
			totalHeight += stackableItems [i].height;
		}

		groundPosition.Update (floorPosition, Vector3.up * totalHeight, scale);
	}

	/// <summary>
	/// Left moves are blocked if either this block or the neighbour is an S type with direction L.
	/// They are also blocked if the neighbour's top floor item is an obstacle.
	/// </summary>
	private bool CheckSideL (BlockInfo side)
	{
		if (side == null)
		{
			return false;
		}

		if (isS && isDirectL)
		{
			return false;
		}

		if (side.isS && side.isDirectL)
		{
			return false;
		}

		Item obstacleItem = side.GetTopItem ();
		if (obstacleItem != null && obstacleItem.isObstacleItem)
		{
			// 장애물이 있으면 갈수 없음
			return false;
		}

		// Compares this block's left edge with the neighbour's facing right edge; for example,
		// ground at 0.3 against 0.1 differs by 0.2, which is under 0.25, so the move is allowed.
		float height = Mathf.Abs (side.groundPosition.right.y - groundPosition.left.y);

		if (height < 0.25F)
		{
			return true;
		}

		return false;
	}

	private bool CheckSideR (BlockInfo side)
	{
		if (side == null)
		{
			return false;
		}

		if (isS && isDirectR)
		{
			return false;
		}

		if (side.isS && side.isDirectR)
		{
			return false;
		}

		Item obstacleItem = side.GetTopItem ();
		if (obstacleItem != null && obstacleItem.isObstacleItem)
		{
			// 장애물이 있으면 갈수 없음
			return false;
		}

		float height = Mathf.Abs (side.groundPosition.left.y - groundPosition.right.y);

		if (height < 0.25F)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Forward moves need both blocks to be F type; any other pairing returns false after the
	/// obstacle check.
	/// </summary>
	private bool CheckSideF (BlockInfo side)
	{
		if (side == null)
		{
			return false;
		}

		Item obstacleItem = side.GetTopItem ();
		if (obstacleItem != null && obstacleItem.isObstacleItem)
		{
			// 장애물이 있으면 갈수 없음
			return false;
		}

		if (isF && side.isF)
		{
			float height = 1.0F;
			Item item = GetItem (ItemType.LADDER);
			
			if (item != null)
			{
				ItemLadder ladder = (ItemLadder)item;
				
				// A ladder standing here that is not fixed allows the move regardless of height.
				if (!ladder.isFixed)
				{
					return true;
				}
				
				// With a fixed ladder, the ladder's top (this floor plus ladder height) must be
				// within 0.25 of the neighbour's ground.
				height = Mathf.Abs (side.groundPosition.center.y - (floorPosition.center.y + ladder.height));
			}
			else
			{
				height = Mathf.Abs (side.groundPosition.center.y - groundPosition.center.y);
			}
			
			if (height < 0.25F)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Mirrors CheckSideF, but the ladder is looked up on the neighbour, whose floor plus ladder
	/// height must meet this block's ground.
	/// </summary>
	private bool CheckSideB (BlockInfo side)
	{
		if (side == null)
		{
			return false;
		}

		Item obstacleItem = side.GetTopItem ();
		if (obstacleItem != null && obstacleItem.isObstacleItem)
		{
			// 장애물이 있으면 갈수 없음
			return false;
		}

		if (isF && side.isF)
		{
			float height = 1.0F;
			Item item = side.GetItem (ItemType.LADDER);
			
			if (item != null)
			{
				ItemLadder ladder = (ItemLadder)item;
				
				if (!ladder.isFixed)
				{
					return true;
				}
				
				height = Mathf.Abs (groundPosition.center.y - (side.floorPosition.center.y + ladder.height));
			}
			else
			{
				height = Mathf.Abs (groundPosition.center.y - side.groundPosition.center.y);
			}
			
			if (height < 0.25F)
			{
				return true;
			}
		}

		return false;
	}
}
