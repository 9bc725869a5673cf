/*
 * Builds the mesh and collider for a stepped block in stepsNum flat strips that rise left to right
 * for R and fall for L. The static UV tables are computed once per type. CreateBlock emits one
 * floor quad and one front wall quad per strip, adds whole wall segments down to the base, and
 * builds both meshes. It then attaches a collider from the shared mesh that matches the direction.
 * Last, it passes the middle strip's centre and every strip height to BlockInfo, so the movement
 * checks see the block's true edges.
 */
using UnityEngine;

/*
 * (3)--(1)
 * | \ /
 * |	X
 * | / \
 * (0)--(2)
 * 	  R
 */

public class BlockK : Block
{
	/// <summary>
	/// Static initializers run in textual order, so this is 5 before the UV tables below are built
	/// from it.
	/// </summary>
	protected static int stepsNum = 5;

	protected static Vector2[][] floorUvsK = GetBlockKFloorUvs (0, Block.uvUnit * 2);
	protected static Vector2[][] wallUvsKR = GetBlockKWallUvs (Block.uvUnit * 2, Block.uvUnit * 2, true);
	protected static Vector2[][] wallUvsKL = GetBlockKWallUvs (Block.uvUnit * 1, Block.uvUnit * 2, false);

	/// <summary>
	/// Splits one uvUnit-wide tile into stepsNum vertical strips, each spanning the tile's full
	/// height; with uvUnit u, strip i covers x from u*i/5 to u*(i+1)/5, shifted by the offsets.
	/// </summary>
	protected static Vector2[][] GetBlockKFloorUvs (float offsetX, float offsetY)
	{
		float uvStepWidth = Block.uvUnit / stepsNum;

		Vector2[][] blockKFloorUvs = new Vector2[stepsNum][];

		float uvMinX;
		float uvMaxX;

		for (int i = 0; i < stepsNum; i++)
		{
			uvMinX = uvStepWidth * i;
			uvMaxX = uvStepWidth * (i + 1);

			blockKFloorUvs [i] = new Vector2[4];

			blockKFloorUvs [i] [0] = new Vector2 (offsetX + uvMinX, offsetY + Block.uvUnit);
			blockKFloorUvs [i] [1] = new Vector2 (offsetX + uvMinX, offsetY);
			blockKFloorUvs [i] [2] = new Vector2 (offsetX + uvMaxX, offsetY + Block.uvUnit);
			blockKFloorUvs [i] [3] = new Vector2 (offsetX + uvMaxX, offsetY);
		}

		return blockKFloorUvs;
	}

	/// <summary>
	/// For R, strip i's top edge is at uvMax, so the strips climb like stairs (strip 0 is u/5 tall,
	/// strip 4 is u tall); for L, the top is uvUnit - uvMin, so they descend from u down to 4u/5.
	/// </summary>
	protected static Vector2[][] GetBlockKWallUvs (float offsetX, float offsetY, bool isR)
	{
		float uvStepLength = Block.uvUnit / stepsNum;

		float uvMin;
		float uvMax;

		Vector2[][] blockKWallUvs = new Vector2[stepsNum][];
		if (isR)
		{
			for (int i = 0; i < stepsNum; i++)
			{
				uvMin = uvStepLength * i;
				uvMax = uvStepLength * (i + 1);

				blockKWallUvs [i] = new Vector2[4];
				blockKWallUvs [i] [0] = new Vector2 (offsetX + uvMin, offsetY + uvMax);
				blockKWallUvs [i] [1] = new Vector2 (offsetX + uvMin, offsetY);
				blockKWallUvs [i] [2] = new Vector2 (offsetX + uvMax, offsetY + uvMax);
				blockKWallUvs [i] [3] = new Vector2 (offsetX + uvMax, offsetY);
			}
		}
		else
		{
			for (int i = 0; i < stepsNum; i++)
			{
				uvMin = uvStepLength * i;
				uvMax = uvStepLength * (i + 1);

				blockKWallUvs [i] = new Vector2[4];
				blockKWallUvs [i] [0] = new Vector2 (offsetX + uvMin, offsetY + Block.uvUnit - uvMin);
				blockKWallUvs [i] [1] = new Vector2 (offsetX + uvMin, offsetY);
				blockKWallUvs [i] [2] = new Vector2 (offsetX + uvMax, offsetY + Block.uvUnit - uvMin);
				blockKWallUvs [i] [3] = new Vector2 (offsetX + uvMax, offsetY);
			}
		}

		return blockKWallUvs;
	}

