/*
 * Stores five reference points on a block's top surface: the centre and the midpoints of the
 * front, back, left and right edges. BlockInfo keeps one of these each in local, world and ground
 * form.
 */
using UnityEngine;

[System.Serializable]
public class FloorPosition
{
	public Vector3 forward = Vector3.zero;
	public Vector3 back = Vector3.zero;
	public Vector3 left = Vector3.zero;
	public Vector3 right = Vector3.zero;
	public Vector3 center = Vector3.zero;

	public FloorPosition ()
	{
	}

	/// <summary>
	/// For a level floor, each edge point sits half a scale from the centre at the same height.
	/// </summary>
	public void Set (Vector3 centerPostion, float scale)
	{
		this.center = centerPostion;
		this.forward = centerPostion + Vector3.forward * scale / 2;
		this.back = centerPostion + Vector3.back * scale / 2;
		this.left = centerPostion + Vector3.left * scale / 2;
		this.right = centerPostion + Vector3.right * scale / 2;
	}

	/// <summary>
	/// The left and right points take their heights from the first and last entries; with centre y
	/// 2.5 and heights {2, 3}, left is at y 2 and right at y 3, while front and back stay at 2.5.
	/// </summary>
	public void Set (Vector3 centerPostion, float[] floorHeights, float scale)
	{
		this.center = centerPostion;
		this.forward = centerPostion + Vector3.forward * scale / 2;
		this.back = centerPostion + Vector3.back * scale / 2;

		this.left = centerPostion + Vector3.left * scale / 2 + Vector3.up * (floorHeights [0] - centerPostion.y);
		this.right = centerPostion + Vector3.right * scale / 2 + Vector3.up * (floorHeights [floorHeights.Length - 1] - centerPostion.y);
	}

	/// <summary>
	/// Copies every point of floorPos shifted by offset; BlockInfo passes the summed stackable
	/// height as an upward offset.
	/// </summary>
	public void Update (FloorPosition floorPos, Vector3 offset, float scale)
	{
		this.center = floorPos.center + offset;
		this.forward = floorPos.forward + offset;
		this.back = floorPos.back + offset;
		this.left = floorPos.left + offset;
		this.right = floorPos.right + offset;
	}
}
