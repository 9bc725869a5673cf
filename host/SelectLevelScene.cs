// Scene "SelectLevel": one page of level buttons per group, the pager and the unlock popup.
using UnityEngine;

static class SelectLevelScene
{
	public static void Build()
	{
		var cameraObject = Make.Obj("Main Camera").At(0f, 0f, -10f);
		cameraObject.AddComponent<Camera>();

		var canvas = Make.Obj("Canvas", null, true).At(960f, 540f, 0f);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

		var uiObject = Make.Obj("UI");
		var ui = uiObject.AddComponent<UISelectLevel>();

		Make.Button("Button_Home", canvas, ui.OnClickHome);

		// The container only gets the group panel prefab here; no group panel is made in this
		// method.
		var groups = Make.Obj("LevelGroupPanelContainer", canvas, true).AddComponent<LevelGroupPanelContainer>();
		groups.levelGroupPanelPrefab = Prefabs.levelGroupPanel;

		var pagerObject = Make.Obj("LevelPagerPanel", canvas, true).At(0f, -450f, 0f);
		var pager = pagerObject.AddComponent<LevelPagerPanel>();
		pager.pagerImagePrefab = Prefabs.pagerImage;
		// Opaque orange-yellow: red 1, green 0.8, blue 0.
		pager.activePagerColor = new Color(1f, 0.8f, 0f, 1f);
		Make.Obj("Pager", pagerObject, true);
		// Back and Next call the pager's own handlers, while Home calls the UI component.
		Make.Button("Button_Back", pagerObject, pager.OnClickBack);
		Make.Button("Button_Next", pagerObject, pager.OnClickNext);

		var unlock = Make.Popup<UnlockPanel>("UnlockPanel", canvas);
		Make.Button("Button_OK", unlock.gameObject, unlock.OnClickOk);
		Make.Button("Button_No", unlock.gameObject, unlock.OnClickNo);
		Make.Hide(unlock);

		// The UI component gets its references only after every object they point to exists; it
		// reaches the unlock panel through the Controls object, and the two sounds and the
		// particle through Effects.
		ui.groupPanelContainer = groups;
		ui.pagerPanel = pager;
		ui.controls = new UISelectLevel.Controls { unlockPanel = unlock };
		ui.effects = new UISelectLevel.Effects {
			selectLevelSound = Make.Clip("selectLevel", 0.5f),
			unlockSound = Make.Clip("unlock", 1f),
			unlockParticle = Prefabs.unlockParticle,
		};
	}
}
