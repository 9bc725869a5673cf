/*
 * Builds one grid block and relays events to it: NewInstance picks a Block subclass from flags in
 * BlockInfo, and that subclass's CreateBlock fills floorMesh and wallMesh. Texture coordinates
 * come from a 3×3 atlas, where each cell is uvUnit wide. Highlighting, the card's open and close
 * motion, and activation all pass from the block to its meshes, then to the items and character
 * held in blockInfo. The attribute class keeps nothing from its argument.
 */
using UnityEngine;
using System;

public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
	public MonoPInvokeCallbackAttribute(Type type)
	{

	}
}

public abstract class Block : MonoBehaviour
{
	[HideInInspector]
	public BlockPanel blockPanel;

	protected MeshObject floorMesh;
	protected MeshObject wallMesh;

	public BlockInfo blockInfo;

	/// <summary>
	/// Extra half-cell of height under every floor, added into BlockF's height and used to shorten
	/// the lowest wall texture.
	/// </summary>
	protected static float blockBottom = 0.5f;
	protected static float uvUnit = 0.333333333f;
	/// <summary>
	/// The floor uses the top-left atlas cell, and the walls use the bottom row, in columns 0, 1
	/// and 2.
	/// </summary>
	protected static Vector2[] floorUvs = GetBlockUvs(0.0f, uvUnit * 2);
	protected static Vector2[] wallUvs = GetBlockUvs(0.0f, 0.0f);
	protected static Vector2[] wallBottomUvs = GetBlockUvs(0.0f, 0.0f);
	protected static Vector2[] wallUvsR2 = GetBlockUvs(uvUnit * 2, 0.0f);
	protected static Vector2[] wallUvsL2 = GetBlockUvs(uvUnit, 0.0f);

	/// <summary>
	/// Returns an atlas cell's corners in the order top-left, bottom-left, top-right, bottom-right.
	/// For example, (0, 2/3) gives (0,1), (0,2/3), (1/3,1), (1/3,2/3).
	/// </summary>
	protected static Vector2[] GetBlockUvs(float offsetX, float offsetY)
	{
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(offsetX, offsetY + uvUnit);
		uvs[1] = new Vector2(offsetX, offsetY);
		uvs[2] = new Vector2(offsetX + uvUnit, offsetY + uvUnit);
		uvs[3] = new Vector2(offsetX + uvUnit, offsetY);

		return uvs;
	}

	/// <summary>
	/// Keeps the top edge and lifts the bottom edge to uvUnit*(blockBottom/LevelManager.scale)
	/// below it, so the texture fits a wall face cut short at the base.
	/// </summary>
	protected static Vector2[] ConvBottomBlockUvs(Vector2[] srcUvs)
	{
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(srcUvs[0].x, srcUvs[0].y);
		uvs[1] = new Vector2(srcUvs[1].x, srcUvs[0].y - uvUnit * (blockBottom / LevelManager.scale));
		uvs[2] = new Vector2(srcUvs[2].x, srcUvs[2].y);
		uvs[3] = new Vector2(srcUvs[3].x, srcUvs[2].y - uvUnit * (blockBottom / LevelManager.scale));

		return uvs;
	}

	/// <summary>
	/// Flags are checked in the order isF, isK, isS, so the first true one wins. If none is set, no
	/// GameObject is made and null is returned. CreateBlock is not called here.
	/// </summary>
	public static Block NewInstance(BlockInfo blockInfo)
	{
		GameObject go = null;
		Block block = null;
		if (blockInfo.isF)
		{
			go = new GameObject(blockInfo.localCell.col + "_F");
			block = go.AddComponent<BlockF>();
		}
		else if (blockInfo.isK)
		{
			go = new GameObject(blockInfo.localCell.col + "_K");
			block = go.AddComponent<BlockK>();
		}
		else if (blockInfo.isS)
		{
			go = new GameObject(blockInfo.localCell.col + "_S");
			block = go.AddComponent<BlockS>();
		}

		if (block != null)
		{
			block.blockInfo = blockInfo;
			block.Init();
		}

		return block;
	}

	public virtual void Init()
	{
		blockInfo.Init();
	}

	/// <summary>
	/// Does nothing here. Subclasses build the meshes and colliders.
	/// </summary>
	public virtual void CreateBlock(float scale, LevelConfig levelConfig)
	{
	}

	public virtual void AddItem(Item item)
	{
		blockInfo.AddItem(item);
	}

	public virtual void RemoveItem(Item item)
	{
		blockInfo.RemoveItem(item);
	}

