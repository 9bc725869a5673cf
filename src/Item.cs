/*
 * Base behaviour for puzzle items pulled from the "Items" pool. NewInstance spawns a prefab and
 * re-runs Init. Drag calls (OnStartDragging, Drag, OnStopDragging) move the item across blocks and
 * end in Deploy or Despawn, and use calls count wear until Break returns the item to the pool. An
 * item tracks its owning block in currentBlock and the hovered block in draggingBlock, and Deploy
 * keeps the blocks' item lists in step with these. The OpenClose methods bend the mesh and move
 * the object about the x-axis from the sin and cos of a panel angle, working from vertices
 * captured once in Init.
 */
using System.Collections;
using UnityEngine;
using PopupPuzzle;

/// <summary>
/// アイテム
/// </summary>
public abstract class Item : MonoBehaviour
{
	/// <summary>
	/// Sound and particle hooks for one item; any clip or particle may be left null and is then
	/// skipped. Deploy and drag feedback plays only while the level state is Playing, while break
	/// feedback plays in any state.
	/// </summary>
	[System.Serializable]
	public class Effects {
		public AudioClip dragSound;
		public AudioClip deploySound;
		public AudioClip breakSound;

		public ParticleSystem deployParticle;
		public ParticleSystem breakParticle;

		public void PlayDeploy(Vector3 deployPosition) {
			if (LevelManager.gameState != GameState.Playing) return;

			if (deployParticle != null) {
				PoolManager.Pools["Particles"].Spawn(deployParticle.gameObject, deployPosition, Quaternion.identity);
			}
			if (deploySound != null) {
				AudioManager.Play2DSound(deploySound);
			}
		}

		public void PlayDrag() {
			if (LevelManager.gameState != GameState.Playing) return;

			if (dragSound != null) {
				AudioManager.Play2DSound(dragSound);
			}
		}

		public void PlayBreak(Vector3 deployPosition, float itemHeight) {
			if (breakSound != null) {
				AudioManager.Play2DSound(breakSound);
			}
			if (breakParticle != null) {
				// Particles appear half a unit along -z and itemHeight above the deploy point,
				// keeping the prefab's local rotation.
				PoolManager.Pools["Particles"].Spawn(breakParticle.gameObject, deployPosition + Vector3.back * 0.5f + Vector3.up * itemHeight, breakParticle.transform.localRotation);
			}
		}
	}

	[HideInInspector]
	public bool isInUse = false;
	
	[HideInInspector]
	public bool isFloorItem;
	[HideInInspector]
	public bool isWallItem;
	[HideInInspector]
	public bool isStackableItem;
	[HideInInspector]
	public bool isObstacleItem;

	[HideInInspector]
	public Block currentBlock = null;
	[HideInInspector]
	public Block draggingBlock = null;

	public float height = 1.0f;
	/// <summary>
	/// A negative limit means unlimited use; zero or more is the number of uses after which the
	/// item breaks.
	/// </summary>
	public int useLimit = -1;

	[HideInInspector]
	public Vector3 deployPosition = Vector3.zero;

	/// <summary>
	/// Renderer material as captured by Init; Break puts it back.
	/// </summary>
	protected Material materialDefault;
	protected int useCount = 0;
	protected int useLevel = 0; // 0: normal 1: almost break 2: immediately break

	/// <summary>
	/// Captured only the first time Init runs, so later Inits on a reused pooled instance keep the
	/// undeformed shape for folding and ResetMesh.
	/// </summary>
	protected Vector3[] orgVertices;
	protected MeshFilter meshFilter;
	protected Renderer itemRenderer;

	[HideInInspector]
	public bool isDragging = false;
	/// <summary>
	/// Scratch buffer for deformed vertices, reused across calls and reallocated when a target mesh
	/// has a different vertex count.
	/// </summary>
	protected Vector3[] verticesWk = null;
	public Effects effects;

