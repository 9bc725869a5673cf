// The parts other code calls: sound (AudioManager), gestures (TouchManager) and pools (PoolManager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PartsTests
{
	/// <summary>
	/// The gesture events land here in the order they fire, and swipeAt and swipeDelta hold the
	/// values of the latest swipe event.
	/// </summary>
	readonly List<string> log = new List<string>();
	Vector3 swipeAt, swipeDelta;

	static string Say(Action action)
	{
		// The console writer is swapped so the action's prints are captured, and it is restored in
		// the finally even if the action throws.
		var console = Console.Out;
		var text = new StringWriter();
		Console.SetOut(text);
		try {
			action();
		}
		finally {
			Console.SetOut(console);
		}
		return text.ToString();
	}

	static Play Level()
	{
		var play = new Play();
		// The Level scene is loaded straight from start-up, and 0.1 s lets its objects start.
		Application.LoadLevel("Level");
		play.Run("wait 0.1");
		return play;
	}

	// The Level scene's TouchManager with its events logged.
	TouchManager Touch()
	{
		var touch = Play.Find<TouchManager>("TouchManager");
		touch.onSwipeStart.AddListener((at, delta) => Swiped("swipeStart", at, delta));
		touch.onSwipe.AddListener((at, delta) => Swiped("swipe", at, delta));
		touch.onSwipeEnd.AddListener(() => log.Add("swipeEnd"));
		touch.onPinchStart.AddListener(delta => log.Add("pinchStart " + delta));
		touch.onPinch.AddListener(delta => log.Add("pinch " + delta));
		touch.onPinchEnd.AddListener(() => log.Add("pinchEnd"));
		return touch;
	}

	void Swiped(string name, Vector3 at, Vector3 delta)
	{
		log.Add(name);
		swipeAt = at;
		swipeDelta = delta;
	}

	// One frame with fingers at these x (y 500): down on a touch's first frame, held after; no fingers: up.
	static void Fingers(Play play, bool down, params float[] xs)
	{
		// The mouse mirrors the first finger, is flagged as pressed on the landing frame, and is
		// flagged as released when no fingers remain; each call advances 0.02 s.
		Input.SetTouches(xs.Select(x => new Touch { position = new Vector2(x, 500f) }).ToArray());
		Input.SetMouse(new Vector3(xs.Length > 0 ? xs[0] : 0f, 500f, 0f), down, xs.Length > 0, xs.Length == 0);
		play.Run("wait 0.02");
	}

	static Vector3 World(float x)
	{
		// Converts a screen x at y 500 the way the gesture values are converted, so positions can
		// be compared exactly.
		return Play.Find<CameraController>("Main Camera").ScreenToWorldPoint(new Vector3(x, 500f, 0f));
	}

	[Fact]
	public void J25_Sound()
	{
		var play = new Play();
		var manager = Play.Find<AudioManager>("AudioManager");
		var music = manager.GetComponents<AudioSource>()[0];
		Assert.Contains("[Audio] play gameBGM (music)", play.Output);
		Assert.Contains("[Audio] play click", Say(AudioManager.PlayClickSound));
		var clip = new AudioClip("boom", 0.5f);
		AudioManager.PlaySound(clip, new Vector3(1f, 2f, 3f));
		var one = Host.Find("OneShotSound(Clone)");
		var source = one.GetComponent<AudioSource>();
		Assert.True(one.activeSelf && source.isPlaying && source.clip == clip);
		Assert.Equal(new Vector3(1f, 2f, 3f), one.transform.position);
		// The one-shot sound object stays active while its 0.5 s clip plays and is inactive by 0.6
		// s; the next PlaySound reuses that object with the new pitch.
		play.Run("wait 0.4");
		Assert.True(one.activeSelf);
		play.Run("wait 0.2");
		Assert.False(one.activeSelf);
		AudioManager.PlaySound(clip, Vector3.zero, 2f);
		Assert.True(one.activeSelf && source.pitch == 2f);

		AudioManager.Pause();
		Assert.False(music.isPlaying);
		AudioManager.Continue();
		Assert.True(music.isPlaying);
		manager.StartCoroutine(AudioManager.PauseForSeconds(1f));
		play.Run("wait 0.9");
		Assert.False(music.isPlaying);
		play.Run("wait 0.2");
		Assert.True(music.isPlaying);
		manager.StartCoroutine(AudioManager.PauseForSeconds(1f));
		// Stop during a timed pause keeps the music stopped after the pause ends.
		AudioManager.Stop();
		play.Run("wait 1.5");
		Assert.False(music.isPlaying);
	}

	[Fact]
	public void J26_Gestures()
	{
		var play = Level();
		Touch().StartMonitoring();
		// A single finger moving 200 pixels starts a swipe, and lifting it ends the swipe.
		Fingers(play, true, 900);
		Fingers(play, false, 900);
		Fingers(play, false, 1100);
		Fingers(play, false, 1200);
		Fingers(play, false);
		Fingers(play, true, 700, 1000);
		Fingers(play, false, 700, 1000);
		// The fingers close from 300 to 250 apart, so pinchStart reports 50; moving back to 300
		// gives -50, and lifting one finger ends the pinch.
		Fingers(play, false, 725, 975);
		Fingers(play, false, 700, 1000);
		Fingers(play, false, 700);
		Fingers(play, false);
		Assert.Equal(new[] { "swipeStart", "swipe", "swipeEnd", "pinchStart 50", "pinch -50", "pinchEnd" }, log);
	}

	[Fact]
	public void J27_Pools()
	{
		var play = Level();
		var manager = LevelManager.instance;
		var item = Item.NewInstance(manager.itemPrefabs[4]);
		item.Despawn();
		Assert.False(item.gameObject.activeSelf);
		// A despawned item is handed back by the next NewInstance for the same prefab; characters
		// pool the same way.
		Assert.Same(item, Item.NewInstance(manager.itemPrefabs[4]));
		var enemy = GameCharacter.NewInstance(manager.characterPrefabs[1]);
		PoolManager.Pools["Characters"].Despawn(enemy.gameObject);
		Assert.Same(enemy, GameCharacter.NewInstance(manager.characterPrefabs[1]));
		item.effects.PlayBreak(Vector3.zero, 1f);
		var smoke = Host.Find("Smoke(Clone)");
		// The break smoke is still active at 0.4 s and gone by 1.6 s, and playing the break again
		// reuses the same smoke object.
		play.Run("wait 0.4");
		Assert.True(smoke.activeSelf);
		play.Run("wait 1.2");
		Assert.False(smoke.activeSelf);
		item.effects.PlayBreak(Vector3.zero, 1f);
		Assert.True(smoke.activeSelf);
	}

	// Swipe threshold, point and offset to the anchor, re-anchoring; stopping ends the gestures, then no events.
	[Fact]
	public void Touch_SwipeValues()
	{
		var play = Level();
		var touch = Touch();
		Fingers(play, true, 900);
		Fingers(play, false, 900);
		Fingers(play, false, 1200);
		// Before StartMonitoring no event fires and the manager stays idle.
		Fingers(play, false);
		Assert.Empty(log);
		Assert.True(touch.IsIdle);

		touch.StartMonitoring();
		Fingers(play, true, 900);
		Fingers(play, false, 900);
		// A 20-pixel move is below the swipe threshold, so the log stays empty.
		Fingers(play, false, 920);
		Assert.Empty(log);
		Fingers(play, false, 1100);
		// The offset points from the current point back to the landing point, World(900), until a
		// second finger joins.
		Assert.Equal(World(1100), swipeAt);
		Assert.Equal(World(900) - World(1100), swipeDelta);
		Fingers(play, false, 1200);
		Assert.Equal(World(900) - World(1200), swipeDelta);
		Fingers(play, false, 1200, 600);
		Fingers(play, false, 1300, 700);
		// When the second finger joins at 1200 the anchor moves there, so the move to 1300 reports
		// World(1200) - World(1300).
		Assert.Equal(World(1200) - World(1300), swipeDelta);
		Assert.Equal(new[] { "swipeStart", "swipe", "swipe", "pinchStart 0" }, log);
		Assert.True(touch.IsSwiping);

		// StopMonitoring ends the open swipe and pinch at once, and later frames add nothing.
		touch.StopMonitoring();
		Fingers(play, false, 1500, 900);
		Fingers(play, false);
		Assert.Equal(new[] { "swipeStart", "swipe", "swipe", "pinchStart 0", "swipeEnd", "pinchEnd" }, log);
		Assert.False(touch.IsSwiping);
	}

	// Pinch start from the landing, then per frame (closing > 0); a lifted finger ends it.
	[Fact]
	public void Touch_PinchValues()
	{
		var play = Level();
		Touch().StartMonitoring();
		Fingers(play, true, 600, 900);
		Fingers(play, false, 600, 900);
		Fingers(play, false, 600, 850);
		Fingers(play, false, 600, 750);
		Fingers(play, false, 600, 1000);
		Fingers(play, false, 600);
		Fingers(play, false, 600, 700);
		Fingers(play, false, 600, 700);
		Fingers(play, false);
		// Traced: the landing distance of 300 closes to 250, giving pinchStart 50; 250 to 150
		// gives pinch 100; 150 to 400 gives -250. A second finger joining at 100 apart and held
		// still gives pinchStart 0.
		Assert.Equal(new[] { "pinchStart 50", "pinch 100", "pinch -250", "pinchEnd", "pinchStart 0", "pinchEnd" }, log);
	}

	// Reuse by prefab at the new pose; a scene load drops old objects and remakes the pool.
	[Fact]
	public void Pool_ReuseByPrefabAndSceneLoad()
	{
		var play = Level();
		var rock = LevelManager.instance.itemPrefabs[4].gameObject;
		var fire = LevelManager.instance.itemPrefabs[5].gameObject;
		var pool = PoolManager.Pools["Items"];
		var first = pool.Spawn(rock, Vector3.zero, Quaternion.identity);
		pool.Despawn(first);
		// Objects are reused only for their own prefab: a despawned rock isn't handed out for
		// fire, but the next rock spawn reuses it at the new position and rotation.
		Assert.NotSame(first, pool.Spawn(fire, Vector3.zero, Quaternion.identity));
		Assert.False(first.activeSelf);
		var rotation = Quaternion.Euler(0f, 90f, 0f);
		Assert.Same(first, pool.Spawn(rock, Vector3.one, rotation));
		Assert.True(first.activeSelf && first.transform.position == Vector3.one);
		Assert.Equal(rotation, first.transform.rotation);
		// While that rock is active, a further rock spawn makes a new object.
		Assert.NotSame(first, pool.Spawn(rock, Vector3.zero, Quaternion.identity));

		pool.Despawn(first);
		Application.LoadLevel("Level");
		play.Run("wait 0.1");
		// After a scene load the pool must be looked up again, and the old object compares equal
		// to null because it was destroyed.
		pool = PoolManager.Pools["Items"];
		var next = pool.Spawn(rock, Vector3.zero, Quaternion.identity);
		Assert.True(pool != null && first == null && next != null && next.activeSelf);
	}

	// A delayed despawn waits for its time; an immediate one cancels it.
	[Fact]
	public void Pool_DelayedDespawn()
	{
		var play = new Play();
		var prefab = Play.Find<AudioManager>("AudioManager").oneShotPrefab;
		var pool = PoolManager.Pools["Audio"];
		var one = pool.Spawn(prefab, Vector3.zero, Quaternion.identity);
		pool.Despawn(one, 1f);
		play.Run("wait 0.9");
		// During the delay the object stays active and isn't handed out again.
		Assert.True(one.activeSelf);
		Assert.NotSame(one, pool.Spawn(prefab, Vector3.zero, Quaternion.identity));
		play.Run("wait 0.2");
		Assert.False(one.activeSelf);
		Assert.Same(one, pool.Spawn(prefab, Vector3.zero, Quaternion.identity));

		pool.Despawn(one, 0.5f);
		// An immediate despawn cancels the pending 0.5 s one, so the reused object is still active
		// a second later.
		pool.Despawn(one);
		Assert.Same(one, pool.Spawn(prefab, Vector3.zero, Quaternion.identity));
		play.Run("wait 1");
		Assert.True(one.activeSelf);
	}

	// Music playing is not restarted; sounds off and music off keep them quiet.
	[Fact]
	public void Audio_SettingsOffSilence()
	{
		var play = new Play();
		var music = Play.Find<AudioManager>("AudioManager").GetComponents<AudioSource>()[0];
		// Printing nothing shows the BGM that is already playing isn't restarted.
		Assert.Equal("", Say(AudioManager.PlayBGM));
		SettingsManager.isSoundsOn = false;
		var clip = new AudioClip("boom", 0.5f);
		Assert.Equal("", Say(() => {
			AudioManager.PlayClickSound();
			AudioManager.Play2DSound(clip);
			AudioManager.PlaySound(clip, Vector3.zero);
			AudioManager.PlaySound(clip, Vector3.zero, 2f);
		}));
		// With sounds off, no one-shot object is made, so Host.Find throws.
		Assert.ThrowsAny<Exception>(() => Host.Find("OneShotSound(Clone)"));

		AudioManager.Stop();
		SettingsManager.isMusicOn = false;
		AudioManager.PlayBGM();
		AudioManager.Continue();
		// With music off, neither PlayBGM nor Continue restarts the stopped music.
		Assert.False(music.isPlaying);
	}
}
