using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AppTestEnvironment;

public class InputTests : IDisposable
{
	// PointerInput updates itself on its first read in a frame: read at frame 0 of the fresh clock,
	// it forgets the pointer of the tests before.
	public InputTests()
	{
		EngineLoop.Reset();
		InputContextManager.ClearContexts();
		_ = PointerInput.Phase;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		InputContextManager.ClearContexts();
	}

	class Host : MonoBehaviour { }

	// A screen's or dialog's key mapper on an inactive child: the context registers it, and its own
	// scene setup (Awake, Start) is left out.
	static T Mapper<T>(GameObject context) where T : Component
	{
		var child = new GameObject(typeof(T).Name);
		child.SetActive(false);
		child.transform.SetParent(context.transform, false);
		return child.AddComponent<T>();
	}

	static KeyComboMapping Keys(params KeyCode[] keys)
	{
		var mapping = new GameObject("keys").AddComponent<KeyComboMapping>();
		mapping.KeyCombos = new List<KeyCombo> { new KeyCombo { Keys = new List<KeyCode>(keys) } };
		return mapping;
	}

	static void Tap(KeyCode key)
	{
		Input.Device.SetKey(key, true);
		EngineLoop.RunFrame();
		Input.Device.SetKey(key, false);
		EngineLoop.RunFrame();
	}

	// Holding Ctrl and pressing S runs Ctrl+S, not S; letting Ctrl go reports Ctrl+S's release once.
	[Fact]
	public void ShortcutManagerPicksTheLongestHeldCombination()
	{
		var manager = new ShortcutManager();
		var log = new List<string>();
		manager.RegisterShortcut(new[] { new[] { KeyCode.S } }, () => log.Add("S"));
		manager.RegisterShortcut(new[] { new[] { KeyCode.LeftControl, KeyCode.RightControl }, new[] { KeyCode.S } },
			() => log.Add("Ctrl+S"), () => log.Add("Ctrl+S up"));

		Input.Device.SetKey(KeyCode.RightControl, true);
		foreach (KeyCode key in new[] { KeyCode.None, KeyCode.S, KeyCode.None, KeyCode.RightControl, KeyCode.S, KeyCode.S })
		{
			if (key != KeyCode.None)
				Input.Device.SetKey(key, !Input.GetKey(key));
			EngineLoop.RunFrame();
			manager.CheckShortcuts();
		}

		Assert.Equal(new[] { "Ctrl+S", "Ctrl+S up", "S" }, log);
	}

	// As SheetActionsKeyboard holds a movement key: the action runs at once, again after 0.5 s, then
	// every 0.05 s (each frame of 0.125 s here), and stops with its end callback when the key is let go.
	[Fact]
	public void RepeatingActionRepeatsWhileTheKeyIsHeld()
	{
		EngineLoop.FrameDuration = 0.125f;
		var host = new GameObject("host").AddComponent<Host>();
		Input.Device.SetKey(KeyCode.RightArrow, true);
		EngineLoop.RunFrame();
		int runs = 0, ends = 0;
		new RepeatingAction(host, () => runs++, () => ends++, () => UnityService.GetKey(KeyCode.RightArrow));

		var runsPerFrame = new List<int> { runs };
		for (int i = 0; i < 6; i++)
		{
			EngineLoop.RunFrame();
			runsPerFrame.Add(runs);
		}
		Input.Device.SetKey(KeyCode.RightArrow, false);
		EngineLoop.RunFrames(3);

		Assert.Equal(new[] { 1, 1, 1, 1, 2, 3, 4 }, runsPerFrame);
		Assert.Equal(4, runs);
		Assert.Equal(1, ends);
	}