	/// <summary>
	/// アイテムプレハブからPoolManagerでアイテムを生成して返却
	/// </summary>
	public static Item NewInstance(Item prefab) {
		// ID() strips the flag and controller bits, so breakable and fixed variants resolve to the
		// same component as the plain type; an unmatched ID returns null.
		GameObject obj = PoolManager.Pools["Items"].Spawn(prefab.gameObject, Vector3.zero, prefab.transform.rotation);
		Item item = null;
		int type = ItemType.ID(prefab.type);
		if (type == ItemType.ID_G) {
			item = obj.GetComponent<ItemGoal>();
		} else if (type == ItemType.ID_L) {
			item = obj.GetComponent<ItemLadder>();
		} else if (type == ItemType.ID_R) {
			item = obj.GetComponent<ItemRock>();
		} else if (type == ItemType.ID_W) {
			item = obj.GetComponent<WarpPoint>();
		} else if (type == ItemType.ID_B) {
			item = obj.GetComponent<ItemBox>();
		} else if (type == ItemType.ID_F) {
			item = obj.GetComponent<ItemFire>();
		} else if (type == ItemType.ID_T) {
			item = obj.GetComponent<ItemThorn>();
		}
		if (item != null) {
			// Unity runs Awake only once per object, so Init is called again here to reset per-use
			// state each time a pooled object is spawned.
			item.Init();
		}
		return item;
	}

	public virtual int type {
		get {
			// -1 marks the base class; subclasses return an ItemType constant.
			return -1;
		}
	}

	// Use this for initialization
	void Awake () {
		Init();
	}

	void OnDestroy() {
	}
	
	public void Despawn() {
		PoolManager.Pools["Items"].Despawn(this.gameObject);
	}

	protected virtual void Init() {
		itemRenderer = GetComponent<Renderer>();

		useCount = 0;

		// マウスカーソル追跡用
		currentBlock = null;
		draggingBlock = null;
		deployPosition = Vector3.zero;

		materialDefault = itemRenderer.material;

		// 初期表示用
		meshFilter = GetComponent<MeshFilter>();
		if (orgVertices == null && meshFilter != null) {
			orgVertices = meshFilter.mesh.vertices;
		}
	}

	IEnumerator BreakItem() {
		// Half-second pause after the final use before the item breaks.
		yield return new WaitForSeconds(0.5f);
		Break();
	}

	protected virtual void Break() {
		// アイテムごとに処理を実装
		if (currentBlock != null) {
			currentBlock.OnBrokenItem(this);
			LevelManager.UpdateMoveInfo(currentBlock.blockInfo, true, true, true, true);
		}
		currentBlock = null;
		
		// Runs before Despawn and reads deployPosition, so the effects appear where the item
		// stood.
		effects.PlayBreak(deployPosition, height);

		itemRenderer.material = materialDefault;

		// 耐久値のリセット
		useCount = 0;

		ResetMesh();

		// 自分自身を解放する
		Despawn();
	}

	public virtual void OnStartUse() {
		// Repeated start calls without an OnFinishUse in between count as a single use.
		if (this.isInUse) return;
		
		this.isInUse = true;
		
		if (this.useLimit < 0) return;
		
		if (this.useCount < this.useLimit) {
			this.useCount++;
		}
		
		// E.g. useLimit 3: the first use gives 1/3 ≈ 0.33 > 0.3, so useLevel becomes 1, and the
		// third use gives a count of 3 equal to the limit, so useLevel becomes 2. With useLimit 0
		// the count stays 0, equal to the limit, so level 2 is set and the rate is never compared.
		float usedRate = (float)this.useCount / (float)this.useLimit;
		if (useCount == this.useLimit) {
			this.useLevel = 2;
		} else if (usedRate > 0.3f) {
			this.useLevel = 1;
		}
	}
	
	public virtual void OnFinishUse() {
		this.isInUse = false;
		
		if (this.useLimit < 0) return;
		
		// 耐久値を超えた場合
		if (this.useCount == this.useLimit) {
			// Breaking is deferred through BreakItem, so the current use finishes first.
			StartCoroutine(BreakItem());
		}
	}
	
	/// <summary>
	/// Returning to the owning block or staying on the hovered block is always allowed; any other
	/// block must allow item dragging.
	/// </summary>
	bool CanDrag(Block dstBlock) {
		if (dstBlock == null) return false;
		if (dstBlock == this.currentBlock) return true;
		if (dstBlock == this.draggingBlock) return true;
		if (dstBlock.blockInfo.isItemDraggable == false) return false;
		return true;
	}
	
	/// <summary>
	/// Unlike dragging, the owning block gets no exception here: it too must allow deployment.
	/// </summary>
	bool CanDrop(Block dstBlock) {
		if (dstBlock == null) return false;
		if (dstBlock.blockInfo.isItemDeployable == false) return false;
		return true;
	}
	
