// Scene "Level": the camera, the level's managers, the paper ball and desk props, and the canvas
// with the steps, item menu, camera-turn buttons and the Pause, Restart and Game Clear popups.
using UnityEngine;

/// <summary>
/// Builds the Level scene in one pass and wires its components to each other by field assignment:
/// camera and controller, touch manager, UI, generator and route finder, a LevelManager fed from
/// the shared Prefabs, three desk props, and a 1920 by 1080 canvas of buttons and popups. Build
/// reads Prefabs fields such as panelButton, characters, items and blockTap, so Prefabs.Build must
/// have run first. Creation order matters where one object must exist before another takes it.
/// UILevel receives its manager, controls and effects only at the end, once every control it points
/// to exists.
/// </summary>
static class LevelScene
{
	public static void Build()
	{
		var cameraObject = Make.Obj("Main Camera");
		var camera = cameraObject.AddComponent<Camera>();
		camera.fieldOfView = 35f;
		var cameraController = cameraObject.AddComponent<CameraController>();
		cameraController.rotateX = 40f;
		cameraController.fieldOfView = 35f;
		// A child of the camera, 18 units along its local z axis; Obj keeps local values when
		// parenting, so this offset moves with the camera.
		Make.Obj("ScreenCenter", cameraObject).At(0f, 0f, 18f);

		var touchManager = Make.Obj("TouchManager").AddComponent<TouchManager>();
		// The touch manager and the camera controller each hold the other, so both assignments are
		// needed.
		touchManager.cameraController = cameraController;
		cameraController.touchManager = touchManager;

		// UILevel awakes before LevelManager: it sets the layer numbers the blocks are made with.
		var ui = Make.Obj("UI").AddComponent<UILevel>();
		cameraController.ui = ui;

		Make.Obj("LevelGenerator").AddComponent<LevelGenerator>();
		Make.Obj("RouteFinder").AddComponent<RouteFinder>();

		// Built before the manager so the finished Kusudama component can be handed to it below.
		var kusudama = BuildKusudama();

		var managerObject = Make.Obj("LevelManager");
		var manager = managerObject.AddComponent<LevelManager>();
		manager.panelButtonPrefab = Prefabs.panelButton;
		manager.kusudama = kusudama;
		// Both meshes come from SlopeCollider: true gives the slope rising to the right (R), false
		// the one rising to the left (L).
		manager.blockRCollider = Prefabs.SlopeCollider(true);
		manager.blockLCollider = Prefabs.SlopeCollider(false);
		manager.characterPrefabs = Prefabs.characters;
		manager.itemPrefabs = Prefabs.items;
		manager.animDuration = 3f;

		Prop<Cup>("Cup");
		Prop<Stand>("Stand");
		Prop<Pencil>("Pencil");

		// With ui true the canvas gets a RectTransform, which the cast on the next line needs; the
		// position is half of 1920 by 1080, so the canvas is centred on itself.
		var canvas = Make.Obj("Canvas", null, true).At(960f, 540f, 0f);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

		var stepsParent = Make.Obj("Steps", canvas, true);
		var stepsText = Make.Text("Text_Steps", stepsParent, "0 steps");
		stepsParent.SetActive(false);

		var pauseButton = Make.Button("Button_Pause", canvas, ui.OnClickPause);
		pauseButton.gameObject.SetActive(false);
		var rightButton = TurnButton("Button_CameraRight", canvas, cameraController.OnPressDownCameraRight, cameraController.OnPressUpCameraRight);
		var leftButton = TurnButton("Button_CameraLeft", canvas, cameraController.OnPressDownCameraLeft, cameraController.OnPressUpCameraLeft);

		// No listener yet: the Restart popup it opens is made further down, and its Open is added
		// once that popup exists.
		var restartButton = Make.Button("Button_Restart", canvas);

		var itemMenuObject = Make.Obj("ItemMenu", canvas, true);
		var itemMenu = itemMenuObject.AddComponent<ItemMenuPanel>();
		itemMenu.ui = ui;
		itemMenu.itemButtonPrefab = Prefabs.itemButton;
		itemMenu.items = Prefabs.ItemMenuEntries();
		itemMenuObject.SetActive(false);

		// Each popup follows one order: Popup creates it with an Image and an Animator, its
		// children are added while it is active, and Make.Hide deactivates it last.
		var pause = Make.Popup<PausePanel>("PausePanel", canvas);
		LevelNo(pause.gameObject);
		// These switches pass slide false, so no SlideButton is added, unlike the title screen's
		// settings switches.
		Make.Switch("Button_Music", pause.gameObject, pause.OnClickMusic, false);
		Make.Switch("Button_Sounds", pause.gameObject, pause.OnClickSounds, false);
		Make.Button("Button_Close", pause.gameObject, pause.OnClickClose);
		Make.Button("Button_Resume", pause.gameObject, pause.OnClickResume);
		Make.Button("Button_Restart", pause.gameObject, pause.OnClickRestart);
		Make.Button("Button_SelectLevel", pause.gameObject, pause.OnClickSelectLevel);
		Make.Hide(pause);

		var restart = Make.Popup<RestartPanel>("RestartPanel", canvas);
		LevelNo(restart.gameObject);
		Make.Button("Button_Yes", restart.gameObject, restart.OnClickYes);
		Make.Button("Button_No", restart.gameObject, restart.OnClickNo);
		Make.Hide(restart);
		restartButton.onClick.AddListener(restart.Open);

		var clear = Make.Popup<GameClearPanel>("GameClearPanel", canvas);
		LevelNo(clear.gameObject);
		Make.Image("Image_NewRecord", clear.gameObject, Make.Sprite("NewRecord")).gameObject.SetActive(false);
		var clearSteps = Make.Obj("Steps", clear.gameObject, true);
		Make.Image("Image_Steps", clearSteps, Make.Sprite("Steps")).gameObject.SetActive(false);
		Make.Text("Text_Steps", clearSteps, "0").gameObject.SetActive(false);
		var stars = Make.Obj("Stars", clear.gameObject, true);
		for (int i = 0; i < 3; i++) {
			Make.Image("Star_" + i, stars, Make.Sprite("Star")).gameObject.SetActive(false);
		}
		Make.Button("Button_NextLevel", clear.gameObject, clear.OnClickNextLevel);
		Make.Button("Button_Restart", clear.gameObject, clear.OnClickRestart);
		Make.Button("Button_SelectLevel", clear.gameObject, clear.OnClickSelectLevel);
		Make.Button("Button_Share", clear.gameObject, clear.OnClickShare);
		Make.Hide(clear);

		var modeButton = Make.Button("ScreenModeButton", canvas);
		var screenMode = modeButton.gameObject.AddComponent<ScreenModeButton>();
		screenMode.viewMode = Make.Sprite("ViewMode");
		screenMode.playMode = Make.Sprite("PlayMode");
		Make.Image("Image", modeButton.gameObject, screenMode.playMode);
		modeButton.onClick.AddListener(screenMode.OnClick);

		// The pointer is hidden here, while the title screen leaves its own pointer active.
		Make.Pointer(canvas).gameObject.SetActive(false);

		ui.levelManager = manager;
		ui.controls = new UILevel.Controls {
			stepsText = stepsText,
			pauseButton = pauseButton,
			cameraRightButton = rightButton,
			cameraLeftButton = leftButton,
			itemMenuPanel = itemMenu,
			pausePanel = pause,
			gameClearPanel = clear,
		};
		// The block-tap particle is the ParticleSystem on the shared prefab itself, not on a copy
		// made here.
		ui.effects = new UILevel.Effects {
			gameClearSound = Make.Clip("gameClear", 2f),
			warpSound = Make.Clip("warp", 1f),
			panelTapSound = Make.Clip("panelTap", 0.3f),
			blockTapSound = Make.Clip("blockTap", 0.2f),
			starSound = Make.Clip("star", 0.3f),
			stepsCountSound = Make.Clip("stepsCount", 0.1f),
			blockTapParticle = Prefabs.blockTap.GetComponent<ParticleSystem>(),
		};
	}

