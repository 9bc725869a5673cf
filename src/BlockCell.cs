/*
 * Holds a block's grid row and column and compares cells by those values.
 */
using UnityEngine;

[System.Serializable]
public class BlockCell
{
	public int row;
	public int col;

	public BlockCell(int row, int col)
	{
		this.row = row;
		this.col = col;
	}

	public override bool Equals(object obj)
	{
		// A null argument throws on field access; a non-BlockCell argument throws on the cast.
		BlockCell target = (BlockCell)obj;
		return row == target.row && col == target.col;
	}
}