	// The screens' contexts get their keys; a listener that uses a key hides it from later ones; a
	// dialog's context at a deeper focus depth takes the keys until it closes; a cleared context gets none.
	[Fact]
	public void InputContextGetsItsKeysUntilCoveredOrCleared()
	{
		using var env = new AppTestEnvironment();
		int Questions() => env.Log.Count(m => m.StartsWith("Dialog \"Dialogs/Confirmation Dialog\" not shown"));
		var projectList = new GameObject("project list");
		projectList.AddComponent<InputContextComponent>();
		Mapper<ScoreProjectSceneController>(projectList);
		Mapper<ScoreProjectSceneController>(projectList);
		var otherScreen = new GameObject("other screen");
		otherScreen.AddComponent<InputContextComponent>();
		Mapper<ScoreProjectSceneController>(otherScreen);
		EngineLoop.RunFrame();

		// Escape asks to quit once a context: the first listener uses it, the second doesn't get it.
		Tap(KeyCode.Escape);
		Assert.Equal(2, Questions());

		var dialog = new GameObject("file browser");
		dialog.AddComponent<InputContextComponent>().focusDepth = 1;
		var dialogKeys = Mapper<FileBrowserDialogInputManager>(dialog);
		KeyComboMapping cancel = Keys(KeyCode.Escape);
		int cancels = 0;
		cancel.gameObject.AddComponent<Button>().onClick.AddListener(() => cancels++);
		Wire(Wire(Wire(Wire(Wire(dialogKeys, "backButtonMapping", Keys(KeyCode.LeftAlt, KeyCode.LeftArrow)),
			"forwardButtonMapping", Keys(KeyCode.LeftAlt, KeyCode.RightArrow)), "upButtonMapping", Keys(KeyCode.LeftAlt, KeyCode.UpArrow)),
			"confirmButtonMapping", Keys(KeyCode.Return)), "cancelButtonMapping", cancel);
		EngineLoop.RunFrame();
		Tap(KeyCode.Escape);
		Assert.Equal((1, 2), (cancels, Questions()));

		UnityEngine.Object.Destroy(dialog);
		EngineLoop.RunFrame();
		Tap(KeyCode.Escape);
		Assert.Equal((1, 4), (cancels, Questions()));
		Assert.True(projectList.GetComponent<InputContextComponent>().IsBeingProcessed());

		InputContextManager.ClearContexts();
		Tap(KeyCode.Escape);
		Assert.Equal(4, Questions());
		Assert.False(projectList.GetComponent<InputContextComponent>().IsBeingProcessed());
	}

	// Mouse: a press, frames held still (one of them the long press at 0.5 s), a move past the
	// threshold and the release, then nothing.
	[Fact]
	public void PointerInputPhasesFromTheMouse()
	{
		Assert.Equal(PointerPhase.None, PointerInput.Phase);
		Input.Device.MousePosition = new Vector3(100, 100);
		EngineLoop.RunFrame();
		Assert.Equal((PointerPhase.None, InputMode.Mouse), (PointerInput.Phase, PointerInput.InputMode));

		EngineLoop.FrameDuration = 0.125f;
		Input.Device.SetMouseButton(0, true);
		var phases = new List<PointerPhase>();
		for (int i = 0; i < 6; i++)
		{
			EngineLoop.RunFrame();
			phases.Add(PointerInput.Phase);
		}
		Assert.Equal(new[] { PointerPhase.Began, PointerPhase.Moved, PointerPhase.Moved, PointerPhase.Moved, PointerPhase.LongPress, PointerPhase.Moved }, phases);
		Assert.False(PointerInput.HasMoved);

		Input.Device.MousePosition = new Vector3(100, 109);
		EngineLoop.RunFrame();
		Assert.False(PointerInput.HasMoved);
		Input.Device.MousePosition = new Vector3(108, 106);
		EngineLoop.RunFrame();
		Assert.Equal((PointerPhase.Moved, true), (PointerInput.Phase, PointerInput.HasMoved));
		Assert.Equal(new Vector2(108, 106), PointerInput.GetPointerPosition());

		Input.Device.SetMouseButton(0, false);
		EngineLoop.RunFrame();
		Assert.Equal((PointerPhase.Ended, true), (PointerInput.Phase, PointerInput.HasMoved));
		EngineLoop.RunFrame();
		Assert.Equal(PointerPhase.None, PointerInput.Phase);
	}

