/*
 * Builds the mesh and collider for a block whose floor is a single sloped quad rising one scale
 * unit. It rises to the right for R and to the left for L. The front wall begins with a triangle
 * under the slope, which is the first face, and then stacks full segments down to the base. The
 * two edge heights and the slope's centre go to BlockInfo, so the side checks compare the real
 * edge heights.
 */
using UnityEngine;

public class BlockS : Block
{
	/*
	 *  (1)
	 *  | \
	 *  |	\
	 *  |	 \	L
	 *  |_____\
	 * (0)	 (2)
	 * 	   (3)
	 */
	protected static Vector2[] wallUvsSR = GetBlockSUvs (Block.uvUnit * 2, Block.uvUnit, true);
	protected static Vector2[] wallUvsSL = GetBlockSUvs (Block.uvUnit, Block.uvUnit, false);

	/// <summary>
	/// Collapses one corner of the tile UVs onto its neighbour, turning the quad mapping into a
	/// triangle to match the sloped wall face: uv 0 moves onto uv 1 for R, and uv 2 onto uv 3 for
	/// L.
	/// </summary>
	protected static Vector2[] GetBlockSUvs (float offsetX, float offsetY, bool isR)
	{
		Vector2[] uvs = Block.GetBlockUvs (offsetX, offsetY);

		if (isR)
		{
			uvs [0] = uvs [1];
		}
		else
		{
			uvs [2] = uvs [3];
		}

		return uvs;
	}

	public override void CreateBlock (float scale, LevelConfig levelConfig)
	{
		base.CreateBlock (scale, levelConfig);

		float bottom = blockInfo.localCell.row + blockInfo.localHeight + Block.blockBottom;
		float leftHeight;
		float rightHeight;

		Mesh collider;
		if (blockInfo.isDirectR)
		{
			// For R the left edge is one unit lower than the right; with scale 1 and bottom 3,
			// left is at 2 and right is at 3.
			leftHeight = (bottom - 1) * scale;
			rightHeight = bottom * scale;
			collider = LevelManager.instance.blockRCollider;
		}
		else
		{
			leftHeight = bottom * scale;
			rightHeight = (bottom - 1) * scale;
			collider = LevelManager.instance.blockLCollider;
		}

		float[] heights = new float[]{ leftHeight, rightHeight };

		float half = scale * 0.5F;
		Vector3 v0 = new Vector3 (-half, leftHeight, half);
		Vector3 v1 = new Vector3 (-half, leftHeight, -half);
		Vector3 v2 = new Vector3 (half, rightHeight, half);
		Vector3 v3 = new Vector3 (half, rightHeight, -half);

		floorMesh = new GameObject ("F").AddComponent<MeshObject> ();
		floorMesh.transform.SetParent (this.gameObject.transform);
		floorMesh.transform.localPosition = Vector3.zero;
		floorMesh.gameObject.layer = UILevel.floorLayer;

		floorMesh.Init (1, levelConfig.blockMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);
		floorMesh.AddFace (v0, v1, v2, v3, Block.floorUvs);
		floorMesh.CreateMesh ();

		BlockCollider floorCollider = floorMesh.gameObject.AddComponent<BlockCollider> ();
		floorCollider.CreateCollider (collider, (bottom - 1) * scale);

		wallMesh = new GameObject ("W").AddComponent<MeshObject> ();
		wallMesh.transform.SetParent (this.gameObject.transform);
		wallMesh.transform.localPosition = Vector3.zero;
		wallMesh.gameObject.layer = UILevel.wallLayer;

		float wallBottom;
		Vector2[] srcUvs;
		Vector2[] wallUvs;
		if (blockInfo.isDirectR)
		{
			// The wall is cut at the lower of the two edges, so one front corner lies exactly on
			// wallBottom.
			wallBottom = leftHeight;
			srcUvs = wallUvsSR;
			wallUvs = Block.wallUvsR2;
		}
		else
		{
			wallBottom = rightHeight;
			srcUvs = wallUvsSL;
			wallUvs = Block.wallUvsL2;
		}

		// The extra 1 counts the triangular top face; the loop below adds only wallCount - 1
		// rectangular segments.
		int wallCount = Mathf.CeilToInt (wallBottom / scale) + 1;

		// One of these is zero, so the first wall face is a triangle; for R with scale 1 and
		// bottom 3, d11 is 0 and d33 is 1.
		float d11 = v1.y - wallBottom;
		float d33 = v3.y - wallBottom;

		wallMesh.Init (wallCount, levelConfig.blockMaterial, true, levelConfig.tangentsEnabled, levelConfig.castShadows);
		wallMesh.AddFace (v1, v1 + Vector3.down * d11, v3, v3 + Vector3.down * d33, srcUvs);

		// 중간블럭 높이 체크
		blockInfo.SetLocalFloorPosition (this, ((v2 + v0) / 2 + (v3 + v1) / 2) / 2, heights, scale);

		// Both front corners are moved to wallBottom, so the rectangular segments start directly
		// under the triangle.
		v1.y -= d11;
		v3.y -= d33;

		float depth = 0;
		Vector2[] uvs;

		for (int i = 0; i < wallCount - 1; i++)
		{
			if (i == 0)
			{
				uvs = wallUvs;
			}
			else
			{
				uvs = Block.wallUvs;
			}

			// Each segment is scale tall, and the last is clipped at wallBottom with bottom-edge
			// UVs; wallBottom 2 with scale 1 gives faces from 2 to 1 and from 1 to 0.
			depth = scale * (i + 1);
			if (depth > wallBottom)
			{
				depth = wallBottom;
				uvs = Block.ConvBottomBlockUvs (uvs);
			}

			wallMesh.AddFace (
				v1 + Vector3.down * scale * i, v1 + Vector3.down * depth,
				v3 + Vector3.down * scale * i, v3 + Vector3.down * depth,
				uvs);
		}
			
		wallMesh.CreateMesh ();
	}
}
