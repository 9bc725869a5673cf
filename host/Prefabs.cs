// The project's prefab assets, built once under one inactive root kept across scene loads, and the
// small helpers the scene builders share. Art is blank: empty meshes, plain materials, blank
// sprites and silent clips.
using PopupPuzzle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Factories shared by the scene builders and Prefabs; each returns the new object or component so
/// calls can be nested.
/// </summary>
static class Make
{
	/// <summary>A new object under parent (components are added after it is placed there).</summary>
	public static GameObject Obj(string name, GameObject parent = null, bool ui = false)
	{
		// With ui true the RectTransform exists from creation, which UI components and the
		// RectTransform casts in the scene builders rely on.
		var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) {
			// SetParent with false keeps the local values, so a later At places the object
			// relative to its parent.
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	public static GameObject At(this GameObject go, float x, float y, float z)
	{
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static Material Mat(string name)
	{
		return new Material(name);
	}

	public static Sprite Sprite(string name)
	{
		// Each call makes its own 4 by 4 texture named after the sprite; the sprite covers all of
		// it with a centred pivot at 100 pixels per unit.
		var texture = new Texture2D(4, 4);
		texture.name = name;
		return UnityEngine.Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
	}

	public static AudioClip Clip(string name, float length)
	{
		return new AudioClip(name, length);
	}

	/// <summary>An empty mesh and a plain material on go.</summary>
	public static MeshFilter Mesh(GameObject go, string material = "Default")
	{
		// A new Mesh and a new Material on every call, so no two objects share them; callers that
		// need a shape, such as the title card, replace sharedMesh afterwards.
		var filter = go.AddComponent<MeshFilter>();
		filter.sharedMesh = new Mesh();
		go.AddComponent<MeshRenderer>().material = Mat(material);
		return filter;
	}

	public static Animator Anim(GameObject go, string defaultState)
	{
		var animator = go.AddComponent<Animator>();
		animator.defaultState = defaultState;
		return animator;
	}

	public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, string layer)
	{
		// The layer is looked up by name, so the name should be one of the project layers, such as
		// those Host registers: Floor, Wall, Item, PanelUpper and PanelLower.
		go.layer = LayerMask.NameToLayer(layer);
		var box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		return box;
	}

	public static Text Text(string name, GameObject parent, string text = "")
	{
		var label = Obj(name, parent, true).AddComponent<Text>();
		label.text = text;
		return label;
	}

	public static Image Image(string name, GameObject parent, Sprite sprite = null)
	{
		var image = Obj(name, parent, true).AddComponent<Image>();
		image.sprite = sprite;
		return image;
	}

	public static Button Button(string name, GameObject parent, UnityAction onClick = null)
	{
		var go = Obj(name, parent, true);
		// The image's sprite is named after the button; a null onClick leaves no listener, so a
		// caller can add one later, as the Level scene's restart button does.
		go.AddComponent<Image>().sprite = Sprite(name);
		var button = go.AddComponent<Button>();
		if (onClick != null) {
			button.onClick.AddListener(onClick);
		}
		return button;
	}

	/// <summary>A popup: starts inactive, its Animator's default state is "Open".</summary>
	public static T Popup<T>(string name, GameObject canvas) where T : PopupPanel
	{
		var go = Obj(name, canvas, true);
		go.AddComponent<Image>().sprite = Sprite(name);
		Anim(go, "Open");
		// The popup component T is added last, after its Image and Animator.
		return go.AddComponent<T>();
	}

	/// <summary>The "Open" state's popup starts inactive once its children are made.</summary>
	public static void Hide(Component component)
	{
		// Deactivating the popup also hides every child made under it, so it is called once the
		// children are added.
		component.gameObject.SetActive(false);
	}

	/// <summary>The pointer that hops over what to tap (title screen and tutorials).</summary>
	public static Pointer Pointer(GameObject canvas)
	{
		var go = Obj("Pointer", canvas, true);
		go.AddComponent<Image>().sprite = Sprite("Pointer");
		Anim(go, "Idle");
		var pointer = go.AddComponent<Pointer>();
		pointer.message = Text("Text", go, "Tap");
		return pointer;
	}

	/// <summary>An on/off button with a child "Image_Off" (settings and pause popups).</summary>
	public static Button Switch(string name, GameObject parent, UnityAction onClick, bool slide)
	{
		var button = Button(name, parent, onClick);
		// Only slide switches get a SlideButton; every switch gets an Image_Off child, made after
		// the button's own Image.
		if (slide) {
			button.gameObject.AddComponent<SlideButton>();
		}
		Image("Image_Off", button.gameObject, Sprite("Off"));
		return button;
	}
}

/// <summary>
/// Prefab templates: each is built under root, and the scene builders read them from these static
/// fields.
/// </summary>
static class Prefabs
{
	public static GameObject root;

