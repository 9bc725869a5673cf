/*
 * Builds and runs one stack of flip-up block panels behind a cover quad. CreateContainer must run
 * first: it makes the cover mesh, the upper and lower page-turn buttons, and one hidden BlockPanel
 * per entry of blockInfos. After that, OpenFirstPanel, OpenNextPanel, OpenPreviousPanel and
 * OpenPanel move currentPanelId around the stack as a ring. Each turn starts coroutines that swing
 * the outgoing panel closed and the incoming one open. Their callbacks clear isOpeningOrClosing,
 * toggle panel activity and report to LevelManager. OpenPanel can chain several turns in one
 * direction through autoTurnPages, which OnOpenedPanel counts down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlockPanelContainer : MonoBehaviour
{
	[HideInInspector] public int containerId;
	/// <summary>
	/// -1 means no panel is open; it is the value after CreateContainer and Init, and currentPanel
	/// then returns null.
	/// </summary>
	[HideInInspector] public int currentPanelId = -1;
	[HideInInspector] public bool isOpeningOrClosing;
	[HideInInspector] public PanelButton upperPanelButton;
	[HideInInspector] public PanelButton lowerPanelButton;
	[HideInInspector] public Vector2 panelSize;

	enum TurnDirect
	{
		None, Next, Previous
	};

	LevelManager levelManager;
	MeshObject coverMesh;
	List<BlockPanel> panelList = new List<BlockPanel>();

	/// <summary>
	/// Remaining turns of a multi-page OpenPanel: positive counts forward turns, negative counts
	/// backward ones, zero means no chain is running.
	/// </summary>
	int autoTurnPages;

	public BlockPanel currentPanel
	{
		get
		{
			if (currentPanelId <0)
			{
				return null;
			}
			return panelList[currentPanelId];
		}
	}
	
	/**
	 * パネル数を返します.
	 */
	public int panelCount
	{
		get
		{
			return panelList.Count;
		}
	}

	/// <summary>
	/// Releases the cover mesh, both buttons and every panel component held by this container, then
	/// empties the list.
	/// </summary>
	private void OnDestroy()
	{
		if (coverMesh != null)
		{
			Destroy (coverMesh);
		}

		if (upperPanelButton != null)
		{
			Destroy (upperPanelButton);
		}

		if (lowerPanelButton != null)
		{
			Destroy (lowerPanelButton);
		}

		// パネルを削除
		if (panelList != null)
		{
			for (int i = 0; i < panelList.Count; i++)
			{
				Destroy (panelList[i]);
			}
			panelList.Clear();
		}
	}

	/**
	 * パネルコンテナを作ります.
	 * 
	 * @param	levelConfig
	 * @param	containerId
	 * @param	panelButtonPrefab
	 * @param	blockInfos
	 * @param	blocks
	 */
	public void CreateContainer (LevelConfig levelConfig, int containerId, PanelButton panelButtonPrefab, BlockInfo[][][] blockInfos, out Block[][][] blocks)
	{
		levelManager = LevelManager.instance;

		this.containerId = containerId;
		this.currentPanelId = -1;

		float scale = LevelManager.scale;
		float panelWidth = LevelManager.panelColCount * scale;
		float panelHeight = LevelManager.panelRowCount * scale;
		// The quad's height adds panelMargin rows to the panel rows, so the cover is taller than
		// the block area. This local value is the one passed to every panel.
		Vector2 panelSize = new Vector2 (LevelManager.panelColCount * LevelManager.scale, (LevelManager.panelRowCount + LevelManager.panelMargin) * LevelManager.scale);
		// Pushes the cover back by the full panel depth along z.
		Vector3 position = new Vector3 (0f, 0f, LevelManager.panelRowCount * LevelManager.scale);

		// カバー
		coverMesh = new GameObject ("Cover").AddComponent<MeshObject> ();
		coverMesh.Init (1, levelConfig.panelMaterial, false, levelConfig.tangentsEnabled, levelConfig.castShadows);
		coverMesh.AddFace (new Vector3 (panelSize.x, panelSize.y, 0) + position, new Vector3 (panelSize.x, 0, 0) + position, new Vector3 (0, panelSize.y, 0) + position, new Vector3 (0, 0, 0) + position);
		coverMesh.CreateMesh ();
		coverMesh.transform.SetParent (this.transform);
		coverMesh.transform.localPosition = Vector3.zero;

		// パネルボタン（上）-- Local座標で指定
		GameObject upperPanelButtonGO = Instantiate (panelButtonPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		upperPanelButtonGO.layer = UILevel.panelUpperLayer;
		upperPanelButton = upperPanelButtonGO.GetComponent<PanelButton> ();
		upperPanelButton.type = PanelButton.PanelType.Upper;
		upperPanelButton.containerId = containerId;
		upperPanelButtonGO.transform.SetParent (this.transform);
		// The upper button sits centred on the width, near the top of the margin strip, and just
		// in front of the cover plane, 0.1 in front of panelHeight on z.
		upperPanelButtonGO.transform.localPosition = new Vector3 (panelWidth / 2, panelHeight + (LevelManager.panelMargin - scale * 0.75f), panelHeight - 0.1f);
		upperPanelButtonGO.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));

		// パネルボタン（下）-- Local座標で指定
		GameObject lowerPanelButtonGO = Instantiate (panelButtonPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
		lowerPanelButtonGO.layer = UILevel.panelLowerLayer;
		lowerPanelButton = lowerPanelButtonGO.GetComponent<PanelButton> ();
		lowerPanelButton.type = PanelButton.PanelType.Lower;
		lowerPanelButton.containerId = containerId;
		lowerPanelButtonGO.transform.SetParent (this.transform);
		lowerPanelButtonGO.transform.localPosition = new Vector3 (panelWidth / 2, 0.1f, -(scale * 0.75f));
		// The lower button lies flat at the front edge, turned 90 degrees about x and 180 about y.
		lowerPanelButtonGO.transform.localRotation = Quaternion.Euler (new Vector3 (90, 180, 0));

		// BlockPanel
		blocks = new Block[blockInfos.Length][][];
		BlockPanel panel;
		for (int i = 0; i < blockInfos.Length; i++)
		{
			GameObject panelGO = new GameObject ("BlockPanel_" + i);
			panelGO.transform.SetParent (this.transform);
			panelGO.transform.localPosition = Vector3.zero;
			panel = panelGO.AddComponent<BlockPanel> ();
			panel.CreatePanel (levelConfig, i, blockInfos[i], panelSize, out blocks[i]);
			// Every panel starts hidden; only an open animation makes a panel active.
			panel.SetActive(false);
			panelList.Add (panel);
		}
	}

	/**
	 * リセットする
	 */
	public void Init ()
	{
		// Returns to the no-panel state without rebuilding the panels; each panel is reset and
		// hidden.
		this.currentPanelId = -1;
		for (int i = 0; i < panelList.Count; i++)
		{
			panelList[i].Init();
			panelList[i].SetActive(false);
		}
	}
	
	/**
	 * 指定Idのパネルを取得する
	 */
	public BlockPanel GetPanel (int panelId)
	{
		return panelList [panelId];
	}

	/**
	 * パネルに触れないようにする
	 */
	public void SetLocked (bool locked)
	{
		// With one panel or none there is nothing to turn to, so both buttons stay locked whatever
		// is asked.
		if (panelList.Count > 1)
		{
			this.upperPanelButton.SetLocked (locked);
			this.lowerPanelButton.SetLocked (locked);
		}
		else
		{
			this.upperPanelButton.SetLocked (true);
			this.lowerPanelButton.SetLocked (true);
		}
	}
	
	/**
	 * パネルをめくる方向を取得する.
	 * 
	 * @param	panelId
	 */
	TurnDirect GetPanelTurnDirect (int panelId, out int turnPages)
	{
		// 現在のパネルかどうか
		turnPages = 0;
		if (this.currentPanelId == panelId)
		{
			return TurnDirect.None;
		}

		int pages = panelId - this.currentPanelId;
		int nextPages;
		int prevPages;
		if (pages > 0)
		{
			nextPages = pages;
			prevPages = -this.currentPanelId - (this.panelCount - panelId);
		}
		else
		{
			// The target is behind, so the forward route wraps past the end. With current 3 and
			// target 1 in 5 panels, that is 1+(5-3) = 3 turns against 2 backward.
			nextPages = panelId + (panelCount - this.currentPanelId);
			prevPages = pages;
		}

		if (Mathf.Abs (nextPages) < Mathf.Abs (prevPages))
		{
			// もうすこし先のパネル
			turnPages = nextPages;
			return TurnDirect.Next;
		}
		else
		{
			// もうすこし前のパネル
			turnPages = prevPages;
			return TurnDirect.Previous;
		}
	}
	
	/**
	 * 展開方向に応じたボタンを返します.
	 * 
	 * @param	panelId
	 */
	public PanelButton GetPanelButton (int panelId)
	{
		int turnPages;
		TurnDirect turnDir = GetPanelTurnDirect (panelId, out turnPages);
		// Forward turns map to the lower button and backward turns to the upper one. The current
		// panel gets null.
		if (turnDir == TurnDirect.Next)
		{
			return this.lowerPanelButton;
		}
		else if (turnDir == TurnDirect.Previous)
		{
			return this.upperPanelButton;
		}
		
		return null;
	}
	
	/**
	 * 指定のパネルにめくる
	 * 
	 * @param	panelId
	 */
	public void OpenPanel (int panelId)
	{
		int turnPages;
		TurnDirect turnDir = GetPanelTurnDirect (panelId, out turnPages);
		
		// 現在のパネルの場合は何もしない
		if (turnDir == TurnDirect.None)
		{
			return;
		}

		if (turnDir == TurnDirect.Next)
		{
			// 前方のパネルをめくるアニメーション
			autoTurnPages = turnPages;
			OpenNextPanel();
		}
		else if (turnDir == TurnDirect.Previous)
		{
			// 後方のパネルをめくるアニメーション
			autoTurnPages = turnPages;
			OpenPreviousPanel();
		}
	}
	
	/**
	 * 最初のパネルを開く.
	 */
	public void OpenFirstPanel ()
	{
		this.currentPanelId = 0;
		StartOpenUpper (this.currentPanelId, OnOpenedFirstPanel);
	}
	
	/**
	 * 次のパネルを開く.
	 */
	public void OpenNextPanel ()
	{
		if (this.currentPanelId >= 0)
		{
			StartCloseLower (this.currentPanelId, OnClosedPanel);
		}
		if (this.currentPanelId < this.panelList.Count - 1)
		{
			this.currentPanelId++;
		}
		else if (this.currentPanelId == this.panelList.Count - 1)
		{
			// 最後のパネルだったら、最初に戻る
			this.currentPanelId = 0;
		}
		StartOpenUpper (this.currentPanelId, OnOpenedPanel);
	}
	
	/**
	 * 前のパネルを開く.
	 */
	public void OpenPreviousPanel ()
	{
		if (this.currentPanelId >= 0)
		{
			StartCloseUpper (this.currentPanelId, OnClosedPanel);
		}
		
		if (this.currentPanelId == 0)
		{
			this.currentPanelId = this.panelList.Count - 1;
		}
		else if (this.currentPanelId > 0)
		{
			this.currentPanelId--;
		}
		else
		{
			this.currentPanelId = 0;
		}
		StartOpenLower (this.currentPanelId, OnOpenedPanel);
	}
	
	void OnOpenedFirstPanel (int panelId)
	{
		this.isOpeningOrClosing = false;

		// カバー非表示
		this.coverMesh.gameObject.SetActive (false);

		this.levelManager.OnOpenedPanel (containerId, panelId);
		
		// パネルの開きに合わせて、ブロックを動かす
		this.panelList[panelId].OnFinishOpenPanel();
	}
	
	/// <summary>
	/// Steps autoTurnPages one toward zero. If a turn is still left, it starts it and returns
	/// before the panel is activated or reported. With autoTurnPages 2, the first callback leaves 1
	/// and turns again, and the second leaves 0 and finishes. Only the final panel reaches
	/// LevelManager.
	/// </summary>
	void OnOpenedPanel (int panelId)
	{
		if (this.autoTurnPages != 0)
		{
			if (this.autoTurnPages > 0)
			{
				this.autoTurnPages--;
				if (this.autoTurnPages > 0)
				{
					OpenNextPanel();
					return;
				}
			}
			else
			{
				this.autoTurnPages++;
				if (this.autoTurnPages < 0)
				{
					OpenPreviousPanel();
					return;
				}
			}
		}

		this.isOpeningOrClosing = false;
		
		// 指定のパネルをActiveにする
		this.panelList [panelId].SetActive (true);

		this.levelManager.OnOpenedPanel (containerId, panelId);

		// パネルの開きに合わせて、ブロックを動かす
		this.panelList[panelId].OnFinishOpenPanel();
	}

	/// <summary>
	/// Shared close callback: it hides the panel that finished closing and lets LevelManager and
	/// the panel react.
	/// </summary>
	void OnClosedPanel (int panelId)
	{
		this.isOpeningOrClosing = false;
		
		// 指定のパネルを非Activeにする
		this.panelList [panelId].SetActive (false);
		
		this.levelManager.OnClosedPanel (containerId, panelId);
		
		// パネルの閉じに合わせて、ブロックを動かす
		this.panelList[panelId].OnFinishClosePanel();
	}

	/**
	 * 上側からパネルを開くアニメーション.
	 * 
	 * @param	panelId
	 * @param	callback
	 */
	void StartOpenUpper (int panelId, UnityEngine.Events.UnityAction<int> callback)
	{
		this.isOpeningOrClosing = true;

		// パネルを最初から閉じておく
		this.panelList[panelId].OnStartOpenPanel (180);
		this.panelList[panelId].OpenCloseLower (180, Mathf.Sin (Mathf.PI), Mathf.Cos (Mathf.PI));
		StartCoroutine (OpenCloseUpper (true, panelId, 180, 90, callback));
	}
	
	/**
	 * パネルを閉じるアニメーション
	 * 
	 * @param	panelId
	 * @param	callback
	 */
	void StartCloseUpper (int panelId, UnityEngine.Events.UnityAction<int> callback)
	{
		this.isOpeningOrClosing = true;

		this.panelList[panelId].OnStartClosePanel (90);
		StartCoroutine (OpenCloseUpper (false, panelId, 90, 180, callback));
	}

	/**
	 * 下側からパネルを開くアニメーション.
	 * 
	 * @param	panelId
	 * @param	callback
	 */
	void StartOpenLower (int panelId, UnityEngine.Events.UnityAction<int> callback)
	{
		this.isOpeningOrClosing = true;

		// パネルを最初から閉じておく
		this.panelList[panelId].OnStartOpenPanel (90);
		this.panelList[panelId].OpenCloseUpper (90, Mathf.Sin (Mathf.PI / 2), Mathf.Cos (Mathf.PI / 2));
		StartCoroutine (OpenCloseLower (true, panelId, 90, 180, callback));
	}

	/**
	 * パネルを閉じるアニメーション
	 * 
	 * @param	panelId
	 * @param	callback
	 */
	void StartCloseLower (int panelId, UnityEngine.Events.UnityAction<int> callback)
	{
		this.isOpeningOrClosing = true;

		this.panelList[panelId].OnStartClosePanel(180);
		StartCoroutine (OpenCloseLower (false, panelId, 180, 90, callback));
	}

	/// <summary>
	/// Animates the upper half over levelManager.animDuration, easing with animCurve on normalised
	/// time. When the time is up, it snaps to toDegree and calls the callback. If animDuration is
	/// zero or less, the loop is skipped and only the final snap and callback happen. The cover
	/// moves with the panel only while it is active, which it is until the first panel has opened.
	/// </summary>
	IEnumerator OpenCloseUpper (bool isOpen, int panelId, float fromDegree, float toDegree, UnityEngine.Events.UnityAction<int> callback)
	{
		bool isActive = false;
		float startTime = Time.time;
		float rotate = toDegree - fromDegree;
		float angle;
		float radAngle;
		float dAngle;

		while(Time.time - startTime < levelManager.animDuration)
		{
			angle = fromDegree + rotate * levelManager.animCurve.Evaluate ((Time.time - startTime) / levelManager.animDuration);
			dAngle = Mathf.Abs (angle - fromDegree);
			radAngle = angle * Mathf.Deg2Rad;
			if (this.coverMesh.isActiveAndEnabled)
			{
				this.coverMesh.OpenCloseUpper (Mathf.Sin (radAngle), Mathf.Cos (radAngle));
			}
			this.panelList[panelId].OpenCloseUpper (angle, Mathf.Sin (radAngle), Mathf.Cos (radAngle));
			
			if (isOpen)
			{
				// An opening panel becomes visible once it has moved more than 2 degrees from its
				// start, not on the first frame.
				if (!isActive && dAngle > 2f)
				{
					// まくれる途中で表示
					isActive = true;
					this.panelList[panelId].SetActive(isActive);
				}
			}
			else
			{
				// A closing panel is hidden once it is past 88 of its 90 degrees, which is
				// effectively at the folded pose.
				if (dAngle > 88f)
				{
					// まくれる途中で隠す
					isActive = false;
					this.panelList[panelId].SetActive(isActive);
				}
			}
			yield return null;
		}

		radAngle = toDegree * Mathf.Deg2Rad;
		if (this.coverMesh.isActiveAndEnabled)
		{
			this.coverMesh.OpenCloseUpper (Mathf.Sin (radAngle), Mathf.Cos (radAngle));
		}
		this.panelList[panelId].OpenCloseUpper (toDegree, Mathf.Sin (radAngle), Mathf.Cos (radAngle));
		callback(panelId);
	}

	/// <summary>
	/// Same timing and show/hide rules as OpenCloseUpper, applied to the lower half. The cover's
	/// lower fold also gets the panel depth, panelRowCount times scale, as its third argument.
	/// </summary>
	IEnumerator OpenCloseLower (bool isOpen, int panelId, float fromDegree, float toDegree, UnityEngine.Events.UnityAction<int> callback)
	{
		bool isActive = false;
		float startTime = Time.time;
		float rotate = toDegree - fromDegree;
		float angle;
		float radAngle;
		float dAngle;
		
		while(Time.time - startTime < levelManager.animDuration)
		{
			angle = fromDegree + rotate * levelManager.animCurve.Evaluate ((Time.time - startTime) / levelManager.animDuration);
			dAngle = Mathf.Abs (angle - fromDegree);
			radAngle = angle * Mathf.Deg2Rad;
			if (this.coverMesh.isActiveAndEnabled)
			{
				this.coverMesh.OpenCloseLower (Mathf.Sin (radAngle), Mathf.Cos (radAngle), LevelManager.scale * LevelManager.panelRowCount);
			}
			this.panelList[panelId].OpenCloseLower (angle, Mathf.Sin (radAngle), Mathf.Cos (radAngle));

			if (isOpen)
			{
				if (!isActive && dAngle > 2f)
				{
					// まくれる途中で表示
					isActive = true;
					this.panelList[panelId].SetActive(isActive);
				}
			}
			else
			{
				if (dAngle > 88f)
				{
					// まくれる途中で隠す
					isActive = false;
					this.panelList[panelId].SetActive(isActive);
				}
			}
			yield return null;
		}
		
		radAngle = toDegree * Mathf.Deg2Rad;
		if (this.coverMesh.isActiveAndEnabled)
		{
			this.coverMesh.OpenCloseLower (Mathf.Sin (radAngle), Mathf.Cos (radAngle), LevelManager.scale * LevelManager.panelRowCount);
		}
		this.panelList[panelId].OpenCloseLower (toDegree, Mathf.Sin (radAngle), Mathf.Cos (radAngle));
		callback(panelId);
	}
}
