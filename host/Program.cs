// Stands in for the engine's player and the scenes' data: it sets up the project settings, builds
// the prefabs and the three scenes (Main, SelectLevel, Level) from plain objects, runs the frames
// and passes on the clicks, taps and keys read from standard input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class Program
{
	static void Main(string[] args)
	{
		Host.Start(args.Length > 0 ? args[0] : "./data");
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) {
			Host.Run(line);
		}
	}
}

/// <summary>Pointer down / up on a UI object (the engine's event trigger), reached by press and release.</summary>
public class PressHandler : MonoBehaviour
{
	public UnityAction down;
	public UnityAction up;
}

public static class Host
{
	const float FrameTime = 1f / 60f;
	static readonly string[] UserLayers = { "Floor", "Wall", "Item", "PanelUpper", "PanelLower" };

	/// <summary>A fresh engine with the project settings, the prefabs and the "Main" scene loaded.</summary>
	public static void Start(string dataDir)
	{
		Engine.Reset();
		ResetGameStatics();
		Engine.Setup(dataDir, "Puzzle", 1920, 1080, UserLayers);
		Engine.RegisterScene("Main", MainScene.Build);
		Engine.RegisterScene("SelectLevel", SelectLevelScene.Build);
		Engine.RegisterScene("Level", LevelScene.Build);
		Prefabs.Build();
		Engine.LoadNow("Main");
	}

	// Static state of the game's scripts that would otherwise leak from one run into the next.
	static void ResetGameStatics()
	{
		AppManager.instance = null;
		AppManager.currentLevel = null;
		AdsManager.instance = null;
		LevelManager.instance = null;
		LevelManager.gameState = PopupPuzzle.GameState.Openning;
		LevelManager.panelRowCount = 10;
		LevelManager.panelColCount = 10;
		SettingsManager.isMusicOn = true;
		SettingsManager.isSoundsOn = true;
		SettingsManager.levelScores = null;
		SettingsManager.isLockedLevel = null;
		SettingsManager.playNums = null;
		foreach (var name in new[] { "instance", "musicSource", "soundSource" }) {
			typeof(AudioManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}
	}

	/// <summary>Runs one command line: wait, click, press, release, tap, drag, key, show, state.</summary>
	public static void Run(string line)
	{
		line = line.Trim();
		if (line.Length == 0) {
			return;
		}
		Console.WriteLine("> " + line);
		var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (words[0]) {
				case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
				case "click": Click(Rest(words, 1)); break;
				case "press": Press(Rest(words, 1), true); break;
				case "release": Press(Rest(words, 1), false); break;
				case "tap": Tap(words); break;
				case "drag": Drag(words); break;
				case "key": Key(words[1]); break;
				case "show": Show(Rest(words, 1)); break;
				case "state": State(); break;
				default: Console.WriteLine("  unknown command: " + words[0]); break;
			}
		}
		catch (HostError e) {
			Console.WriteLine("  " + e.Message);
		}
		catch (Exception e) {
			Console.WriteLine("[Exception] " + e);
		}
	}

	class HostError : Exception
	{
		public HostError(string message) : base(message) { }
	}

	static string Rest(string[] words, int from)
	{
		if (words.Length <= from) {
			throw new HostError("missing argument");
		}
		return string.Join(" ", words.Skip(from));
	}

