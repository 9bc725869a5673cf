/*
 * Builds a floor block: one square floor face at the block's height with a box collider under it,
 * and a front wall hanging from the floor's front edge down to the base, one face per cell of
 * height. The floor's centre is then given to blockInfo as the base point for placing items.
 */
using UnityEngine;

public class BlockF : Block
{
	BoxCollider floorCollider;

	protected static Vector2[] wallUvsF = GetBlockUvs(0.0f, uvUnit); 

	public override void CreateBlock(float scale, LevelConfig levelConfig)
	{
		base.CreateBlock(scale, levelConfig);

		float halfScale = scale * 0.5f;
		// Example: row 2, localHeight 0 and scale 1 give (2 + 0 + 0.5) × 1 = 2.5.
		float height = (blockInfo.localCell.row + blockInfo.localHeight + blockBottom) * scale;

		Vector3 p1 = new Vector3(-halfScale, height, halfScale);
		Vector3 p2 = new Vector3(-halfScale, height, -halfScale);
		Vector3 p3 = new Vector3(halfScale, height, halfScale);
		Vector3 p4 = new Vector3(halfScale, height, -halfScale);
		// Averages the four corners, which gives the face centre (0, height, 0).
		Vector3 localFloorPosition = (p3 + p1) / 2 + (p4 + p2) / 2;
		localFloorPosition = localFloorPosition / 2;

		// 床
		floorMesh = new GameObject("F").AddComponent<MeshObject>();
		floorMesh.transform.SetParent(transform);
		floorMesh.transform.localPosition = Vector3.zero;
		floorMesh.gameObject.layer = UILevel.floorLayer;
		floorMesh.Init(1, levelConfig.blockMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);
		floorMesh.AddFace(p1, p2, p3, p4, floorUvs);
		floorMesh.CreateMesh();

		floorCollider = floorMesh.gameObject.AddComponent<BoxCollider>();
		// The box is half a cell tall and centred a quarter cell below the floor, so its top lies
		// exactly on the floor face.
		floorCollider.center = localFloorPosition + Vector3.down * halfScale / 2;
		floorCollider.size = new Vector3(scale, halfScale, scale);

		// 壁
		wallMesh = new GameObject("W").AddComponent<MeshObject>();
		wallMesh.transform.SetParent(transform);
		wallMesh.transform.localPosition = Vector3.zero;
		wallMesh.gameObject.layer = UILevel.wallLayer;

		// With height 2.5 and scale 1, this gives 3 wall faces.
		int wallCount = Mathf.CeilToInt(height / scale);

		float wallHeight = 0.0f;
		wallMesh.Init(wallCount, levelConfig.blockMaterial, true, levelConfig.tangentsEnabled, levelConfig.castShadows);
		{
			Vector2[] uvs;
			for (int i = 0; i < wallCount; i++)
			{
				// Only the topmost face uses the atlas cell one row up.
				if (i == 0)
				{
					uvs = wallUvsF;
				}
				else
				{
					uvs = wallUvs;
				}

				wallHeight = scale * (i + 1);
				// On the last face, i = 2 gives 3 > 2.5, so the face is clipped to 2.5 (half a
				// cell) and its texture is shortened to match.
				if (wallHeight > height)
				{
					wallHeight = height;
					uvs = ConvBottomBlockUvs(uvs);
				}

				wallMesh.AddFace(p2 + Vector3.down * scale * i, p2 + Vector3.down * wallHeight, p4 + Vector3.down * scale * i, p4 + Vector3.down * wallHeight, uvs);
			}
		}

		wallMesh.CreateMesh();

		blockInfo.SetLocalFloorPosition(this, localFloorPosition, scale); // アイテムの相対位置の基点
	}

}
