// Level jobs J12-J17 and J23, and the rules of routes, block sides and cell parameters, through the host's scenes.
using System.Collections.Generic;
using PopupPuzzle;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test here opens its level through Open, which rewrites the saved locks and restarts the
/// app first. Blocks are then named by four numbers in the order BlockPosition takes them, the same
/// order that the "tap block" and "drag block" commands and the "player" line of `state` use.
/// </summary>
public class LevelTests
{
	// Starts the app with every level unlocked, goes to level select and picks the level.
	static Play Open(LevelGroup group, int localLevelNo)
	{
		// The lock strings must be saved before Restart, because progress is read from PlayerPrefs
		// when the app starts; there is one entry per level, three for group A and two for B.
		var play = new Play();
		PlayerPrefs.SetString("Locked.A", "0,0,0");
		PlayerPrefs.SetString("Locked.B", "0,0");
		PlayerPrefs.Save();
		play.Restart();
		// The waits give each scene change time to finish. Select opens on group A's page, so
		// group B needs one Next click first, and the button index is localLevelNo - 1, so local
		// level 3 taps Level_2.
		play.Run("wait 1", "tap obj PlayButton/Button", "wait 10");
		if (group == LevelGroup.B) {
			play.Run("click Canvas/LevelPagerPanel/Button_Next", "wait 1");
		}
		play.Run("click Canvas/LevelGroupPanelContainer/LevelGroupPanel(Clone)/Grid/Level_" + (localLevelNo - 1), "wait 8");
		return play;
	}

	static BlockInfo Info(int c, int p, int row, int col)
	{
		// This reads the live block of the loaded scene through LevelManager, so it reflects items
		// placed or removed and any flag a test has changed.
		return LevelManager.GetBlockInfo(new BlockPosition(c, p, row, col));
	}

	// The player's block and the steps text, as `state` prints them.
	static void At(Play play, string block, string steps)
	{
		// Carriage returns are stripped so the trailing "\n" also matches Windows line ends; that
		// newline, and the quotes around the steps text, keep "0 0 0 1" from matching a longer
		// block and "1 step" from matching "17 steps".
		var state = play.Run("state");
		Assert.Contains("player " + block + "\n", state.Replace("\r", ""));
		Assert.Contains("steps \"" + steps + "\"", state);
	}

	static void PointsAt(Pointer pointer, Vector3 world)
	{
		// The pointer's transform is in screen space, so the world point is projected through the
		// main camera before comparing, within 0.01.
		Assert.True(Vector3.Distance(Camera.main.WorldToScreenPoint(world), pointer.transform.position) < 0.01f);
	}