	// Shared by scenes
	public static GameObject oneShotSound;
	public static GameObject smoke;
	public static GameObject sparkle;
	public static GameObject unlockParticle;
	public static GameObject blockTap;

	// SelectLevel
	public static LevelGroupPanel levelGroupPanel;
	public static Image pagerImage;

	// Level
	public static PanelButton panelButton;
	public static GameCharacter[] characters;
	public static Item[] items;
	public static GameObject itemButton;
	public static Tutorial tutorialA1;

	public static void Build()
	{
		// The root is inactive, so every prefab below it is inactive in the hierarchy, and
		// DontDestroyOnLoad keeps it through scene loads; Host.Find sees it as a top-level object
		// named Prefabs.
		root = new GameObject("Prefabs");
		root.SetActive(false);
		Object.DontDestroyOnLoad(root);

		oneShotSound = Make.Obj("OneShotSound", root);
		oneShotSound.AddComponent<AudioSource>();

		smoke = Particle("Smoke", true);
		sparkle = Particle("Sparkle", true);
		unlockParticle = Particle("UnlockParticle", true);
		blockTap = Particle("BlockTapPoint", false);

		// Order matters: BuildLevel's item effects read sparkle and smoke and its Player reads
		// smoke, so the particles come first; LevelGroups, called later by MainScene, needs
		// tutorialA1 from BuildLevel.
		BuildSelectLevel();
		BuildLevel();
	}

	static GameObject Particle(string name, bool despawner)
	{
		var go = Make.Obj(name, root);
		// Every particle prefab gets a one-second duration; only those made with despawner true
		// get a ParticleDespawner, so BlockTapPoint has none.
		go.AddComponent<ParticleSystem>().duration = 1f;
		if (despawner) {
			go.AddComponent<ParticleDespawner>();
		}
		return go;
	}

	static void BuildSelectLevel()
	{
		// The three state templates a LevelButton holds: Locked, Unlocked with a step count and
		// stars, and Unlockable with a key button.
		var locked = Make.Obj("Locked", root, true);
		locked.AddComponent<Image>().sprite = Make.Sprite("Lock");

		var unlocked = Make.Obj("Unlocked", root, true);
		var steps = Make.Obj("Steps", unlocked, true);
		Make.Text("Text_Steps", steps, "0");
		var stars = Make.Obj("Stars", unlocked, true);
		for (int i = 0; i < 3; i++) {
			// The unlocked stars start at 30 percent alpha.
			Make.Image("Star_" + i, stars, Make.Sprite("Star")).color = new Color(1f, 1f, 1f, 0.3f);
		}

		var unlockable = Make.Obj("Unlockable", root, true);
		var unlockButton = Make.Button("Button_Unlock", unlockable);
		var key = Make.Image("Image_Key", unlockButton.gameObject, Make.Sprite("Key"));
		Make.Anim(key.gameObject, "Idle");

		var levelButton = Make.Obj("LevelButton", root, true);
		levelButton.AddComponent<Image>().sprite = Make.Sprite("LevelButton");
		levelButton.AddComponent<Button>();
		var button = levelButton.AddComponent<LevelButton>();
		button.lockedPrefab = locked;
		button.unlockedPrefab = unlocked;
		button.unlockablePrefab = unlockable;
		Make.Text("LevelNo", levelButton, "0");

		var groupPanel = Make.Obj("LevelGroupPanel", root, true);
		levelGroupPanel = groupPanel.AddComponent<LevelGroupPanel>();
		levelGroupPanel.levelButtonBasePrefab = levelButton;
		levelGroupPanel.badgeGold = Make.Sprite("BadgeGold");
		levelGroupPanel.badgeSilver = Make.Sprite("BadgeSilver");
		levelGroupPanel.badgeBronze = Make.Sprite("BadgeBronze");
		Make.Image("Image_Badge", groupPanel);
		Make.Text("Text", Make.Obj("GroupName", groupPanel, true));
		Make.Obj("Grid", groupPanel, true).AddComponent<GridLayoutGroup>();

		pagerImage = Make.Image("PagerImage", root, Make.Sprite("Pager"));
	}

