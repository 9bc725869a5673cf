// Scene "Main": the title screen with its managers, title letters, character, 3D play button and
// the Settings, Credits and Exit popups.
using UnityEngine;

/// <summary>
/// Builds the Main title scene in one pass: an AudioManager with two AudioSources and two clips, an
/// AdsManager, an AppManager holding the item materials and level groups, a fixed camera, the title
/// letters, a character card, the player and a 3D play button, and a canvas with three buttons and
/// three popups. Components are wired by field assignment, and UIMain is given its player, tap
/// point, pointer, play button, controls and effects last, once all of them exist. Prefabs.Build
/// must run first, since this reads oneShotSound, smoke and the level groups.
/// </summary>
static class MainScene
{
	public static void Build()
	{
		var audioObject = Make.Obj("AudioManager");
		audioObject.AddComponent<AudioSource>();
		audioObject.AddComponent<AudioSource>();
		var audio = audioObject.AddComponent<AudioManager>();
		audio.audioClips = new AudioClips { gameBGM = Make.Clip("gameBGM", 90f), clickSound = Make.Clip("click", 0.2f) };
		audio.oneShotPrefab = Prefabs.oneShotSound;

		Make.Obj("AdsManager").AddComponent<AdsManager>();

		var app = Make.Obj("AppManager").AddComponent<AppManager>();
		app.appImage = new Texture2D(64, 64);
		app.appImage.name = "appImage";
		// Both arrays list the Normal, Worn and Breaking variants in the same order, so one index
		// picks matching plain and highlight materials.
		app.itemMaterials = new[] { Make.Mat("ItemNormal"), Make.Mat("ItemWorn"), Make.Mat("ItemBreaking") };
		app.itemHightlightMaterials = new[] { Make.Mat("ItemHighlightNormal"), Make.Mat("ItemHighlightWorn"), Make.Mat("ItemHighlightBreaking") };
		// LevelGroups reads Prefabs.tutorialA1, which Prefabs.BuildLevel sets.
		app.levelGroups = Prefabs.LevelGroups();

		var cameraObject = Make.Obj("Main Camera").At(0f, 3f, -8f);
		// Three units up and eight back, pitched 10 degrees about x so it looks down toward the
		// origin.
		cameraObject.transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
		cameraObject.AddComponent<Camera>();

		BuildTitle();

		var chara = Make.Obj("TitleChara").At(0f, 1.5f, 2f);
		// A blank card, so that the character's flip has a shape to fold.
		Make.Mesh(chara, "TitleChara").sharedMesh = new Mesh {
			vertices = new[] { new Vector3(-0.5f, 0f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(-0.5f, 1f, 0f), new Vector3(0.5f, 1f, 0f) },
			triangles = new[] { 0, 2, 1, 2, 3, 1 },
		};
		chara.AddComponent<TitleChara>();

		var canvas = Make.Obj("Canvas", null, true).At(960f, 540f, 0f);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

		// The 3D objects the title's character walks over.
		var playerObject = Make.Obj("Player").At(-2.5f, 0f, 0f);
		// The Animator sits on the Player root with default state Idle, while the mesh is on the
		// rig child.
		Make.Anim(playerObject, "Idle");
		Make.Mesh(Make.Obj("rig", playerObject), "Player");
		var player = playerObject.AddComponent<PlayerForMain>();
		player.smokePrefab = Prefabs.smoke;
		player.dronSound = Make.Clip("dron", 1f);

		var tapPointObject = Make.Obj("TapPoint");
		tapPointObject.AddComponent<ParticleSystem>();
		var tapPoint = tapPointObject.AddComponent<TapPoint>();

		// The play button stands at x 2.5, mirroring the player at -2.5.
		var playButtonObject = Make.Obj("PlayButton").At(2.5f, 0f, 0f);
		Make.Mesh(playButtonObject, "PlayButtonBase");
		var buttonPart = Make.Obj("Button", playButtonObject).At(0f, 0.12f, 0f);
		Make.Mesh(buttonPart, "PlayButton");
		// The collider is centred on the part, which sits 0.12 up, and is 0.24 tall, so it spans
		// from 0 to 0.24 above the base; Item is one of the layers Host registers.
		Make.Box(buttonPart, Vector3.zero, new Vector3(1f, 0.24f, 1f), "Item");
		var playButton = playButtonObject.AddComponent<PlayButton>();

		var uiObject = Make.Obj("UI");
		var ui = uiObject.AddComponent<UIMain>();

		var settingsButton = Make.Button("Button_Settings", canvas, ui.OnClickSettings);
		var creditsButton = Make.Button("Button_Credits", canvas, ui.OnClickCredits);
		var shareButton = Make.Button("Button_Share", canvas, ui.OnClickShare);
		// ShareButton keeps one sprite per platform; the child Image below is made without a
		// sprite.
		var share = shareButton.gameObject.AddComponent<ShareButton>();
		share.androidSprite = Make.Sprite("ShareAndroid");
		share.iosSprite = Make.Sprite("ShareIOS");
		Make.Image("Image", shareButton.gameObject);

		var settings = Make.Popup<SettingsPanel>("SettingsPanel", canvas);
		// These switches pass slide true, so each gets a SlideButton as well as its Image_Off
		// child.
		Make.Switch("Button_Music", settings.gameObject, settings.OnClickMusic, true);
		Make.Switch("Button_Sounds", settings.gameObject, settings.OnClickSound, true);
		Make.Hide(settings);

		var credits = Make.Popup<CreditsPanel>("CreditsPanel", canvas);
		Make.Button("Button_MusicURL", credits.gameObject, credits.OnClickMusicURL);
		Make.Button("Button_SoundsURL", credits.gameObject, credits.OnClickSoundsURL);
		Make.Button("Button_AppURL", credits.gameObject, credits.OnClickApplicationURL);
		Make.Button("Button_Close", credits.gameObject, credits.OnClickClose);
		Make.Hide(credits);

		var exit = Make.Popup<ExitPanel>("ExitPanel", canvas);
		Make.Button("Button_Yes", exit.gameObject, exit.OnClickYes);
		Make.Button("Button_No", exit.gameObject, exit.OnClickNo);
		Make.Hide(exit);

		var pointer = Make.Pointer(canvas);

		ui.player = player;
		ui.tapPoint = tapPoint;
		ui.pointer = pointer;
		ui.playButton = playButton;
		ui.controls = new UIMain.Controls {
			settingsButton = settingsButton.gameObject,
			creditsButton = creditsButton.gameObject,
			shareButton = shareButton.gameObject,
			settingsPanel = settings,
			creditsPanel = credits,
			exitPanel = exit,
		};
		ui.effects = new UIMain.Effects { selectPlaySound = Make.Clip("selectPlay", 0.5f) };
	}

	// Six letter columns of four pages each; page 0 is the default letter.
	static void BuildTitle()
	{
		var titleObject = Make.Obj("Title").At(0f, 4f, 3f);
		var title = titleObject.AddComponent<Title>();
		string letters = "PUZZLE";
		title.containers = new TitleCharContainer[letters.Length];
		for (int i = 0; i < letters.Length; i++) {
			// Columns are one unit apart at x = i - 2.5, so the six run from -2.5 to 2.5, centred
			// on the title object.
			var column = Make.Obj("Column_" + i, titleObject).At(i - 2.5f, 0f, 0f);
			var container = column.AddComponent<TitleCharContainer>();
			container.containerId = i;
			container.defaultCharId = 0;
			container.chars = new TitleChar[4];
			for (int j = 0; j < container.chars.Length; j++) {
				var page = Make.Obj("Char_" + j, column);
				var titleChar = page.AddComponent<TitleChar>();
				// Page 0 takes the column's own letter of PUZZLE; other pages take the letter (i +
				// 5j) mod 26 places after A, e.g. column 0 page 1 gives 5, F, and column 5 page 3
				// gives 20, U.
				string letter = j == 0 ? letters.Substring(i, 1) : ((char)('A' + (i + j * 5) % 26)).ToString();
				titleChar.baseMesh = Make.Mesh(Make.Obj("Base", page), "TitleBase");
				titleChar.charMesh = Make.Mesh(Make.Obj("Letter_" + letter, page), "Letter_" + letter);
				// Every page starts inactive, page 0 included.
				page.SetActive(false);
				container.chars[j] = titleChar;
			}
			title.containers[i] = container;
		}
	}
}