	// Touch: a press that moves past the threshold, or whose long press was cancelled, never becomes
	// a long press; the press follows its own finger, and a cancelled touch ends it as Canceled.
	[Fact]
	public void PointerInputPhasesFromTouches()
	{
		Touch finger = new Touch { fingerId = 7, position = new Vector2(50, 50), phase = TouchPhase.Began };
		Input.Device.SetTouches(finger);
		EngineLoop.RunFrame();
		Assert.Equal((PointerPhase.Began, InputMode.Touch), (PointerInput.Phase, PointerInput.InputMode));

		PointerInput.SetCancelLongPress();
		finger.phase = TouchPhase.Stationary;
		Touch other = new Touch { fingerId = 2, position = new Vector2(300, 300), phase = TouchPhase.Began };
		Input.Device.SetTouches(other, finger);
		var phases = new HashSet<PointerPhase>();
		for (int i = 0; i < 40; i++)
		{
			EngineLoop.RunFrame();
			phases.Add(PointerInput.Phase);
		}
		Assert.Equal(new HashSet<PointerPhase> { PointerPhase.Moved }, phases);
		Assert.Equal(1, PointerInput.GetTouchIndexByFingerId(7));
		Assert.False(PointerInput.HasMoved);

		finger.phase = TouchPhase.Canceled;
		Input.Device.SetTouches(finger);
		EngineLoop.RunFrame();
		Assert.Equal(PointerPhase.Canceled, PointerInput.Phase);

		finger.phase = TouchPhase.Began;
		Input.Device.SetTouches(finger);
		EngineLoop.RunFrame();
		Assert.Equal(PointerPhase.Began, PointerInput.Phase);
		finger.position = new Vector2(50, 70);
		finger.phase = TouchPhase.Moved;
		Input.Device.SetTouches(finger);
		for (int i = 0; i < 40; i++)
		{
			EngineLoop.RunFrame();
			Assert.Equal(PointerPhase.Moved, PointerInput.Phase);
		}
		Input.Device.SetTouches();
		EngineLoop.RunFrame();
		Assert.Equal((PointerPhase.Ended, true), (PointerInput.Phase, PointerInput.HasMoved));
	}

	// A library figure under the pointer is the hit (MenuFigure), over UI; elsewhere the sheet is.
	[Fact]
	public void PointerHitOnALibraryFigure()
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<GraphicRaycaster>();
		var figure = new GameObject("figure", typeof(RectTransform));
		figure.transform.SetParent(canvas.transform, false);
		((RectTransform)figure.transform).sizeDelta = new Vector2(100, 100);
		figure.AddComponent<Image>();
		var menuFigure = figure.AddComponent<DraggableMenuFigure>();
		var calculator = new GameObject("Pointer").AddComponent<PointerHitCalculator>();
		var hit = new SheetActionsUtils.PointerHitData();

		Input.Device.MousePosition = new Vector3(Screen.width / 2 + 20, Screen.height / 2 - 30);
		EngineLoop.RunFrame();
		calculator.CalculatePointerHit(SheetActionsUtils.State.Insert, Vector3.zero, hit);
		Assert.Equal((SheetActionsUtils.PointerHitType.MenuFigure, menuFigure, true), (hit.PointerHitType, hit.DraggableMenuFigure, hit.IsOverUI));

