/*
 * In-level input and HUD controller. While the game state is Playing, Update casts a ray from the
 * pointer position to pick a floor block, wall block, item or panel. It turns presses, holds and
 * releases into item placement, dragging, block taps and panel taps, which it passes to
 * LevelManager. Items go through two stages: an item-menu button spawns a waitingItem pinned near
 * the top-left of the view, a press on a suitable surface turns it into draggingItem, and release
 * drops it through OnStopDragging. When a Tutorial is attached, only its current target reacts and
 * each action is reported to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevel : UIBase {

	[System.Serializable]
	public class Controls
	{
		public Text stepsText;
		public Button pauseButton;
		public Button cameraRightButton;
		public Button cameraLeftButton;
		public ItemMenuPanel itemMenuPanel;
		public PopupPanel pausePanel;
		public GameClearPanel gameClearPanel;

		public void Show() {
			stepsText.transform.parent.gameObject.SetActive (true);
			pauseButton.gameObject.SetActive(true);
			cameraRightButton.gameObject.SetActive(true);
			cameraLeftButton.gameObject.SetActive(true);
			ShowItemMenu ();
		}

		public void Hide() {
			stepsText.transform.parent.gameObject.SetActive (false);
			pauseButton.gameObject.SetActive(false);
			cameraRightButton.gameObject.SetActive(false);
			cameraLeftButton.gameObject.SetActive(false);
			HideItemMenu ();
		}

		public void HideItemMenu()
		{
			itemMenuPanel.gameObject.SetActive (false);
		}

		/// <summary>
		/// The item menu appears only when the level offers at least one item.
		/// </summary>
		public void ShowItemMenu()
		{
			if (itemMenuPanel.items.Length > 0) {
				itemMenuPanel.gameObject.SetActive (true);
			}
		}
	}

	[System.Serializable]
	public class Effects
	{
		public AudioClip gameClearSound;
		public AudioClip warpSound;
		public AudioClip panelTapSound;
		public AudioClip blockTapSound;
		public AudioClip starSound;
		public AudioClip stepsCountSound;
		public ParticleSystem blockTapParticle;

		/// <summary>
		/// A single tap marker is spawned from the Particles pool on first use, then moved and
		/// restarted for later taps.
		/// </summary>
		private ParticleSystem blockTapPoint;

		public void PlayPanelTap()
		{
			if (panelTapSound != null) {
				AudioManager.Play2DSound(panelTapSound);
			}
		}

		public void PlayWarp ()
		{
			if (warpSound != null) {
				AudioManager.Play2DSound (warpSound);
			}
		}

		/// <summary>
		/// The marker sits 0.01 above the ground center so it is not hidden in the floor; Clear
		/// removes the previous tap's particles before Play restarts the effect at the new spot.
		/// </summary>
		public void PlayBlockTap (BlockInfo blockInfo)
		{
			Vector3 center = blockInfo.groundPosition.center + Vector3.up * 0.01f;
			if (blockTapPoint == null) {
				blockTapPoint = PoolManager.Pools ["Particles"].Spawn (blockTapParticle.gameObject, center, blockTapParticle.transform.rotation).GetComponent<ParticleSystem> ();
			} else {
				blockTapPoint.transform.position = center;
				blockTapPoint.Clear();
			}
			if (blockTapSound != null) {
				AudioManager.Play2DSound (blockTapSound);
			}
			blockTapPoint.Play ();
		}

		/// <summary>
		/// Requires an earlier PlayBlockTap, since blockTapPoint is only assigned there.
		/// </summary>
		public void StopBlockTap ()
		{
			blockTapPoint.Stop ();
		}

		public void PlayGameCrear()
		{
			if (gameClearSound != null) {
				AudioManager.Play2DSound(gameClearSound);
			}
		}
	}

	/// <summary>
	/// Layer numbers and their single-bit masks, filled in Awake and shared statically; for
	/// example, layer 9 gives mask 1 &lt;&lt; 9 = 512.
	/// </summary>
	public static int floorLayer, floorMask;
	public static int wallLayer, wallMask;
	public static int itemMask;
	public static int panelUpperLayer;
	public static int panelUpperMask;
	public static int panelLowerLayer;
	public static int panelLowerMask;
	/// <summary>
	/// Becomes true on the first scene press after an item starts waiting. A release with the flag
	/// set and no drag started despawns the waiting item, and StartWaitItem resets the flag to
	/// false.
	/// </summary>
	[HideInInspector] public bool isWaitingItemCancelable = false;

	[HideInInspector] public Item waitingItem = null;
	[HideInInspector] public Item draggingItem = null;

	[HideInInspector] public Tutorial tutorial = null;

	[HideInInspector] public float playingTime;

	public LevelManager levelManager;
	public Controls controls;
	public Effects effects;

	/// <summary>
	/// Seconds the current press has been held. It is set to float.MaxValue once the press moves
	/// more than 0.3 world units, so that release fails the under-0.2-second tap tests.
	/// </summary>
	float touchDownTime = 0;
	/// <summary>
	/// Vector3.zero doubles as the marker for no press being tracked.
	/// </summary>
	Vector3 touchDownPosition = Vector3.zero;
	
	Ray ray;
	RaycastHit hit;
	CameraController cameraController;

	bool raycastBlockEnabled = true;
	bool raycastPanelEnabled = true;

	public void SetRaycastBlockEnabled(bool enabled)
	{
		raycastBlockEnabled = enabled;
	}

	public void SetRaycastPanelEnabled(bool enabled)
	{
		raycastPanelEnabled = enabled;
	}

	/// <summary>
	/// Restores normal time scale when the level loads and looks up LevelManager and the main
	/// camera's CameraController if they are not assigned. It then caches the layer numbers and
	/// masks used by every raycast.
	/// </summary>
	void Awake()
	{
		Time.timeScale = 1f;

		if (levelManager == null) {
			levelManager = GameObject.Find ("LevelManager").GetComponent<LevelManager> ();
		}

		if (cameraController == null) {
			cameraController = Camera.main.GetComponent<CameraController>();
		}

		floorLayer = LayerMask.NameToLayer ("Floor");
		floorMask  = 1 << floorLayer;
		wallLayer  = LayerMask.NameToLayer ("Wall");
		wallMask   = 1 << wallLayer;
		itemMask   = 1 << LayerMask.NameToLayer ("Item");
		panelUpperLayer = LayerMask.NameToLayer ("PanelUpper");
		panelUpperMask  = 1 << panelUpperLayer;
		panelLowerLayer = LayerMask.NameToLayer ("PanelLower");
		panelLowerMask  = 1 << panelLowerLayer;
	}
	
	void Start ()
	{
		
	}
	
	/// <summary>
	/// ESC is checked in every game state. The waiting item is repositioned before the UI check, so
	/// it stays pinned to the view corner even while the pointer is over UI; UI hovers and
	/// multi-touch skip all scene input.
	/// </summary>
	void Update ()
	{
		CheckESC ();

		if (LevelManager.gameState != PopupPuzzle.GameState.Playing) return;

		playingTime += Time.deltaTime;

		if (waitingItem != null) {
			waitingItem.transform.position = GetItemWaitingPoint ();
		}

		if (IsPointerOverEventSystemGameObject ()) {
			return;
		}

		if (Input.touches.Length > 1) {
			return;
		}

		CheckTouchDown ();

		// Input.mousePosition also serves touch, since Unity maps the first touch to mouse input
		// by default.
		ray = Camera.main.ScreenPointToRay (Input.mousePosition);

		if (raycastBlockEnabled) {
			RaycastFloor ();

			// Walls are hit-tested only while a wall item is held, and items only while nothing is
			// held, so a held item cannot select another one.
			if ((waitingItem != null && waitingItem.isWallItem) || (draggingItem != null && draggingItem.isWallItem)) {
				RaycastWall ();
			}
			
			if (waitingItem == null && draggingItem == null) {
				RaycastItem ();
			}

			// On press, a waiting item becomes a drag only when the pointer is over a surface of
			// its own kind, floor or wall.
			if (Input.GetMouseButtonDown (0)) {
				if (waitingItem != null) {
					isWaitingItemCancelable = true;

					if (waitingItem.isFloorItem && selectedFloor != null) {
						StartDragItem (waitingItem);
					} else if (waitingItem.isWallItem && selectedWall != null) {
						StartDragItem (waitingItem);
					}
				}
			} else if (Input.GetMouseButton (0)) {
				// While held, a non-stackable item starts dragging at once; a stackable one starts
				// only when no floor is under the pointer or the floor is its own block.
				if (selectedItem != null && draggingItem == null) {
					if (!selectedItem.isStackableItem) {
						StartDragItem (selectedItem);
					} else if (selectedFloor == null || selectedFloor == selectedItem.currentBlock) {
						StartDragItem (selectedItem);
					}
				} else if (draggingItem != null) {
					DragItem ();
				}
			} else if (Input.GetMouseButtonUp (0)) {
				// On release, a dragged item is dropped; otherwise a cancelable waiting item is
				// removed; otherwise a short press on a floor counts as a block tap, and under a
				// tutorial only its target block is forwarded.
				if (draggingItem != null) {
					StopDragItem ();
				} else if (waitingItem != null && isWaitingItemCancelable) {
					levelManager.HideItemDeployableBlocks ();
					waitingItem.Despawn ();
					waitingItem = null;
					isWaitingItemCancelable = false;
				} else if (selectedFloor != null && touchDownTime < 0.2f) {
					if (tutorial != null) {
						if (tutorial.IsTarget (selectedFloor)) {
							tutorial.OnTapBlockFloor (selectedFloor);
							levelManager.OnTapBlockFloor (selectedFloor);
						}
					} else {
						levelManager.OnTapBlockFloor(selectedFloor);
					}
				}
			}
		}

		// Panel taps need a short press with no drag in progress. For example, a still 0.15-second
		// press qualifies, while any press that moved past 0.3 units has touchDownTime at
		// float.MaxValue.
		if (raycastPanelEnabled && draggingItem == null) {
			if (Input.GetMouseButtonUp (0)) {
				if (touchDownTime < 0.2f) {
					RaycastPanel ();
				}
			}
		}
	}

	/// <summary>
	/// Shows the HUD and, if a tutorial is attached, starts it at its first operation.
	/// </summary>
	public void OnGameReady()
	{
		controls.Show (); 

		if (tutorial != null) {
			tutorial.StartTutorial ();
		}
	}

	public void OnGameClear(LevelInfo levelInfo, LevelScore score, bool isNewRecord)
	{
		AudioManager.Pause ();
		effects.PlayGameCrear ();

		controls.Hide ();

		if (tutorial != null) {
			tutorial.StopTutorial ();
		}

		// Only hands the result to the clear panel; OpenGameClearPanel opens it separately.
		controls.gameClearPanel.SetScore (levelInfo, score, isNewRecord);
	}

	public void OpenGameClearPanel()
	{
		controls.gameClearPanel.Open ();
	}
	
	public void OnClickPause()
	{
		AudioManager.PlayClickSound ();
		AudioManager.Pause ();
		levelManager.OnGamePause ();
		controls.pausePanel.Open ();
	}
	
	public void OnClickItemButton(ItemButton itemButton)
	{
		StartWaitItem (itemButton);
	}

	public void OnDeployedItem(Item item)
	{
		controls.itemMenuPanel.UpdateItem (item);
	}

	/// <summary>
	/// Ignored while the player is warping or an item is already waiting or being dragged, so a new
	/// item cannot spawn while one is held.
	/// </summary>
	void StartWaitItem (ItemButton itemButton)
	{
		if (LevelManager.instance.player.isWarping) return;
		if (waitingItem != null) return;
		if (draggingItem != null) return;

		isWaitingItemCancelable = false;

		Item item = Item.NewInstance(itemButton.itemData.item);
		item.transform.position = GetItemWaitingPoint ();
		waitingItem = item;
		// A freshly created item with no block has the blocks it can be deployed on highlighted.
		if (waitingItem.currentBlock == null) {
			levelManager.ShowItemDeployableBlocks(waitingItem);
		}
	}

	/// <summary>
	/// Under a tutorial, items other than the target are refused. Starting a drag clears
	/// waitingItem, and the highlight depends on whether the item has no block yet (deployable
	/// blocks) or already sits on one (draggable blocks).
	/// </summary>
	void StartDragItem (Item item)
	{
		if (LevelManager.instance.player.isWarping) return;

		if (tutorial != null) {
			if (tutorial.IsTarget(item)) {
				tutorial.OnStartDraggingItem(item);
			} else {
				return;
			}
		}

		waitingItem = null;
		draggingItem = item;
		draggingItem.OnStartDragging ();

		if (draggingItem.currentBlock == null) {
			levelManager.ShowItemDeployableBlocks (draggingItem);
		} else {
			levelManager.ShowItemDraggableBlocks (draggingItem);
		}
	}

	/// <summary>
	/// Floor items follow the floor block under the pointer, and wall items are dragged to the
	/// block on SIDE_B of the hit wall block. With nothing suitable under the pointer, Drag is not
	/// called.
	/// </summary>
	void DragItem ()
	{
		if (draggingItem == null)
			return;

		if (draggingItem.isFloorItem) {
			if (selectedFloor != null) {
				draggingItem.Drag (selectedFloor);
			}
		} else if (draggingItem.isWallItem) {
			if (selectedWall != null) {
				Block block = LevelManager.GetSideBlock(selectedWall.blockInfo, BlockInfo.SIDE_B);
				if (block != null) {
					draggingItem.Drag (block);
				}
			}
		}
	}
	
	/// <summary>
	/// Under a tutorial, a non-target item is not passed to OnStopDragging, yet draggingItem is
	/// still cleared and the highlights are hidden. selectedFloor, or the side block for wall
	/// items, may be null when passed.
	/// </summary>
	void StopDragItem ()
	{
		if (draggingItem == null)
			return;

		if (draggingItem.isFloorItem) {
			if (tutorial != null) {
				if (tutorial.IsTarget (draggingItem)) {
					draggingItem.OnStopDragging (this, selectedFloor);
					tutorial.OnDroppedItem(draggingItem);
				}
			} else {
				draggingItem.OnStopDragging (this, selectedFloor);
			}
		} else if (draggingItem.isWallItem) {
			Block block = null;
			if (selectedWall != null) block = LevelManager.GetSideBlock(selectedWall.blockInfo, BlockInfo.SIDE_B);

			if (tutorial != null) {
				if (tutorial.IsTarget (draggingItem)) {
					draggingItem.OnStopDragging (this, block);
					tutorial.OnDroppedItem(draggingItem);
				}
			} else {
				draggingItem.OnStopDragging (this, block);
			}
		}

		draggingItem = null;
		
		levelManager.HideItemDeployableBlocks ();
	}

	/// <summary>
	/// The Escape key returns to the SelectLevel scene from any game state, because Update calls
	/// this before checking the state.
	/// </summary>
	void CheckESC()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			StartLoadScene("SelectLevel");
		}
	}

	/// <summary>
	/// Measures press duration and movement in world space. For example, a still press held for 0.1
	/// seconds ends near 0.1 plus the last frame's delta, which is under the 0.2-second tap limit;
	/// drifting past 0.3 units stops tracking for the rest of the press.
	/// </summary>
	void CheckTouchDown()
	{
		if (Input.GetMouseButtonDown (0)) {
			touchDownTime = 0;
			touchDownPosition = GetWorldPoint(Input.mousePosition);
		} else if (Input.GetMouseButton (0)) {
			if (touchDownPosition != Vector3.zero) {
				touchDownTime += Time.deltaTime;

				float distance = Vector3.Distance (touchDownPosition, GetWorldPoint(Input.mousePosition));
				if (distance > 0.3f) {
					touchDownTime = float.MaxValue;
					touchDownPosition = Vector3.zero;
				}
			}
		} else if (Input.GetMouseButtonUp (0)) {
			if (touchDownPosition != Vector3.zero) {
				touchDownTime += Time.deltaTime;

				float distance = Vector3.Distance (touchDownPosition, GetWorldPoint(Input.mousePosition));
				if (distance > 0.3f) {
					touchDownTime = float.MaxValue;
				}
			}
			touchDownPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// The item under the pointer from the last RaycastItem; it is not refreshed while an item is
	/// waiting or being dragged.
	/// </summary>
	Item selectedItem = null;

	void RaycastItem()
	{
		if (Physics.Raycast (ray, out hit, 100f, itemMask)) {
			Debug.DrawLine (ray.origin, hit.point, Color.yellow);
			selectedItem = hit.transform.gameObject.GetComponent<Item> ();
		} else {
			selectedItem = null;
		}
	}

	[HideInInspector] 
	public Block selectedFloor = null;

	/// <summary>
	/// A hit on a stackable item's collider resolves to the block the item stands on, so taps and
	/// drags over a stacked item target that block.
	/// </summary>
	void RaycastFloor()
	{
		if (Physics.Raycast (ray, out hit, 100f, floorMask)) {
			Debug.DrawLine (ray.origin, hit.point, Color.yellow);

			StackableItem stackableItem = hit.transform.parent.gameObject.GetComponent<StackableItem>();
			if (stackableItem != null) {
				selectedFloor = stackableItem.currentBlock;
			} else {
				selectedFloor = hit.transform.parent.gameObject.GetComponent<Block>();
			}
		} else {
			selectedFloor = null;
		}
	}
	
	[HideInInspector] 
	public Block selectedWall = null;
	
	void RaycastWall()
	{
		if (Physics.Raycast (ray, out hit, 100f, wallMask)) {
			Debug.DrawLine (ray.origin, hit.point, Color.yellow);
			
			StackableItem stackableItem = hit.transform.parent.gameObject.GetComponent<StackableItem>();
			if (stackableItem != null) {
				selectedWall = stackableItem.currentBlock;
			} else {
				selectedWall = hit.transform.parent.gameObject.GetComponent<Block>();
			}
		} else {
			selectedWall = null;
		}
	}

	/// <summary>
	/// Tests the upper and lower panel layers together and uses only the nearest hit; under a
	/// tutorial, only its target panel is forwarded.
	/// </summary>
	void RaycastPanel()
	{
		if (Physics.Raycast (ray, out hit, 100f, panelUpperMask | panelLowerMask)) {
			Debug.DrawLine (ray.origin, hit.point, Color.yellow);

			PanelButton panelButton = hit.transform.GetComponent<PanelButton>();
			if (tutorial != null) {
				if (tutorial.IsTarget(panelButton)) {
					tutorial.OnTapPanel(panelButton);
					levelManager.OnTapPanel(panelButton);
				}
			} else {
				levelManager.OnTapPanel(panelButton);
			}
		}
	}

	/// <summary>
	/// Projects a screen point onto the plane at cameraDistance in front of the camera, so press
	/// movement is measured in world units.
	/// </summary>
	Vector3 GetWorldPoint(Vector3 screenPoint)
	{
		Vector3 point = screenPoint;
		point.z = cameraController.cameraDistance;
		return Camera.main.ScreenToWorldPoint(point);
	}

	/// <summary>
	/// Viewport x is 0.1 and y is 1 minus 0.1 times aspect, so the gap from the top equals the gap
	/// from the left in pixels; for example, aspect 1.5 gives y = 0.85.
	/// </summary>
	Vector3 GetItemWaitingPoint()
	{
		return Camera.main.ViewportToWorldPoint(
				new Vector3(0.1f, 1f - 0.1f * cameraController.myCamera.aspect, cameraController.cameraDistance));
	}
}
