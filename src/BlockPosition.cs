/*
 * Holds where a block sits: container, panel, and row/column within the panel. It also derives the
 * cell's position across the whole level from these.
 */
using UnityEngine;

[System.Serializable]
public class BlockPosition
{
	public int containerId;
	public int panelId;									//panel id
	public BlockCell localCell;							//localRow, localCol - local position in panel
	[HideInInspector] public BlockCell cell;			//row, col - global position in total level
	
	public BlockPosition (int containerId, int panelId, int localRow, int localCol)
	{
		this.containerId = containerId;
		this.panelId = panelId;
		this.localCell = new BlockCell (localRow, localCol);
		
		UpdateCell ();
	}
	
	public void UpdateCell ()
	{
		// Rows are shared across containers, and columns are offset by whole containers; with
		// containerId 2, panelColCount 4 and localCol 1, the global column is 9.
		this.cell = new BlockCell (localCell.row, containerId * LevelManager.panelColCount + localCell.col);
	}
	
	/// <summary>
	/// Two positions are equal when container, panel and local cell match; the derived global cell
	/// is not compared.
	/// </summary>
	public override bool Equals (object obj)
	{
		BlockPosition blockPosition = (BlockPosition)obj;

		return (containerId.Equals (blockPosition.containerId)
		        && panelId.Equals (blockPosition.panelId)
		        && localCell.Equals (blockPosition.localCell));
	}
}