		Input.Device.MousePosition = new Vector3(5, 5);
		EngineLoop.RunFrame();
		calculator.CalculatePointerHit(SheetActionsUtils.State.Insert, Vector3.zero, hit);
		Assert.Equal((SheetActionsUtils.PointerHitType.SheetNothing, null, false), (hit.PointerHitType, hit.DraggableMenuFigure, hit.IsOverUI));
	}

	// The figure library starts scrolling only once the pointer is the set distance (squared) from the
	// press, so a press can first pick up a figure; a forced end stops it until the next press.
	[Fact]
	public void FigureLibraryScrollsPastItsDragDistanceUntilForcedToEnd()
	{
		_ = UnityEngine.EventSystems.EventSystem.current;
		var canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<GraphicRaycaster>();
		var library = new GameObject("library", typeof(RectTransform));
		library.transform.SetParent(canvas.transform, false);
		((RectTransform)library.transform).sizeDelta = new Vector2(200, 100);
		library.AddComponent<Image>();
		var content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
		content.SetParent(library.transform, false);
		content.sizeDelta = new Vector2(600, 100);
		var scroll = library.AddComponent<ScrollRectWithCustomMouseButton>();
		scroll.content = content;
		scroll.SetMinDragDistanceToDrag(400);

		var center = new Vector3(Screen.width / 2, Screen.height / 2);
		Input.Device.MousePosition = center;
		Input.Device.SetMouseButton(0, true);
		EngineLoop.RunFrame();
		var scrolled = new List<float>();
		for (int i = 1; i <= 6; i++)
		{
			Input.Device.MousePosition = center + new Vector3(-5 * i, 0);
			EngineLoop.RunFrame();
			scrolled.Add(content.anchoredPosition.x);
			if (i == 5)
				scroll.ForceEndDrag();
		}

		Assert.Equal(new[] { 0f, 0f, 0f, -5f, -10f, -10f }, scrolled);
		Assert.False(scroll.IsDragging());
	}

	// SheetActions each frame, on a sheet with nothing under the pointer: Shift and the command key
	// push the range and add modes over the base mode (both: add-range; the add modes show their
	// underlay) and letting go pops them; Escape takes the toolbar's Delete mode back to Select; a
	// right press that moves 100 squared pixels (a frame's move squared, summed) is dropped.
	[Fact]
	public void SheetActionsFollowsTheModeKeysAndEscape()
	{
		using var env = new AppTestEnvironment();
		InputContextManager.ClearContexts();
		ScoreSettings.LoadDefault();
		var score = ScoreBuild.New(1);
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = score;
		// The parts it is wired to stay inactive: their own Start needs the scene's prefabs.
		var parts = new GameObject("Parts");
		parts.SetActive(false);
		var selections = Wire(parts.AddComponent<SelectionsController>(), "scoreObject", scoreObject);
		selections.Selections = new ScoreSelections(score);
		var softHighlight = new GameObject("Soft Highlight").AddComponent<SoftHighlightObject>();
		softHighlight.SpriteRenderer = softHighlight.gameObject.AddComponent<SpriteRenderer>();
		softHighlight.SpriteRenderer.enabled = false;
		var underlay = new GameObject("Underlay").AddComponent<SpriteRenderer>();
		var sheet = new GameObject("Sheet Actions");
		sheet.SetActive(false);
		var sheetActions = sheet.AddComponent<SheetActions>();
		sheetActions.scoreObject = scoreObject;
		sheetActions.selections = selections;
		sheetActions.sheetPlayer = parts.AddComponent<SheetPlayer>();
		sheetActions.pointerHitCalculator = new GameObject("Pointer").AddComponent<PointerHitCalculator>();
		sheetActions.pointerHitCalculator.sheetCamera = new GameObject("Camera").AddComponent<Camera>();
		sheetActions.softHighlightController = Wire(parts.AddComponent<SoftHighlightController>(), "softHighlight", softHighlight);
		sheetActions.figureLibraryActions = parts.AddComponent<FigureLibraryActions>();
		sheetActions.figuresLibraryScrollRect = parts.AddComponent<ScrollRectWithCustomMouseButton>();
		sheetActions.inputContext = new GameObject("Sheet Input").AddComponent<InputContextComponent>();
		Wire(sheetActions, "selectionModeUnderlay", underlay);
		sheet.SetActive(true);
		EngineLoop.RunFrame();

		var states = new List<(SheetActionsUtils.State, bool)>();
		void Frame(KeyCode key, bool held)
		{
			Input.Device.SetKey(key, held);
			EngineLoop.RunFrame();
			states.Add((sheetActions.currentState, underlay.sprite != null));
		}
		Frame(KeyCode.LeftShift, true);
		Frame(KeyCode.LeftCommand, true);
		Frame(KeyCode.LeftShift, false);
		Frame(KeyCode.LeftCommand, false);
		sheetActions.ModeToggle(SheetActionsUtils.State.Delete);
		Frame(KeyCode.None, false);
		Frame(KeyCode.Escape, true);
		Frame(KeyCode.Escape, false);
		Frame(KeyCode.Mouse1, true);
		for (int i = 1; i <= 4; i++)
		{
			Input.Device.MousePosition = new Vector3(5 * i, 0);
			Frame(KeyCode.Mouse1, true);
		}

		Assert.Empty(EngineLoop.Exceptions);
		Assert.Equal(new[] { (SheetActionsUtils.State.SelectRange, false), (SheetActionsUtils.State.SelectMoreRange, true),
			(SheetActionsUtils.State.SelectMore, true), (SheetActionsUtils.State.Select, false),
			(SheetActionsUtils.State.Delete, true), (SheetActionsUtils.State.Delete, true), (SheetActionsUtils.State.Select, false),
			(SheetActionsUtils.State.PressingRightMouse, false), (SheetActionsUtils.State.PressingRightMouse, false),
			(SheetActionsUtils.State.PressingRightMouse, false), (SheetActionsUtils.State.PressingRightMouse, false), (SheetActionsUtils.State.Select, false) }, states);
	}
}