	static void BuildLevel()
	{
		var panel = Make.Obj("PanelButton", root);
		Make.Mesh(panel, "PanelButton");
		panelButton = panel.AddComponent<PanelButton>();
		// The panel button goes on the PanelUpper layer with a 2 by 1 by 0.1 box.
		Make.Box(panel, Vector3.zero, new Vector3(2f, 1f, 0.1f), "PanelUpper");

		// Only Enemy2 is made with canMoveUpDown true; Player's false has no effect, since
		// Character sets that flag only on an Enemy.
		characters = new GameCharacter[] {
			Character<Player>("Player", CharacterType.Player, false),
			Character<Enemy>("Enemy1", CharacterType.Enemy1, false),
			Character<Enemy>("Enemy2", CharacterType.Enemy2, true),
		};

		// ItemMenuEntries walks this array in order and skips Goal and WarpPoint, so the menu
		// holds eight entries, from Ladder to BreakBox.
		items = new Item[] {
			Goal(),
			Ladder("Ladder", -1, false),
			Ladder("BreakLadder", 1, false),
			Ladder("FixedLadder", -1, true),
			Obstacle<ItemRock>("Rock", null),
			Obstacle<ItemFire>("Fire", "Particle"),
			Obstacle<ItemThorn>("Thorn", "Plate"),
			WarpPoint(),
			BoxItem("Box", -1),
			BoxItem("BreakBox", 1),
		};

		itemButton = Make.Obj("ItemButton", root, true);
		itemButton.AddComponent<Image>().sprite = Make.Sprite("ItemButton");
		itemButton.AddComponent<Button>();
		itemButton.AddComponent<ItemButton>();
		Make.Image("Image", itemButton);
		Make.Text("Num", itemButton, "0");

		tutorialA1 = Make.Obj("Tutorial_A_1", root).AddComponent<Tutorial>();
		tutorialA1.operations = TutorialA1Operations();
	}

	static T Character<T>(string name, CharacterType type, bool canMoveUpDown) where T : GameCharacter
	{
		var go = Make.Obj(name, root);
		Make.Anim(go, "Idle");
		var rig = Make.Obj("rig", go);
		Make.Mesh(rig, name);
		var shadow = Make.Obj("shadow", go);
		// The shadow is a Projector on its own child, with a far clip plane of 3.
		var projector = shadow.AddComponent<Projector>();
		projector.farClipPlane = 3f;
		var character = go.AddComponent<T>();
		character.type = type;
		character.rig = rig.transform;
		character.shadow = projector;
		// Type tests set the per-type fields: the smoke prefab for a Player, the up-down flag for
		// an Enemy.
		if (character is Player player) {
			player.smokePrefab = smoke;
		}
		if (character is Enemy enemy) {
			enemy.canMoveUpDown = canMoveUpDown;
		}
		return character;
	}