	public virtual void SetPosition(Block dstBlock) {
		
		// ドロップ可能なブロックにあれば
		if (dstBlock.blockInfo.HasItem(this)) {
			transform.position = this.deployPosition;
			
		} else {
			// アイテムが直接床の領域に置いてある場合とアイテムの上に積んである場合
			transform.position = dstBlock.blockInfo.groundPosition.center;  
		}
	}

	public virtual bool IsDeployable(BlockInfo target) {
		return false;
	}

	public virtual void Deploy(Block dstBlock) {
		// Dropping on the owning block only replays the effect; position and block lists stay
		// unchanged.
		if (dstBlock == currentBlock) {
			effects.PlayDeploy(deployPosition);
			return;
		}
		
		// 置いた後のアイテム位置設定
		SetPosition(dstBlock);
		
		// Recorded here so that later SetPosition calls, break effects and panel folding all use
		// this spot.
		deployPosition = transform.position;
		
		// アイテム情報の交換
		Block srcBlock = currentBlock;
		// Ownership moves in order: removed from the old block, added to the new one, then
		// currentBlock updated.
		if (srcBlock != null) srcBlock.RemoveItem(this);
		dstBlock.AddItem(this);
		
		currentBlock = dstBlock;
		
		effects.PlayDeploy(deployPosition);
	}
	
	public virtual void OnStartDragging() {
		isDragging = true;
		// Hovering starts at the owning block (null for a new item), and the item is enlarged by
		// 10% while held.
		draggingBlock = currentBlock;
		transform.localScale = Vector3.one * 1.1f;
		
		effects.PlayDrag();
	}
	
	public virtual void Drag(Block dstBlock) {
		// A new item with no owning block follows any block; a placed item follows only blocks
		// that CanDrag accepts and otherwise stays where it was. The drag sound plays only when
		// the hovered block changes.
		if (currentBlock == null) {
			if (draggingBlock != dstBlock) {
				effects.PlayDrag();
			}
			draggingBlock = dstBlock;
			SetPosition(dstBlock);
		} else if (CanDrag(dstBlock) == true) {
			if (draggingBlock != dstBlock) {
				effects.PlayDrag();
			}
			draggingBlock = dstBlock;
			SetPosition(dstBlock);
		}
	}
	
	public virtual void OnStopDragging(UILevel ui, Block dstBlock)
	{
		isDragging = false;
		transform.localScale = Vector3.one;
		
		// A new item is deployed and reported to the UI if the hovered block accepts drops;
		// otherwise it goes back to the pool.
		if (currentBlock == null) {
			if (CanDrop(this.draggingBlock) == false) {
				Despawn();
			} else {
				Deploy(this.draggingBlock);
				ui.OnDeployedItem(this);
			}
		} else {
			// 最後にプレハブのドラッグ中の位置に設定
			if (CanDrop(this.draggingBlock)) {
				// ドロップ可能な位置なら
				if (currentBlock != draggingBlock) {
					Deploy(this.draggingBlock);
				} else {
					effects.PlayDeploy(deployPosition);
				}
			} else {
				// ドロップ不可ならもとの位置に戻す
				SetPosition(currentBlock);
				effects.PlayDeploy(deployPosition);
			}
		}
		
		// Cleared so that the next drag starts again from currentBlock.
		draggingBlock = null;
	}

	public virtual void OpenCloseUpper(float scale, float angle, float sin, float cos) {
		OpenCloseUpper(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
	}
	
	public virtual void OpenCloseLower(float scale, float angle, float sin, float cos) {
		OpenCloseLower(gameObject, scale, angle, sin, cos, this.orgVertices, 0);
	}

	protected void ResetMesh() {
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null) {
			Mesh mesh = mf.mesh;
			mesh.vertices = orgVertices;
			mesh.RecalculateBounds();
		}
	}