	[Fact]
	public void J12_LoadALevel()
	{
		var play = Open(LevelGroup.A, 3);
		var state = play.Run("state");
		// The player line shows Open started A-3 at 0 0 0 3, and "Box=2" is the count of boxes the
		// item menu can still place.
		foreach (var line in new[] { "level A-3", "game Playing", "player 0 0 0 3", "container 0 panel 0", "container 1 panel 0", "items Box=2" }) {
			Assert.Contains(line, state);
		}
		Assert.Equal(2, LevelManager.panelContainerCount);
		Assert.True(Info(1, 0, 1, 1).isGoal);
		Assert.Equal(ItemType.ROCK, Info(1, 0, 1, 0).GetTopItem().type);
		Assert.Equal(ItemType.BREAK_BOX, Info(1, 0, 2, 3).GetTopItem().type);
		// The break ladder is found by asking for LADDER, because GetItem matches by item family:
		// BREAK_LADDER and FIX_LADDER share ID_L, as CellParametersParse checks.
		Assert.Equal(ItemType.BREAK_LADDER, Info(0, 0, 0, 2).GetItem(ItemType.LADDER).type);
		Assert.True(LevelManager.GetPanelContainer(1).GetPanel(0).gameObject.activeSelf);
		foreach (var path in new[] { "Canvas/Steps", "Canvas/Button_Pause", "Canvas/ItemMenu", "Canvas/ItemMenu/ItemButton(Clone)" }) {
			Assert.True(Host.Find(path).activeInHierarchy, path);
		}
		// One container, and a cell without a block.
		var file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "Levels", "B_3.xml");
		System.IO.File.WriteAllText(file, "<Level><LevelScore baseSteps=\"3\" /><PanelContainer><Panel><Row>F1[S],F1,N</Row><Row>F0,F0,F0[G]</Row></Panel><Panel><Row>N,F1,F1</Row><Row>F0,F0,F0</Row></Panel></PanelContainer></Level>");
		try {
			AppManager.currentLevel = new LevelInfo(LevelGroup.B, 6, 3);
			Application.LoadLevel("Level");
			// The player starts on the S cell, row 0 column 0, and the tapped cell is two moves
			// away, so the counter reads 2; "N" leaves that cell without a block.
			play.Run("wait 8", "tap block 0 0 1 1", "wait 3");
			At(play, "0 0 1 1", "2 steps");
		}
		finally {
			System.IO.File.Delete(file);
		}
		// With tangents on, each face's vertices take that face's own tangent.
		var mesh = new GameObject("Faces").AddComponent<MeshObject>();
		mesh.Init(2, null, false, true, UnityEngine.Rendering.ShadowCastingMode.Off);
		mesh.AddFace(Vector3.forward, Vector3.zero, new Vector3(1, 0, 1), Vector3.right);
		mesh.AddFace(Vector3.up, Vector3.zero, new Vector3(0, 1, 1), Vector3.forward);
		mesh.CreateMesh();
		var tangents = mesh.mesh.tangents;
		// The loop assumes four vertices per face in the order the faces were added, so indices
		// 0-3 must carry the first face's right tangent and 4-7 the second face's forward tangent.
		for (int i = 0; i < 8; i++) {
			Assert.True((i < 4 ? Vector3.right : Vector3.forward) == new Vector3(tangents[i].x, tangents[i].y, tangents[i].z), i.ToString());
		}
	}

	[Fact]
	public void J13_Walk()
	{
		var play = Open(LevelGroup.A, 2);
		// A drag is not a tap, so the player stays at the start with the counter still at 0.
		play.Run("drag block 0 0 0 3 to block 0 0 0 1", "wait 2");
		At(play, "0 0 0 0", "0 steps");
		// The second tap comes 0.6 s after the first, while the player is still walking, and
		// replaces the first route, so the player ends at column 1 having counted one step.
		play.Run("tap block 0 0 0 3", "wait 0.6", "tap block 0 0 0 1", "wait 3");
		At(play, "0 0 0 1", "1 step");
		play.Run("tap block 1 0 0 3", "wait 5");
		At(play, "1 0 0 3", "7 steps");
		// Half a second after the slope is tapped the player is on it; two seconds later it has
		// slid back to 1 0 0 3, and the counter has not moved, so the slide adds no step.
		play.Run("tap block 1 0 0 2", "wait 0.5");
		At(play, "1 0 0 2", "7 steps");
		var slope = Info(1, 0, 0, 2).floorPosition;
		// The slope's floor centre lies midway in height between its left and right edges, to
		// three places.
		Assert.Equal((slope.left.y + slope.right.y) / 2, slope.center.y, 3);
		play.Run("wait 2");
		At(play, "1 0 0 3", "7 steps");
	}

	[Fact]
	public void J14_FlipPanels()
	{
		var play = Open(LevelGroup.A, 2);
		var own = LevelManager.GetPanelContainer(0);
		var single = LevelManager.GetPanelContainer(1);
		// At the start container 0 shows no lower button and container 1 shows neither; they are
		// checked again after the walk below.
		Assert.False(own.lowerPanelButton.gameObject.activeSelf);
		Assert.False(single.lowerPanelButton.gameObject.activeSelf || single.upperPanelButton.gameObject.activeSelf);
		Assert.False(Info(1, 0, 1, 0).canMove[BlockInfo.SIDE_L]);
		play.Run("tap block 1 0 1 3", "wait 7");
		Assert.NotNull(Info(1, 0, 0, 3).GetItem(ItemType.LADDER));
		Assert.True(own.lowerPanelButton.gameObject.activeSelf && own.upperPanelButton.gameObject.activeSelf);
		Assert.False(single.lowerPanelButton.gameObject.activeSelf);
		play.Run("tap panel 0 lower", "wait 1");
		// A flip takes more than one second: the container is still moving 1 s after the tap and
		// finished by 4 s, and only the panel it lands on stays active.
		Assert.True(own.isOpeningOrClosing);
		play.Run("wait 3");
		Assert.False(own.isOpeningOrClosing);
		Assert.Equal(1, own.currentPanelId);
		Assert.False(own.GetPanel(0).gameObject.activeSelf);
		Assert.True(own.GetPanel(1).gameObject.activeSelf);
		// After the flip the left neighbour of 1 0 1 0 is a block in container 0's new panel 1, so
		// side lookups follow each container's current panel, and that side opens.
		Assert.Same(Info(0, 1, 1, 3), LevelManager.GetSideBlockInfo(Info(1, 0, 1, 0), BlockInfo.SIDE_L));
		Assert.True(Info(1, 0, 1, 0).canMove[BlockInfo.SIDE_L]);
		play.Run("tap block 0 1 1 0", "wait 5");
		At(play, "0 1 1 0", "15 steps");
	}

	[Fact]
	public void J15_PlaceItems()
	{
		var play = Open(LevelGroup.A, 3);
		var ui = Play.Find<UILevel>("UI");
		const string button = "Canvas/ItemMenu/ItemButton(Clone)";
		play.Run("click " + button);
		Assert.NotNull(ui.waitingItem);
		// While a box waits to be placed, blocks report whether they can take it: 0 0 0 0 can, 0 0
		// 0 3 and 0 0 3 2 cannot.
		Assert.True(Info(0, 0, 0, 0).isItemDeployable);
		Assert.False(Info(0, 0, 0, 3).isItemDeployable);
		Assert.False(Info(0, 0, 3, 2).isItemDeployable);
		// Dropping on a block that cannot take the box places nothing on either block and clears
		// the drag.
		play.Run("drag block 0 0 0 0 to block 0 0 3 2", "wait 0.5");
		Assert.Null(ui.draggingItem);
		Assert.Empty(Info(0, 0, 3, 2).items);
		Assert.Empty(Info(0, 0, 0, 0).items);
		play.Run("click " + button);
		Assert.NotNull(ui.waitingItem);
		// A tap away from every block cancels the waiting box, clears the deployable flags and
		// keeps the count at 2.
		play.Run("tap at 100 100", "wait 0.5");
		Assert.Null(ui.waitingItem);
		Assert.False(Info(0, 0, 0, 0).isItemDeployable);
		Assert.Contains("items Box=2", play.Run("state"));
		play.Run("click " + button, "drag block 0 0 0 0 to block 0 0 0 0", "wait 1");
		// Dropping on the block the drag started from places the box; the ground then stands one
		// unit above the floor and the count falls to 1.
		Assert.Equal(1f, Info(0, 0, 0, 0).groundPosition.center.y - Info(0, 0, 0, 0).floorPosition.center.y, 3);
		Assert.Contains("items Box=1", play.Run("state"));
		Assert.True(Play.Find<UnityEngine.UI.Button>(button).interactable);
		// Placing the last box empties the count, and the menu button stops being interactable.
		play.Run("click " + button, "drag block 0 0 0 1 to block 0 0 0 1", "wait 1");
		Assert.Contains("items Box=0", play.Run("state"));
		Assert.Single(Info(0, 0, 0, 1).stackableItems);
		Assert.False(Play.Find<UnityEngine.UI.Button>(button).interactable);
	}

	[Fact]
	public void J16_MovePlacedItems()
	{
		var play = Open(LevelGroup.A, 3);
		const string button = "Canvas/ItemMenu/ItemButton(Clone)";
		play.Run("click " + button, "drag block 0 0 0 0 to block 0 0 0 0", "wait 1");
		play.Run("click " + button, "drag block 0 0 0 0 to block 0 0 0 0", "wait 1");
		var bottom = Info(0, 0, 0, 0).stackableItems[0];
		var top = Info(0, 0, 0, 0).stackableItems[1];
		// Dragging a box moves the whole stack from 0 0 0 0 to 0 0 0 1, bottom first, and both
		// boxes are repositioned over the new block at x -2.5.
		play.Run("drag obj Box(Clone) to block 0 0 0 1", "wait 1");
		Assert.Empty(Info(0, 0, 0, 0).items);
		Assert.Equal(new List<StackableItem> { bottom, top }, Info(0, 0, 0, 1).stackableItems);
		Assert.Equal(-2.5f, top.transform.position.x, 3);
		Assert.Equal(1.5f, top.transform.position.y, 3);
		// The drag toward 0 0 0 2 leaves both boxes on 0 0 0 1, and the bottom box stays at that
		// block's x.
		play.Run("drag obj Box(Clone) to block 0 0 0 2", "wait 1");
		Assert.Equal(2, Info(0, 0, 0, 1).stackableItems.Count);
		Assert.Empty(Info(0, 0, 0, 2).stackableItems);
		Assert.Equal(-2.5f, bottom.transform.position.x, 3);
	}

	[Fact]
	public void J17_ItemsAtWork()
	{
		var play = Open(LevelGroup.A, 3);
		// The goal sits in the other container and can't be reached from the start, so tapping it
		// moves nothing.
		play.Run("tap block 1 0 1 1", "wait 2");
		At(play, "0 0 0 3", "0 steps");
		play.Run("tap block 0 0 1 2", "wait 4");
		At(play, "0 0 1 2", "2 steps");
		// After the walk to 0 0 1 2 the break ladder on 0 0 0 2 is gone.
		Assert.Null(Info(0, 0, 0, 2).GetItem(ItemType.LADDER));
		const string button = "click Canvas/ItemMenu/ItemButton(Clone)";
		play.Run(button, "drag block 0 0 1 1 to block 0 0 1 1", "wait 1", button, "drag block 0 0 1 1 to block 0 0 1 1", "wait 1");
		// Two boxes on 0 0 1 1 raise its ground centre to 3.5, after which the goal can be
		// reached.
		Assert.Equal(3.5f, Info(0, 0, 1, 1).groundPosition.center.y, 3);
		play.Run("tap block 1 0 1 1", "wait 18");
		At(play, "1 0 1 1", "17 steps");
		Assert.Equal(GameState.GameClear, LevelManager.gameState);
		// Reaching the goal in 17 steps ends the game; on the way the break box at 1 0 2 3 is
		// removed while the rock at 1 0 1 0 stays.
		Assert.Empty(Info(1, 0, 2, 3).items);
		Assert.Equal(ItemType.ROCK, Info(1, 0, 1, 0).GetTopItem().type);
	}

	[Fact]
	public void WarpPointSendsThePlayerToItsTwinOpeningTheTwinsPanel()
	{
		var play = Open(LevelGroup.B, 1);
		// After 2.5 s the player stands on the warp block and container 1 has already turned to
		// panel 1; 5.5 s later it is on the twin at 1 1 0 0 and visible, with one step added.
		play.Run("tap block 0 0 0 3", "wait 2.5");
		At(play, "0 0 0 3", "3 steps");
		Assert.Equal(1, LevelManager.GetPanelContainer(1).currentPanelId);
		play.Run("wait 5.5");
		At(play, "1 1 0 0", "4 steps");
		Assert.True(LevelManager.instance.player.gameObject.activeSelf);
	}

	[Fact]
	public void J23_Tutorial()
	{
		// The tutorial accepts only the move its pointer shows: other taps and panel buttons leave
		// the position, counter and panel unchanged.
		var play = Open(LevelGroup.A, 1);
		var pointer = Play.Find<Pointer>("Canvas/Pointer");
		var container = LevelManager.GetPanelContainer(1);
		Assert.True(pointer.gameObject.activeSelf);
		Assert.Equal("Tap", pointer.message.text);
		PointsAt(pointer, Info(0, 0, 0, 2).groundPosition.center);
		play.Run("tap block 0 0 0 1", "wait 1", "tap panel 1 upper", "wait 4");
		At(play, "0 0 0 0", "0 steps");
		Assert.Equal(0, container.currentPanelId);
		play.Run("tap block 0 0 0 2", "wait 2");
		At(play, "0 0 0 2", "2 steps");
		// Once 0 0 0 2 is reached the pointer moves to container 1's upper button, 0.2 toward the
		// camera, and only that button turns the panel.
		PointsAt(pointer, container.upperPanelButton.transform.position + Vector3.back * 0.2f);
		play.Run("tap block 0 0 0 1", "wait 1", "tap panel 1 lower", "wait 4");
		At(play, "0 0 0 2", "2 steps");
		Assert.Equal(0, container.currentPanelId);
		play.Run("tap panel 1 upper", "wait 4");
		Assert.Equal(1, container.currentPanelId);
		PointsAt(pointer, Info(1, 1, 0, 2).groundPosition.center);
		play.Run("tap block 1 1 0 1", "wait 1");
		At(play, "0 0 0 2", "2 steps");
		// Tapping the block the pointer shows clears the level and hides the pointer.
		play.Run("tap block 1 1 0 2", "wait 3");
		Assert.Equal(GameState.GameClear, LevelManager.gameState);
		Assert.False(pointer.gameObject.activeSelf);
	}

	/// <summary>No route: no move; a goal block ends a route but is never passed through; a tapped slope routes to where the slide stops.</summary>
	[Fact]
	public void RouteFinderRoutes()
	{
		var play = Open(LevelGroup.A, 2);
		// Row 2 column 1 can't be reached from the start, so the player doesn't move.
		play.Run("tap block 0 0 2 1", "wait 2");
		At(play, "0 0 0 0", "0 steps");
		// Marking 0 0 0 2 as a goal stops any route through it, so 0 0 0 3 becomes unreachable,
		// while 0 0 0 2 itself is still reached in 2 steps.
		Info(0, 0, 0, 2).isGoal = true;
		play.Run("tap block 0 0 0 3", "wait 3");
		At(play, "0 0 0 0", "0 steps");
		play.Run("tap block 0 0 0 2", "wait 3");
		At(play, "0 0 0 2", "2 steps");
		// The flag is reset so the route to the slope can pass 0 0 0 2; the slide takes the player
		// to 1 0 0 3 and the total reaches 7.
		Info(0, 0, 0, 2).isGoal = false;
		play.Run("tap block 1 0 0 1", "wait 4");
		At(play, "1 0 0 3", "7 steps");
	}

	/// <summary>Level edges connect and 1.0 steps do not; a movable ladder passes any step, a fixed one only at its height.</summary>
	[Fact]
	public void BlockSidesFollowHeightsAndLadders()
	{
		Open(LevelGroup.A, 2);
		int l = BlockInfo.SIDE_L, r = BlockInfo.SIDE_R, f = BlockInfo.SIDE_F, b = BlockInfo.SIDE_B;
		// Each edge is checked from both of its blocks: the front of row r faces the back of row r
		// + 1, and the right of column c faces the left of column c + 1.
		Assert.True(Info(0, 0, 0, 0).canMove[r]);
		Assert.True(Info(0, 0, 0, 1).canMove[l]);
		Assert.True(Info(0, 0, 1, 0).canMove[f]);
		Assert.True(Info(0, 0, 2, 0).canMove[b]);
		Assert.False(Info(0, 0, 0, 2).canMove[f]);
		Assert.False(Info(0, 0, 1, 2).canMove[b]);
		Assert.False(Info(0, 0, 1, 3).canMove[r]);
		Assert.False(Info(1, 0, 1, 0).canMove[l]);
		Assert.False(Info(0, 0, 0, 0).canMove[f]);
		var manager = LevelManager.instance;
		// Deploying a ladder on 0 0 0 0 opens its front side, which had been closed.
		Item.NewInstance(manager.GetItemPrefab(ItemType.LADDER)).Deploy(LevelManager.GetBlock(Info(0, 0, 0, 0)));
		Assert.True(Info(0, 0, 0, 0).canMove[f]);
		Assert.True(Info(1, 0, 0, 3).canMove[f]);
		Assert.True(Info(1, 0, 1, 3).canMove[b]);
		// A box raises the ground of 1 0 1 3 by one unit, as in J15, so the ladder pair between
		// rows 0 and 1 closes in both directions.
		Item.NewInstance(manager.GetItemPrefab(ItemType.BOX)).Deploy(LevelManager.GetBlock(Info(1, 0, 1, 3)));
		Assert.False(Info(1, 0, 0, 3).canMove[f]);
		Assert.False(Info(1, 0, 1, 3).canMove[b]);
	}

	/// <summary>Rock, fire and thorn bar entry from every side until they are gone.</summary>
	[Fact]
	public void ObstaclesBarEntry()
	{
		Open(LevelGroup.A, 3);
		var goal = Info(1, 0, 1, 1);
		var stairs = Info(1, 0, 0, 0);
		// canMove is indexed by the SIDE_ constants; while its neighbours hold obstacles the goal
		// is open on a single side.
		Assert.Equal(new[] { false, true, false, false }, goal.canMove);
		Assert.False(stairs.canMove[BlockInfo.SIDE_R]);
		foreach (var block in new[] { Info(1, 0, 1, 0), Info(1, 0, 0, 1), Info(1, 0, 2, 1) }) {
			block.RemoveItem(block.GetTopItem());
		}
		// Sides are recomputed with UpdateAllSide after the obstacles are removed, and only then
		// does every side of the goal open, along with the stairs' right side.
		goal.UpdateAllSide();
		stairs.UpdateAllSide();
		Assert.Equal(new[] { true, true, true, true }, goal.canMove);
		Assert.True(stairs.canMove[BlockInfo.SIDE_R]);
	}

	[Fact]
	public void CellParametersParse()
	{
		// Only S, E1 and E2 name characters; G and E3 give None.
		Assert.Equal(CharacterType.Player, GameCharacterInfo.GetType("S"));
		Assert.Equal(CharacterType.Enemy1, GameCharacterInfo.GetType("E1"));
		Assert.Equal(CharacterType.Enemy2, GameCharacterInfo.GetType("E2"));
		Assert.Equal(CharacterType.None, GameCharacterInfo.GetType("G"));
		Assert.Equal(CharacterType.None, GameCharacterInfo.GetType("E3"));
		var items = new Dictionary<string, int> {
			{ "G", ItemType.GOAL }, { "L", ItemType.LADDER }, { "BL", ItemType.BREAK_LADDER }, { "FL", ItemType.FIX_LADDER },
			{ "R", ItemType.ROCK }, { "F", ItemType.FIRE }, { "T", ItemType.THORN }, { "B", ItemType.BOX },
			{ "BB", ItemType.BREAK_BOX }, { "W1", ItemType.WARP_POINT }, { "S", ItemType.NONE }, { "E1", ItemType.NONE }, { "X", ItemType.NONE },
		};
		// Character codes such as S and E1, like unknown codes, give ItemType.NONE.
		foreach (var pair in items) {
			Assert.True(pair.Value == ItemInfo.GetType(pair.Key), pair.Key);
		}
		Assert.Equal(ItemType.ID_L, ItemType.ID(ItemType.BREAK_LADDER));
		Assert.Equal(ItemType.ID_L, ItemType.ID(ItemType.FIX_LADDER));
		Assert.NotEqual(ItemType.BOX, ItemType.BREAK_BOX);
		// The id is the number after W, so "W12" gives 12; codes with no number give -1.
		Assert.Equal(12, new ItemInfo("W12", 0, 0, 1, 2).id);
		Assert.Equal(-1, new ItemInfo("B", 0, 0, 1, 2).id);
	}
}