	static Item.Effects ItemEffects(string name)
	{
		// Every item gets fresh clips but shares the particle systems on the sparkle and smoke
		// prefabs, so those must already exist.
		return new Item.Effects {
			dragSound = Make.Clip("drag", 0.2f),
			deploySound = Make.Clip("deploy", 0.3f),
			breakSound = Make.Clip("break", 0.5f),
			deployParticle = sparkle.GetComponent<ParticleSystem>(),
			breakParticle = smoke.GetComponent<ParticleSystem>(),
		};
	}

	static T ItemRoot<T>(string name) where T : Item
	{
		var go = Make.Obj(name, root);
		Make.Mesh(go, name);
		var item = go.AddComponent<T>();
		item.effects = ItemEffects(name);
		return item;
	}

	static Item Goal()
	{
		var goal = ItemRoot<ItemGoal>("Goal");
		goal.height = 0.2f;
		// The GoalButton child sits at half the goal's height of 0.2.
		Make.Mesh(Make.Obj("GoalButton", goal.gameObject).At(0f, 0.1f, 0f), "GoalButton");
		return goal;
	}

	static Item Ladder(string name, int useLimit, bool isFixed)
	{
		var ladder = ItemRoot<ItemLadder>(name);
		ladder.useLimit = useLimit;
		ladder.isFixed = isFixed;
		// The box is 1 tall and centred 0.5 up, so it spans y 0 to 1, and it sits 0.1 toward
		// negative z.
		Make.Box(ladder.gameObject, new Vector3(0f, 0.5f, -0.1f), new Vector3(0.8f, 1f, 0.2f), "Item");
		return ladder;
	}

	static Item Obstacle<T>(string name, string child) where T : FloorItem
	{
		var item = ItemRoot<T>(name);
		Make.Box(item.gameObject, new Vector3(0f, 0.4f, 0f), new Vector3(0.8f, 0.8f, 0.8f), "Item");
		// The child argument picks the extra part: "Particle" adds a ParticleSystem child (Fire),
		// any other name a mesh child of that name (Thorn's Plate), and null nothing (Rock).
		if (child == "Particle") {
			Make.Obj(child, item.gameObject).AddComponent<ParticleSystem>();
		}
		else if (child != null) {
			Make.Mesh(Make.Obj(child, item.gameObject), child);
		}
		return item;
	}

	static Item WarpPoint()
	{
		var warp = ItemRoot<WarpPoint>("WarpPoint");
		warp.height = 0.1f;
		Make.Obj("Particle", warp.gameObject).AddComponent<ParticleSystem>();
		return warp;
	}

	static Item BoxItem(string name, int useLimit)
	{
		var box = ItemRoot<ItemBox>(name);
		box.height = 1f;
		box.useLimit = useLimit;
		// Three colliders: the root box on Item spans y 0 to 1; the F child's Floor box spans 0.5
		// to 1; the W child's Wall box is 0.02 thick at z -0.49, spanning -0.5 to -0.48.
		Make.Box(box.gameObject, new Vector3(0f, 0.5f, 0f), new Vector3(0.9f, 1f, 0.9f), "Item");
		var floor = Make.Obj("F", box.gameObject);
		Make.Mesh(floor, name + "Floor");
		Make.Box(floor, new Vector3(0f, 0.75f, 0f), new Vector3(1f, 0.5f, 1f), "Floor");
		var wall = Make.Obj("W", box.gameObject);
		Make.Mesh(wall, name + "Wall");
		Make.Box(wall, new Vector3(0f, 0.5f, -0.49f), new Vector3(1f, 1f, 0.02f), "Wall");
		return box;
	}