	public override void CreateBlock (float scale, LevelConfig levelConfig)
	{
		base.CreateBlock (scale, levelConfig);

		floorMesh = new GameObject ("F").AddComponent<MeshObject> ();
		floorMesh.transform.SetParent (this.transform);
		floorMesh.transform.localPosition = Vector3.zero;
		floorMesh.gameObject.layer = UILevel.floorLayer;

		wallMesh = new GameObject ("W").AddComponent<MeshObject> ();
		wallMesh.transform.SetParent (this.transform);
		wallMesh.transform.localPosition = Vector3.zero;
		wallMesh.gameObject.layer = UILevel.wallLayer;

		// stepWidth is both the width and the height rise of one strip, so five strips climb
		// exactly one scale unit across the block.
		float half = scale * 0.5F;
		float stepWidth = scale / stepsNum;

		float[] heights = new float[stepsNum];
		Vector3 localFloorCenter = Vector3.zero;

		Vector3 v0, v1, v2, v3;
		Mesh collider;

		// Integer division picks the central strip, index 2 for five strips, whose centre becomes
		// the block's floor centre.
		int middleStep = (stepsNum - 1) / 2;

		floorMesh.Init (stepsNum, levelConfig.blockMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);

		Vector2[] srcUvs;

		// bottom is the top of the block in units of scale: panel row plus the encoded height plus
		// the shared base offset.
		float bottom = (blockInfo.localCell.row + blockInfo.localHeight + Block.blockBottom);
		float wallBottom = bottom - 1;

		// Counts how many scale-sized wall segments fit below wallBottom, rounding up so a partial
		// segment is included; the wall mesh reserves that many faces plus one per strip.
		int wallCount = Mathf.CeilToInt (wallBottom / scale);
		wallMesh.Init (stepsNum + wallCount, levelConfig.blockMaterial, true, levelConfig.tangentsEnabled, levelConfig.castShadows);

		if (blockInfo.isDirectR)
		{
			collider = LevelManager.instance.blockRCollider;
			srcUvs = Block.wallUvsR2;

			for (int i = 0; i < stepsNum; i++)
			{
				// R strip i sits at (bottom-1)*scale + stepWidth*(i+1); with scale 1 and bottom 3
				// the strips are at 2.2, 2.4, 2.6, 2.8, 3.0.
				v0 = new Vector3 (-half + stepWidth * i, (bottom - 1) * scale + stepWidth * (i + 1), half);
				v1 = new Vector3 (-half + stepWidth * i, (bottom - 1) * scale + stepWidth * (i + 1), -half);
				v2 = new Vector3 (-half + stepWidth * (i + 1), (bottom - 1) * scale + stepWidth * (i + 1), half);
				v3 = new Vector3 (-half + stepWidth * (i + 1), (bottom - 1) * scale + stepWidth * (i + 1), -half);

				// 중간블럭 체크
				if (i == middleStep) {
					localFloorCenter = ((v2 + v0) / 2 + (v3 + v1) / 2) / 2;
				}
				
				// The strip's centre height; FloorPosition reads only the first and last entries
				// to place the left and right edges.
				heights [i] = (((v2 + v0) / 2 + (v3 + v1) / 2) / 2).y;

				floorMesh.AddFace (v0, v1, v2, v3, floorUvsK [i]);
				// Each strip's front edge (z = -half) is extruded straight down to wallBottom,
				// giving a stepped front wall.
				wallMesh.AddFace (v1, v1 + Vector3.down * (v1.y - wallBottom), v3, v3 + Vector3.down * (v3.y - wallBottom), wallUvsKR [i]);
			}
		}
		else
		{
			collider = LevelManager.instance.blockLCollider;
			srcUvs = Block.wallUvsL2;

			for (int i = 0; i < stepsNum; i++)
			{
				// L strips start at bottom*scale and drop by stepWidth each; with scale 1 and
				// bottom 3 they are at 3.0, 2.8, 2.6, 2.4, 2.2.
				v0 = new Vector3 (-half + stepWidth * i, bottom * scale - stepWidth * i, half);
				v1 = new Vector3 (-half + stepWidth * i, bottom * scale - stepWidth * i, -half);
				v2 = new Vector3 (-half + stepWidth * (i + 1), bottom * scale - stepWidth * i, half);
				v3 = new Vector3 (-half + stepWidth * (i + 1), bottom * scale - stepWidth * i, -half);

				// 중간블럭 체크
				if (i == middleStep) {
					localFloorCenter = ((v2 + v0) / 2 + (v3 + v1) / 2) / 2;
				}

				heights [i] = (((v2 + v0) / 2 + (v3 + v1) / 2) / 2).y;

				floorMesh.AddFace (v0, v1, v2, v3, floorUvsK [i]);
				wallMesh.AddFace (v1, v1 + Vector3.down * (v1.y - wallBottom), v3, v3 + Vector3.down * (v3.y - wallBottom), wallUvsKL [i]);
			}
		}

		// The remaining wall runs along the front edge from wallBottom downward.
		v1 = new Vector3 (-half, wallBottom, -half);
		v3 = new Vector3 (half, wallBottom, -half);

		float depth = 0;
		Vector2[] uvs;

		for (int i = 0; i < wallCount; i++)
		{
			if (i == 0)
			{
				// Only the top segment uses the direction-specific wall texture; the rest use the
				// plain wall tile.
				uvs = srcUvs;
			}
			else
			{
				uvs = Block.wallUvs;
			}

			// Segments are scale tall, and the last one is cut short at wallBottom with
			// bottom-edge UVs; for example, wallBottom 2.5 with scale 1 gives 2.5 to 1.5, 1.5 to
			// 0.5 and 0.5 to 0.
			depth = scale * (i + 1);
			if (depth > wallBottom)
			{
				depth = wallBottom;
				uvs = Block.ConvBottomBlockUvs (uvs);
			}

			wallMesh.AddFace (v1 + Vector3.down * scale * i, v1 + Vector3.down * depth, v3 + Vector3.down * scale * i, v3 + Vector3.down * depth, uvs);
		}

		floorMesh.CreateMesh ();
		wallMesh.CreateMesh ();

		BlockCollider floorCollider = floorMesh.gameObject.AddComponent<BlockCollider> ();
		// The shared collider mesh is placed at the block's lower level, (bottom - 1)*scale.
		floorCollider.CreateCollider (collider, (bottom - 1) * scale);

		// 중간블럭 높이 체크
		blockInfo.SetLocalFloorPosition (this, localFloorCenter, heights, scale);
	}
}