	public virtual void OnBrokenItem(Item item)
	{
		blockInfo.OnBrokenItem(item);
	}

	/// <summary>
	/// Swaps the floor material, then highlights stacked items in list order. It stops at the
	/// dragged item, so that item and every item after it keep their state. A null draggingItem
	/// highlights them all.
	/// </summary>
	public void HighlightFloor(bool isON, LevelConfig levelConfig, Item draggingItem)
	{
		if (floorMesh != null)
		{
			if (isON)
			{
				floorMesh.SetMaterial(levelConfig.blockHighlightMaterial);
			}
			else
			{
				floorMesh.SetMaterial(levelConfig.blockMaterial);
			}
		}

		for (int i = 0; i < blockInfo.stackableItems.Count; i++)
		{
			if (draggingItem == blockInfo.stackableItems[i])
			{
				break;
			}
			blockInfo.stackableItems[i].HighlightFloor(isON);
		}
	}

	/// <summary>
	/// Same as HighlightFloor, but for the wall mesh and each item's wall.
	/// </summary>
	public void HighlightWall(bool isON, LevelConfig levelConfig, Item draggingItem)
	{
		if (wallMesh != null)
		{
			if (isON)
			{
				wallMesh.SetMaterial(levelConfig.blockHighlightMaterial);
			}
			else
			{
				wallMesh.SetMaterial(levelConfig.blockMaterial);
			}
		}

		for (int i = 0; i < blockInfo.stackableItems.Count; i++)
		{
			if (draggingItem == blockInfo.stackableItems[i])
			{
				break;
			}
			blockInfo.stackableItems[i].HighlightWall(isON);
		}
	}

	/// <summary>
	/// Meshes receive only sin and cos, while items and the character also receive scale and angle.
	/// </summary>
	public void OpenCloseUpper(float scale, float angle, float sin, float cos)
	{
		if (floorMesh != null)
		{
			floorMesh.OpenCloseUpper(sin, cos);
		}

		if (wallMesh != null)
		{
			wallMesh.OpenCloseUpper(sin, cos);
		}

		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OpenCloseUpper(scale, angle, sin, cos);
		}

		if (blockInfo.character != null)
		{
			blockInfo.character.OpenCloseUpper(scale, angle, sin, cos);
		}
	}

	/// <summary>
	/// Unlike the upper half, meshes here also get scale times LevelManager.panelRowCount; for
	/// example, 1 × 5 rows gives 5.
	/// </summary>
	public void OpenCloseLower(float scale, float angle, float sin, float cos)
	{
		if (floorMesh != null)
		{
			floorMesh.OpenCloseLower(sin, cos, scale * LevelManager.panelRowCount);
		}

		if (wallMesh != null)
		{
			wallMesh.OpenCloseLower(sin, cos, scale * LevelManager.panelRowCount);
		}

		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OpenCloseLower(scale, angle, sin, cos);
		}

		if (blockInfo.character != null)
		{
			blockInfo.character.OpenCloseLower(scale, angle, sin, cos);
		}
	}

	/// <summary>
	/// The character is notified before the items, in each of the four panel events.
	/// </summary>
	public void OnStartOpenPanel(float startAngle)
	{
		if (blockInfo.character != null)
		{
			blockInfo.character.OnStartOpenPanel(startAngle);
		}
		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OnStartOpenPanel(startAngle);
		}
	}

	public void OnFinishOpenPanel()
	{
		if (blockInfo.character != null)
		{
			blockInfo.character.OnFinishOpenPanel();
		}
		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OnFinishOpenPanel();
		}
	}

	public void OnStartClosePanel(float startAngle)
	{
		if (blockInfo.character != null)
		{
			blockInfo.character.OnStartClosePanel(startAngle);
		}
		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OnStartClosePanel(startAngle);
		}
	}

	public void OnFinishClosePanel()
	{
		if (blockInfo.character != null)
		{
			blockInfo.character.OnFinishClosePanel();
		}
		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].OnFinishClosePanel();
		}
	}

	/// <summary>
	/// Toggles only the items and the character. The block's own GameObject and meshes stay as they
	/// are.
	/// </summary>
	public void SetActive(bool active)
	{
		for (int i = 0; i < blockInfo.items.Count; i++)
		{
			blockInfo.items[i].gameObject.SetActive(active);
		}
		if (blockInfo.character != null)
		{
			blockInfo.character.gameObject.SetActive(active);
		}
	}
}
