/*
 * Builds one level panel, made of two flat quad meshes plus a grid of blocks grouped under one
 * object per row, and then passes panel-wide calls on to every block that exists. CreatePanel must
 * run first because it allocates the grid that every other method walks. Init, the fold calls and
 * the open/close notifications only loop over that grid and skip empty cells. Each fold call moves
 * the upper or lower mesh first and then gives every block the same angle, sine and cosine, so a
 * single call moves the whole panel.
 */
using UnityEngine;

public class BlockPanel : MonoBehaviour {

	[HideInInspector]
	public int panelId;

	/// <summary>
	/// Jagged grid indexed [row][col]. Rows take their lengths from the block infos, and a cell
	/// stays null when Block.NewInstance returned null.
	/// </summary>
	private Block[][] blocks;
	/// <summary>
	/// x is the panel width and y its height. Both set the extents of the upper and lower quads.
	/// </summary>
	private Vector2 size = Vector2.zero;

	private MeshObject upperMesh;
	private MeshObject lowerMesh;

	/// <summary>
	/// The out array and this.blocks are the same object, so the caller sees every cell as the loop
	/// below fills it.
	/// </summary>
	public void CreatePanel(LevelConfig levelConfig, int panelId
                            , BlockInfo[][] blockInfos, Vector2 panelSize, out Block[][] blocks) {
		this.panelId = panelId;

        // blocks
        blocks = new Block[blockInfos.Length][];
		// Stored before the loop fills it, so the fill loop writes through this field into the
		// caller's array.
		this.blocks = blocks;

        int rowCount = blockInfos.Length;
        size = panelSize;

        // common values
        Vector3 oneRowTranslate = new Vector3(0, 0, rowCount * LevelManager.scale);

        // upper mesh
        upperMesh = new GameObject("Upper").AddComponent<MeshObject>();
        upperMesh.Init(1, levelConfig.panelMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);
        // The quads are pushed rowCount * scale along z, to the far edge of the rows, because row
        // r sits at z = r * scale. For example, 4 rows at scale 1 place them at z = 4. This upper
        // quad stands upright in the xy plane.
        upperMesh.AddFace(new Vector3(0, size.y, 0) + oneRowTranslate
                        , new Vector3(0, 0, 0) + oneRowTranslate
                        , new Vector3(size.x, size.y, 0) + oneRowTranslate
                        , new Vector3(size.x, 0, 0) + oneRowTranslate);
        upperMesh.CreateMesh();
        upperMesh.transform.SetParent(transform);
		// Reset after parenting, so the quad's position comes only from its vertices.
		upperMesh.transform.localPosition = Vector3.zero;

		// lower mesh
        lowerMesh = new GameObject("Lower").AddComponent<MeshObject>();
        lowerMesh.Init(1, levelConfig.panelMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);
        // The lower quad lies flat in the xz plane and runs from the row edge back toward negative
        // z by the panel height.
        lowerMesh.AddFace(new Vector3(0, 0, 0) + oneRowTranslate
                        , new Vector3(0, 0, 0-size.y) + oneRowTranslate
                        , new Vector3(size.x, 0, 0) + oneRowTranslate
                        , new Vector3(size.x, 0, 0-size.y) + oneRowTranslate);
        lowerMesh.CreateMesh();
        lowerMesh.transform.SetParent(transform);
		lowerMesh.transform.localPosition = Vector3.zero;

        // create each blocks
        for (int row = 0; row < blockInfos.Length; row++) {
            this.blocks[row] = new Block[blockInfos[row].Length];

            // Each row object is named by its index and placed at z = row * scale, so its blocks
            // only need their column offset.
            GameObject rowObj = CreateRow(LevelManager.scale, row);

            for(int col = 0; col < blockInfos[row].Length; col++) {
                Block block = CreateBlock(LevelManager.scale, levelConfig, blockInfos[row][col], row, col, rowObj);
                this.blocks[row][col] = block;
            }
        }
    }