	// One frame of game time; a script's exception is reported and the run goes on.
	static void Frame()
	{
		try {
			Engine.Frame(FrameTime);
		}
		catch (Exception e) {
			Console.WriteLine("[Exception] " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e));
		}
	}

	static void Wait(float seconds)
	{
		int frames = (int)Math.Round(seconds / FrameTime);
		for (int i = 0; i < frames && !Engine.quit; i++) {
			Frame();
		}
	}

	static void Click(string path)
	{
		var go = Find(path);
		var button = go.GetComponent<Button>();
		if (button == null) {
			throw new HostError("no button: " + path);
		}
		if (!button.isActiveAndEnabled) {
			throw new HostError("not clicked (inactive): " + path);
		}
		if (!button.interactable) {
			throw new HostError("not clicked (not interactable): " + path);
		}
		button.onClick.Invoke();
	}

	static void Press(string path, bool down)
	{
		var go = Find(path);
		var handler = go.GetComponent<PressHandler>();
		if (handler == null) {
			throw new HostError("no pointer handler: " + path);
		}
		var button = go.GetComponent<Button>();
		if (!go.activeInHierarchy || button != null && !button.interactable) {
			throw new HostError("not pressed (inactive): " + path);
		}
		var action = down ? handler.down : handler.up;
		if (action != null) {
			action();
		}
	}

	static void Key(string key)
	{
		if (key != "escape") {
			throw new HostError("unknown key: " + key);
		}
		Input.SetKeyDown(KeyCode.Escape);
		Frame();
	}

	// Down on one frame, up on the next: a quick tap.
	static void Tap(string[] words)
	{
		int i = 1;
		var point = Target(words, ref i);
		Console.WriteLine("  at " + Fmt(point.x) + " " + Fmt(point.y));
		Input.SetMouse(point, true, false, false);
		Frame();
		Input.SetMouse(point, false, false, true);
		Frame();
	}

	// Down at the first point, held there for two frames, moved over twelve, held at the second
	// for three more, then up there.
	static void Drag(string[] words)
	{
		int i = 1;
		var from = Target(words, ref i);
		if (i >= words.Length || words[i] != "to") {
			throw new HostError("drag TARGET to TARGET");
		}
		i++;
		var to = Target(words, ref i);
		Console.WriteLine("  from " + Fmt(from.x) + " " + Fmt(from.y) + " to " + Fmt(to.x) + " " + Fmt(to.y));
		Input.SetMouse(from, true, false, false);
		Frame();
		for (int k = 0; k < 2; k++) {
			Input.SetMouse(from, false, true, false);
			Frame();
		}
		const int steps = 12;
		for (int k = 1; k <= steps; k++) {
			Input.SetMouse(Vector3.Lerp(from, to, (float)k / steps), false, true, false);
			Frame();
		}
		for (int k = 0; k < 3; k++) {
			Input.SetMouse(to, false, true, false);
			Frame();
		}
		Input.SetMouse(to, false, false, true);
		Frame();
	}

	// TARGET: block C P ROW COL | item C P ROW COL | panel C upper|lower | obj PATH | at X Y
	static Vector3 Target(string[] words, ref int i)
	{
		if (i >= words.Length) {
			throw new HostError("missing target");
		}
		string kind = words[i++];
		switch (kind) {
			case "at": {
				var point = new Vector3(Num(words, i), Num(words, i + 1), 0f);
				i += 2;
				return point;
			}
			case "obj": {
				var path = words[i++];
				return ToScreen(Find(path).transform.position);
			}
			case "block": {
				var info = BlockAt(words, i);
				i += 4;
				return ToScreen(info.groundPosition.center);
			}
			case "item": {
				var info = BlockAt(words, i);
				i += 4;
				if (info.items.Count == 0) {
					throw new HostError("no item on that block");
				}
				var item = info.items[info.items.Count - 1];
				var box = item.GetComponent<BoxCollider>();
				return ToScreen(box != null ? item.transform.TransformPoint(box.center) : item.transform.position);
			}
			case "panel": {
				int c = (int)Num(words, i);
				string which = i + 1 < words.Length ? words[i + 1] : "";
				i += 2;
				NeedLevel();
				if (c < 0 || c >= LevelManager.panelContainerCount) {
					throw new HostError("no container " + c);
				}
				var container = LevelManager.GetPanelContainer(c);
				var button = which == "upper" ? container.upperPanelButton : which == "lower" ? container.lowerPanelButton : null;
				if (button == null) {
					throw new HostError("panel C upper|lower");
				}
				return ToScreen(button.transform.position);
			}
			default:
				throw new HostError("unknown target: " + kind);
		}
	}

	static float Num(string[] words, int i)
	{
		if (i >= words.Length) {
			throw new HostError("missing number");
		}
		return float.Parse(words[i], CultureInfo.InvariantCulture);
	}

	static void NeedLevel()
	{
		if (LevelManager.instance == null) {
			throw new HostError("not in a level");
		}
	}

	static BlockInfo BlockAt(string[] words, int i)
	{
		NeedLevel();
		int c = (int)Num(words, i), p = (int)Num(words, i + 1), row = (int)Num(words, i + 2), col = (int)Num(words, i + 3);
		try {
			return LevelManager.GetBlockInfo(new BlockPosition(c, p, row, col));
		}
		catch (IndexOutOfRangeException) {
			throw new HostError("no block " + c + " " + p + " " + row + " " + col);
		}
	}

	static Vector3 ToScreen(Vector3 world)
	{
		var camera = Camera.main;
		if (camera == null) {
			throw new HostError("no camera");
		}
		var p = camera.WorldToScreenPoint(world);
		return new Vector3(p.x, p.y, 0f);
	}

	// All objects of the stand-in engine, scene objects and prefabs alike.
	static List<GameObject> AllObjects()
	{
		var field = typeof(Engine).GetField("objects", BindingFlags.Static | BindingFlags.NonPublic);
		return ((List<GameObject>)field.GetValue(null)).ToList();
	}

	/// <summary>
	/// The object at PATH, names from a root object down; among objects of one name the first
	/// active one counts, else the first ("Name[N]" picks the Nth).
	/// </summary>
	public static GameObject Find(string path)
	{
		var parts = path.Trim('/').Split('/');
		var current = Pick(AllObjects().Where(go => go.transform.parent == null), parts[0]);
		for (int i = 1; i < parts.Length && current != null; i++) {
			var children = new List<GameObject>();
			foreach (Transform child in current.transform) {
				children.Add(child.gameObject);
			}
			current = Pick(children, parts[i]);
		}
		if (current == null) {
			throw new HostError("not found: " + path);
		}
		return current;
	}

	// Among objects named as the segment, the first active one, else the first; "Name[N]" picks
	// the Nth (from 0) of that name, e.g. the second item button.
	static GameObject Pick(IEnumerable<GameObject> objects, string segment)
	{
		string name = segment;
		int index = -1;
		int open = segment.LastIndexOf('[');
		if (open > 0 && segment.EndsWith("]") && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out index)) {
			name = segment.Substring(0, open);
		}
		else {
			index = -1;
		}
		var named = objects.Where(go => go.name == name).ToList();
		if (index >= 0) {
			return index < named.Count ? named[index] : null;
		}
		return named.FirstOrDefault(go => go.activeSelf) ?? named.FirstOrDefault();
	}

	static string Fmt(float v)
	{
		return v.ToString("0.##", CultureInfo.InvariantCulture);
	}

	static string Fmt(Vector3 v)
	{
		return "(" + Fmt(v.x) + ", " + Fmt(v.y) + ", " + Fmt(v.z) + ")";
	}

	static string Fmt(Color c)
	{
		return "(" + Fmt(c.r) + ", " + Fmt(c.g) + ", " + Fmt(c.b) + ", " + Fmt(c.a) + ")";
	}

	static void Show(string path)
	{
		var go = Find(path);
		var text = path + " active=" + go.activeInHierarchy + " self=" + go.activeSelf + " pos=" + Fmt(go.transform.position);
		var label = go.GetComponent<Text>();
		if (label != null) {
			text += " text=\"" + label.text + "\"";
		}
		var image = go.GetComponent<Image>();
		if (image != null) {
			text += " image=" + (image.sprite == null ? "none" : image.sprite.name) + " color=" + Fmt(image.color);
		}
		var button = go.GetComponent<Button>();
		if (button != null) {
			text += " interactable=" + button.interactable;
		}
		var renderer = go.GetComponent<Renderer>();
		if (renderer != null) {
			text += " material=" + (renderer.material == null ? "none" : renderer.material.name);
		}
		Console.WriteLine("  " + text);
	}

	static string Pos(BlockPosition p)
	{
		return p == null ? "none" : p.containerId + " " + p.panelId + " " + p.localCell.row + " " + p.localCell.col;
	}

	static void State()
	{
		Console.WriteLine("  scene " + Application.loadedLevelName);
		var level = AppManager.currentLevel;
		if (level != null) {
			Console.WriteLine("  level " + level.levelGroup + "-" + level.localLevelNo + " No." + level.levelNo);
		}
		var manager = LevelManager.instance;
		if (manager == null) {
			return;
		}
		Console.WriteLine("  game " + LevelManager.gameState);
		if (manager.player != null) {
			Console.WriteLine("  player " + Pos(manager.player.currentBlock));
		}
		var ui = GameObject.Find("UI");
		var uiLevel = ui == null ? null : ui.GetComponent<UILevel>();
		if (uiLevel != null) {
			Console.WriteLine("  steps \"" + uiLevel.controls.stepsText.text + "\"");
		}
		if (manager.enemies != null) {
			foreach (var enemy in manager.enemies) {
				Console.WriteLine("  enemy " + enemy.type + " " + Pos(enemy.currentBlock));
			}
		}
		for (int c = 0; c < LevelManager.panelContainerCount; c++) {
			Console.WriteLine("  container " + c + " panel " + LevelManager.GetPanelContainer(c).currentPanelId);
		}
		if (uiLevel != null) {
			var counts = new List<string>();
			foreach (Transform child in uiLevel.controls.itemMenuPanel.transform) {
				var itemButton = child.GetComponent<ItemButton>();
				if (itemButton != null && itemButton.itemData != null) {
					counts.Add(itemButton.itemData.item.name + "=" + itemButton.itemData.num);
				}
			}
			Console.WriteLine("  items " + (counts.Count == 0 ? "none" : string.Join(" ", counts)));
		}
	}
}