	/// <summary>
	/// Folds the mesh about the x-axis, using each original vertex's y as its radius: y becomes
	/// y·sin and z becomes y·cos + z, with x kept from the current mesh. With sin 1 and cos 0,
	/// every vertex is back at its original y and z; with sin 0 and cos 1, the mesh lies flat at y
	/// 0. The object is moved the same way from deployPosition, lifted by offsetY.
	/// </summary>
	protected virtual void OpenCloseUpper(GameObject targetObj, float scale, float angle, float sin, float cos, Vector3[] orgVrts, float offsetY) {
		float length;
		MeshFilter mf = targetObj.GetComponent<MeshFilter>();
		if (mf != null) {
			Mesh mesh = mf.mesh;
			if  (verticesWk == null) {
				verticesWk = new Vector3[mesh.vertices.Length];
			} else if (verticesWk.Length != mesh.vertices.Length) {
				verticesWk = new Vector3[mesh.vertices.Length];
			}
			for (int i = 0; i < verticesWk.Length; i++) {
				length = orgVrts[i].y;
				verticesWk[i].Set(mesh.vertices[i].x, length * sin, length * cos + orgVrts[i].z);
			}
			mesh.vertices = verticesWk;
			mesh.RecalculateBounds();
		}
		
		length = deployPosition.y + offsetY;
		targetObj.transform.position = new Vector3(deployPosition.x, length * sin, length * cos + deployPosition.z);
	}

	/// <summary>
	/// Swings the mesh about a pivot at z = LevelManager.scale × panelRowCount, using each original
	/// vertex's -z as its radius. With sin 0 and cos -1, every vertex returns to its original y and
	/// z and the object to deployPosition (plus offsetY in y); other angles rotate both around that
	/// pivot.
	/// </summary>
	protected virtual void OpenCloseLower(GameObject targetObj, float scale, float angle, float sin, float cos, Vector3[] orgVrts, float offsetY) {
		float length;
		MeshFilter mf = targetObj.GetComponent<MeshFilter>();
		if (mf != null) {
			Mesh mesh = mf.mesh;
			if  (verticesWk == null) {
				verticesWk = new Vector3[mesh.vertices.Length];
			} else if (verticesWk.Length != mesh.vertices.Length) {
				verticesWk = new Vector3[mesh.vertices.Length];
			}
			for (int i = 0; i < verticesWk.Length; i++) {
				length = -orgVrts[i].z;
				verticesWk[i].Set(mesh.vertices[i].x, length * sin + orgVrts[i].y, length * cos);
			}
			mesh.vertices = verticesWk;
			mesh.RecalculateBounds();
		}
		
		float bottomZ = LevelManager.scale * LevelManager.panelRowCount;
		length = bottomZ - deployPosition.z;
		targetObj.transform.position = new Vector3(deployPosition.x, length * sin + deployPosition.y + offsetY, length * cos + bottomZ);
	}

	/// <summary>
	/// Like ResetMesh, but goes through the cached meshFilter and also recalculates normals.
	/// </summary>
	protected virtual void ResetModel() {
		if (meshFilter == null) return;
		Mesh mesh = meshFilter.mesh;
		if (mesh == null) return;
		
		mesh.vertices = orgVertices;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}

	/// <summary>
	/// Builds a new root object with a mesh copied from srcObj's current mesh data and the same
	/// material and shadow mode; it is left at the default transform for the caller to place and
	/// parent.
	/// </summary>
	protected GameObject CreateGameObject(string objectName, GameObject srcObj) {
		MeshRenderer mr = srcObj.GetComponent<MeshRenderer>();
		Mesh srcMesh = srcObj.GetComponent<MeshFilter>().mesh;
		
		// メッシュを作成
		GameObject obj = new GameObject(objectName);
		MeshFilter meshFilter = obj.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = obj.AddComponent<MeshRenderer>();
		
		Mesh mesh = meshFilter.mesh;
		mesh.Clear();
		mesh.name = srcMesh.name;
		mesh.vertices = srcMesh.vertices;
		mesh.uv = srcMesh.uv;
		mesh.uv2 = srcMesh.uv2;
		mesh.triangles = srcMesh.triangles;
		mesh.tangents = srcMesh.tangents;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();

		meshRenderer.material = mr.material;
		meshRenderer.shadowCastingMode = mr.shadowCastingMode;
		
		return obj;
	}

	/// <summary>
	/// Panel open and close hooks, empty here so that subclasses override only the ones they need.
	/// </summary>
	public virtual void OnStartOpenPanel(float startAngle) {}
	public virtual void OnFinishOpenPanel() {}
	public virtual void OnStartClosePanel(float startAngle) {}
	public virtual void OnFinishClosePanel() {}
}