	/// <summary>
	/// Two mesh halves, TamaL and TamaR, and a Congetti child with a ParticleSystem that starts
	/// inactive; the Kusudama component is added after the children so its fields can point at
	/// them.
	/// </summary>
	static Kusudama BuildKusudama()
	{
		var go = Make.Obj("Kusudama");
		var tamaL = Make.Obj("TamaL", go);
		Make.Mesh(tamaL, "TamaL");
		var tamaR = Make.Obj("TamaR", go);
		Make.Mesh(tamaR, "TamaR");
		var congetti = Make.Obj("Congetti", go);
		var particle = congetti.AddComponent<ParticleSystem>();
		congetti.SetActive(false);
		var kusudama = go.AddComponent<Kusudama>();
		kusudama.tamaL = tamaL;
		kusudama.tamaR = tamaR;
		kusudama.congettiParticle = particle;
		return kusudama;
	}

	static void Prop<T>(string name) where T : MonoBehaviour
	{
		var go = Make.Obj(name);
		Make.Mesh(go, name);
		go.AddComponent<T>();
	}

	static void LevelNo(GameObject popup)
	{
		// Each popup gets its own Level_No group with a Text child that starts as "Level. 0".
		Make.Text("Text", Make.Obj("Level_No", popup, true), "Level. 0");
	}

	// A camera-turn button: hidden until play starts; pointer down and up turn the camera.
	static UnityEngine.UI.Button TurnButton(string name, GameObject canvas, UnityEngine.Events.UnityAction down, UnityEngine.Events.UnityAction up)
	{
		// Made without an onClick listener; Host.Press calls the handler's down or up action for
		// press and release commands, after checking that the button is active and interactable.
		var button = Make.Button(name, canvas);
		var handler = button.gameObject.AddComponent<PressHandler>();
		handler.down = down;
		handler.up = up;
		button.gameObject.SetActive(false);
		return button;
	}
}
