/*
 * Places a perspective camera so the whole card fits on screen, using fieldOfView, the tilt
 * rotateX and the screen aspect. While the game is playing, it orbits around a pivot behind the
 * card as long as a left or right hold button is down, limited to 35 degrees each way. When both
 * buttons are released, it eases back to the computed view pose. SwitchViewMode animates back to
 * that pose and the field of view over one second, and OpeningMotion runs it once at level start
 * before calling a callback. CameraState records the phase, and Update relies on the enum's
 * declared order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public UILevel ui;
	public Player player = null;
	public TouchManager touchManager;
	[HideInInspector] public CameraState state;
	public float rotateX = 40.0f;
	public float fieldOfView = 35.0f;

	public Vector3 playerOffset = Vector3.zero;

	public Padding cameraPadding;

	Transform screenCenter;
	Vector3 viewPosition = Vector3.zero;
	[HideInInspector] public float cameraDistance;
	[HideInInspector] public Camera myCamera;

	/// <summary>
	/// Orbit speed in degrees per second while a rotate button is held.
	/// </summary>
	float rotateSpeed = 20.0f;
	float switchModeDuration = 1.0f;

	Vector2 cardSize;
	Vector3 cardBack;
	private bool isRotateR;
	private bool isRotateL;

	[System.Serializable]
	public class Padding
	{
		public float left;			// 左余白
		public float right;			// 右余白
		public float top;			// 上余白
		public float bottom;		// 下余白

		public Padding (float l, float r, float t, float b)
		{
			this.left = l;
			this.right = r;
			this.top = t;
			this.bottom = b;
		}
	}

	public enum CameraState
	{
		Idle,
		Openning,			// カメラを動かして開始
		SwitchingView,		// 視点移動中
		FollowingPlayer,	// プレイヤーに追従中
		ControllingForTouch,// タッチでカメラ制御中
		WaitingFollowPlayer	// プレイヤー追従待ち中（見下ろしからプレイ画面に遷移中）
	}

	void Start()
	{
		if (ui == null)
		{
			// When ui is left unassigned, a scene object named "UI" with a UILevel must exist.
			ui = GameObject.Find ("UI").GetComponent<UILevel> ();
		}

		state = CameraState.Idle;
		myCamera = GetComponent<Camera> ();
		cardSize = LevelManager.cardSize;
		SetCameraPosition ();
		// A child named "ScreenCenter" is required. Its distance from the camera becomes the depth
		// used by ScreenToWorldPoint.
		screenCenter = this.transform.FindChild ("ScreenCenter");
		cameraDistance = Vector3.Distance (this.transform.position, screenCenter.position);
	}

	void Update ()
	{
		if (LevelManager.gameState != PopupPuzzle.GameState.Playing)
		{
			return;
		}

		// カードの左右回転
		float yAngle = this.transform.eulerAngles.y > 180 ? this.transform.eulerAngles.y - 360f : this.transform.eulerAngles.y;
		if (isRotateR && !isRotateL)
		{
			// 右回転ボタンを押している間
			if(yAngle > -35f) this.transform.RotateAround (cardBack, Vector3.up, -Time.deltaTime * rotateSpeed);

		}
		else if (!isRotateR && isRotateL)
		{
			// 左回転ボタンを押している間
			if(yAngle < 35f) this.transform.RotateAround (cardBack, Vector3.up, Time.deltaTime * rotateSpeed);
		}
		else if (!isRotateR && !isRotateL)
		{
			// 初期状態の場合、controllerは戻る
			this.transform.position = Vector3.Lerp (this.transform.position,viewPosition,Time.deltaTime*3f);
			this.transform.rotation = Quaternion.Slerp (this.transform.rotation, Quaternion.Euler (rotateX, 0, 0), Time.deltaTime * 3f);
		}

		if (UIBase.IsPointerOverEventSystemGameObject())
		{
			return;
		}

		// Idle and SwitchingView are declared before the other states, so this comparison relies
		// on the enum order.
		if (state <= CameraState.SwitchingView)
		{
			return;
		}
	}

	public IEnumerator SwitchViewMode ()
	{
		// Re-entry guard. OpeningMotion sets Openning first, so its own call still runs.
		if (state == CameraState.SwitchingView)
		{
			yield break;
		}
		
		state = CameraState.SwitchingView;

		Vector3 startPos = this.transform.position;
		Quaternion startRotate = this.transform.rotation;
		float startFov = this.myCamera.fieldOfView;

		// 俯瞰視点に移動
		float startTime = Time.time;
		float time = 0;
		while(Time.time - startTime < switchModeDuration)
		{
			// Progress builds up from frame deltas rather than being read from elapsed time. The
			// final pose is assigned after the loop so the end state is exact.
			time += Time.deltaTime / switchModeDuration;
			this.transform.position = Vector3.Slerp (startPos, viewPosition, time);
			this.transform.rotation = Quaternion.Slerp (startRotate, Quaternion.Euler (rotateX, 0, 0), time);
			this.myCamera.fieldOfView = Mathf.Lerp (startFov, fieldOfView, time);
			yield return null;
		}
		this.transform.position = viewPosition;
		this.transform.rotation = Quaternion.Euler (rotateX, 0, 0);
		this.myCamera.fieldOfView = fieldOfView;

		// After the switch the camera is always left waiting to follow the player.
		state = CameraState.WaitingFollowPlayer;
	}

	public IEnumerator OpeningMotion (UnityEngine.Events.UnityAction callback)
	{
		state = CameraState.Openning;

		player = LevelManager.instance.player;

		yield return StartCoroutine (SwitchViewMode ());

		if (callback != null)
		{
			callback ();
		}
	}

	public void OnChangeScreenMode (PopupPuzzle.ScreenMode mode)
	{
		if (mode == PopupPuzzle.ScreenMode.View)
		{
			StartCoroutine (SwitchViewMode ());
		}
		else if (mode == PopupPuzzle.ScreenMode.Play)
		{
			// プレイヤーに追従開始する状態に
			this.state = CameraState.WaitingFollowPlayer;
		}
	}

	/**
	 * 視点モードでの位置を設定 (0.75は余分に隠れてるところ)
	 **/
	void SetCameraPosition ()
	{
		// カードの四隅がスクリーンの内側に収まるようにカメラの位置を調整する
		Vector3 viewOffset;
		// The long-over-short screen ratio, so portrait and landscape give the same value:
		// 1136x640 gives about 1.78.
		float windowRatio = Screen.width > Screen.height ? (float)Screen.width / (float)Screen.height : (float)Screen.height / (float)Screen.width;
		bool isLongDevice = false;
		if (windowRatio < 1.6f && (cardSize.x / cardSize.y) > 1.7f)
		{
			// iphone 4S 系の平べったいやつ
			// 単純にMaxにしかしない.
			isLongDevice = true;
			viewOffset = new Vector3 (0f, 0f, LevelManager.panelMargin);
		}
		else
		{
			viewOffset = new Vector3 (0f, 0f, LevelManager.panelMargin * 0.5f);
		}

		// With the defaults rotateX 40 and fieldOfView 35, the upper edge of the view points 22.5
		// degrees below horizontal and the lower edge 57.5 degrees.
		float upperSight = rotateX - fieldOfView / 2;
		float upperAngle = upperSight * Mathf.Deg2Rad;
		float lowerAngle = (upperSight + fieldOfView) * Mathf.Deg2Rad;
		
		float a = cardSize.y + viewOffset.y;
		float b = cardSize.y - LevelManager.panelMargin + viewOffset.z;
		// Solves for a horizontal distance c and height d. The lower sight line then meets the
		// ground at z = -viewOffset.z, and the upper sight line passes height a at a further depth
		// b. This follows from d - (c+b)·tan(upper) = a with d = c·tan(lower), so the card's top
		// edge stays just inside the frame.
		float c = (b * Mathf.Tan (upperAngle) + a) / (Mathf.Tan (lowerAngle) - Mathf.Tan (upperAngle));
		float d = c * Mathf.Tan (lowerAngle);
		
		// On wide cards shown on squarer screens, the distance comes from the card's width
		// instead. The height is scaled by the same ratio d/(b+c) so the viewing direction is
		// kept.
		if (isLongDevice)
		{
			// 横の幅から上下画角を計算してかぶる分のZ位置を割り出す
			float x = Mathf.Tan (fieldOfView * Mathf.Deg2Rad);
			float longLineHalf = cardSize.x / 2f / x; //厚さがlongLine分ある斜辺の長さの半分

			// 新しい斜辺の長さを求めて、同じ比率で上下の長さを求める
			float prime = d / (b + c) * (b + longLineHalf);
			viewPosition = new Vector3(0, prime, -(longLineHalf + viewOffset.z));
		}
		else
		{
			viewPosition = new Vector3(0, d, -(c + viewOffset.z));
		}

		myCamera.fieldOfView = fieldOfView;
		this.transform.localRotation = Quaternion.Euler (new Vector3 (rotateX, 0, 0));
		this.transform.position = viewPosition;

		// 遊んでるときの追従補正値
		cardBack = Vector3.forward * (cardSize.y - LevelManager.panelMargin);
		Vector3 center = new Vector3(0f, cardSize.y / 2, cardSize.y / 2 - LevelManager.panelMargin);
		// Stores the camera's offset from the card centre as computed for the view pose.
		playerOffset = this.transform.position - center;
	}

	public Vector3 ScreenToWorldPoint (Vector3 screenPoint)
	{
		// Projects onto the plane at cameraDistance, so the result is a point at the ScreenCenter
		// depth.
		return myCamera.ScreenToWorldPoint (new Vector3(screenPoint.x, screenPoint.y, cameraDistance));
	}

	public void OnPressDownCameraRight()
	{
		isRotateR = true;
	}
	public void OnPressUpCameraRight()
	{
		isRotateR = false;
	}
	public void OnPressDownCameraLeft()
	{
		isRotateL = true;
	}
	public void OnPressUpCameraLeft()
	{
		isRotateL = false;
	}
}