	/// <summary>
	/// Calls Init on each existing block. It expects CreatePanel to have run, or blocks is still
	/// null.
	/// </summary>
	public void Init() {
		for (int row = 0; row < blocks.Length; row++) {
			for(int col = 0; col < blocks[row].Length; col++) {
				if(blocks[row][col] != null) blocks[row][col].Init();
			}
		}
	}

	public void OpenCloseUpper(float angle, float sin, float cos) {
		// The mesh receives only sine and cosine, while blocks also receive the scale and the raw
		// angle.
		if (upperMesh != null) upperMesh.OpenCloseUpper(sin, cos);

		for (int row = 0; row < blocks.Length; row++) {
			for(int col = 0; col < blocks[row].Length; col++) {
				Block block = blocks[row][col];
				if(block != null) {
					block.OpenCloseUpper(LevelManager.scale, angle, sin, cos);
				}
			}
		}
	}

	public void OpenCloseLower(float angle, float sin, float cos) {
		// The lower mesh's fold length uses LevelManager.panelRowCount, not the row count
		// CreatePanel was given.
		if (lowerMesh != null) lowerMesh.OpenCloseLower(sin, cos, LevelManager.scale * LevelManager.panelRowCount);

		for (int row = 0; row < blocks.Length; row++) {
			for(int col = 0; col < blocks[row].Length; col++) {
				Block block = blocks[row][col];
				if(block != null) {
					block.OpenCloseLower(LevelManager.scale, angle, sin, cos);
				}
			}
		}
	}

	public void OnStartOpenPanel(float startAngle) {
        for (int row = 0; row < blocks.Length; row++) {
            for (int col = 0; col < blocks[row].Length; col++) {
                if(blocks[row][col] != null) blocks[row][col].OnStartOpenPanel(startAngle);
            }
        }
	}

    public void OnFinishOpenPanel() {
        for (int row = 0; row < blocks.Length; row++) {
            for (int col = 0; col < blocks[row].Length; col++) {
            	if(blocks[row][col] != null) blocks[row][col].OnFinishOpenPanel();
            }
        }
    }

    public void OnStartClosePanel(float startAngle) {
        for (int row = 0; row < blocks.Length; row++) {
            for (int col = 0; col < blocks[row].Length; col++) {
            	if(blocks[row][col] != null) blocks[row][col].OnStartClosePanel(startAngle);
            }
        }
    }

    public void OnFinishClosePanel() {
        for (int row = 0; row < blocks.Length; row++) {
            for (int col = 0; col < blocks[row].Length; col++) {
            	if(blocks[row][col] != null) blocks[row][col].OnFinishClosePanel();
            }
        }
    }

	/// <summary>
	/// Toggles the panel object and then passes the same flag to each block.
	/// </summary>
	public void SetActive(bool active) {
		gameObject.SetActive(active);

		for (int row = 0; row < blocks.Length; row++) {
			for(int col = 0; col < blocks[row].Length; col++) {
                if(blocks[row][col] != null) blocks[row][col].SetActive(active);
			}
		}
	}

    private GameObject CreateRow(float scale, int row) {
        GameObject rowObj = new GameObject(row.ToString());
        rowObj.transform.SetParent(transform);
        rowObj.transform.localPosition = new Vector3(0, 0, row) * scale;
        return rowObj;
    }

	private Block CreateBlock(float scale, LevelConfig levelConfig, BlockInfo blockInfo, int row, int col, GameObject rowObj) {

        // NewInstance may return null, and that null is stored in the grid as an empty cell.
        Block block = Block.NewInstance(blockInfo);
        if(block != null) {
            block.blockPanel = this;
            block.transform.SetParent(rowObj.transform);
            // Centres the block in its cell. For example, col 2 at scale 1 gives local x = 2.5 and
            // z = 0.5 inside the row.
            block.transform.localPosition = new Vector3(col + 0.5f, 0, 0.5f) * LevelManager.scale;
            // Built only after the panel reference, parent and position are set.
            block.CreateBlock(scale, levelConfig);
        }
        return block;
    }
}