	/// <summary>The offer of the item menu: one entry per item moved by hand, none yet.</summary>
	public static ItemButtonData[] ItemMenuEntries()
	{
		// Needs items filled by Prefabs.Build; each entry gets a sprite named after the item's
		// object and a count of 0.
		var entries = new System.Collections.Generic.List<ItemButtonData>();
		foreach (var item in items) {
			if (item is ItemGoal || item is WarpPoint) {
				continue;
			}
			entries.Add(new ItemButtonData { item = item, image = Make.Sprite(item.name), num = 0 });
		}
		return entries.ToArray();
	}

	/// <summary>A slanted quad over one cell, rising to the right (or to the left) by one.</summary>
	public static Mesh SlopeCollider(bool risingRight)
	{
		float low = 0f, high = 1f;
		// With risingRight true the left edge at x -0.5 is at y 0 and the right edge at x 0.5 at y
		// 1; false swaps them, giving the left slope.
		float left = risingRight ? low : high, right = risingRight ? high : low;
		var mesh = new Mesh();
		mesh.name = risingRight ? "BlockRCollider" : "BlockLCollider";
		mesh.vertices = new[] {
			new Vector3(-0.5f, left, 0.5f), new Vector3(-0.5f, left, -0.5f),
			new Vector3(0.5f, right, 0.5f), new Vector3(0.5f, right, -0.5f),
		};
		mesh.uv = new[] { new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
		// Two triangles sharing the diagonal from vertex 0 to vertex 3 cover the quad; normals are
		// then computed from them.
		mesh.triangles = new[] { 3, 1, 0, 0, 2, 3 };
		mesh.RecalculateNormals();
		return mesh;
	}

	/// <summary>AppManager.levelGroups, in the order of the LevelGroup enum.</summary>
	public static LevelGroupInfo[] LevelGroups()
	{
		return new[] {
			new LevelGroupInfo {
				// Group B starts at 4 because group A holds levels 1 to 3; A's tutorial is on its
				// local level 1, and B has none.
				group = LevelGroup.A, startLevelNo = 1, levelNum = 3, levelConfig = Config("A"),
				tutorials = new[] { new TutorialInfo { localLevelNo = 1, tutorialPrefab = tutorialA1 } },
			},
			new LevelGroupInfo {
				group = LevelGroup.B, startLevelNo = 4, levelNum = 2, levelConfig = Config("B"),
				tutorials = new TutorialInfo[0],
			},
		};
	}

	static LevelConfig Config(string group)
	{
		// Material names carry the group letter, e.g. PanelA, BlockA and BlockHighlightA for group
		// A.
		return new LevelConfig {
			panelMaterial = Make.Mat("Panel" + group),
			blockMaterial = Make.Mat("Block" + group),
			blockHighlightMaterial = Make.Mat("BlockHighlight" + group),
			tangentsEnabled = false,
			castShadows = UnityEngine.Rendering.ShadowCastingMode.On,
		};
	}

	// A_1's tutorial: tap a block, flip a panel, tap the goal.
	static Tutorial.Operation[] TutorialA1Operations()
	{
		// BlockPosition takes container, panel, row and column, the same order Host prints; the
		// panel step targets container 1, panel 1.
		return new[] {
			Operation(Tutorial.Operation.TargetType.Block, new BlockPosition(0, 0, 0, 2), 0, 0),
			Operation(Tutorial.Operation.TargetType.Panel, null, 1, 1),
			Operation(Tutorial.Operation.TargetType.Block, new BlockPosition(1, 1, 0, 2), 0, 0),
		};
	}

	static Tutorial.Operation Operation(Tutorial.Operation.TargetType type, BlockPosition block, int containerId, int panelId)
	{
		// A null block becomes position 0 0 0 0; that same position fills the block target and
		// both the item target's position and toPosition, so every target is set whatever the
		// type.
		var position = block ?? new BlockPosition(0, 0, 0, 0);
		return new Tutorial.Operation {
			targetType = type,
			block = new Tutorial.BlockTarget { position = position },
			item = new Tutorial.ItemTarget { position = position, index = 0, toPosition = position },
			panel = new Tutorial.PanelTarget { containerId = containerId, panelId = panelId },
		};
	}
}
