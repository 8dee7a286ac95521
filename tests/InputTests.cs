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
		SheetSprites.Instance = null;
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
	// every 0.05 s (each frame of 0.125 s here), and stops with its end callback when the key is let go
	// (at once when it is already up).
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

		// A key already let go when the repeat is made: the action runs once and the repeat ends.
		runs = ends = 0;
		new RepeatingAction(host, () => runs++, () => ends++, () => UnityService.GetKey(KeyCode.RightArrow));
		EngineLoop.RunFrames(8);
		Assert.Equal((1, 1), (runs, ends));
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

	// SheetActions as the sheet's scene joins it, on a score whose sheet isn't drawn, started; the
	// sheet camera shows the world at screen coordinates. The parts it is wired to stay inactive:
	// their own Start needs the scene's prefabs.
	static SheetActions SheetActionsOn(Score score, out SpriteRenderer underlay)
	{
		InputContextManager.ClearContexts();
		ScoreSettings.LoadDefault();
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = score;
		scoreObject.SheetConfig = new SheetConfig();
		scoreObject.SheetConfig.Setup();
		scoreObject.DynamicValuesConfig = new DynamicValuesConfig { Parent = scoreObject.transform };
		var parts = new GameObject("Parts");
		parts.SetActive(false);
		var selections = Wire(parts.AddComponent<SelectionsController>(), "scoreObject", scoreObject);
		selections.Selections = new ScoreSelections(score);
		UndoSystem.Setup(score, () => selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists(), () => selections.GetCursorNoteIndex());
		Wire(selections, "selectedMenuNoteHighlight", new GameObject("Menu Note Highlight", typeof(RectTransform)).AddComponent<Image>());
		var softHighlight = new GameObject("Soft Highlight").AddComponent<SoftHighlightObject>();
		softHighlight.SpriteRenderer = softHighlight.gameObject.AddComponent<SpriteRenderer>();
		softHighlight.SpriteRenderer.enabled = false;
		underlay = new GameObject("Underlay").AddComponent<SpriteRenderer>();
		var sheet = new GameObject("Sheet Actions");
		sheet.SetActive(false);
		var sheetActions = sheet.AddComponent<SheetActions>();
		sheetActions.scoreObject = scoreObject;
		sheetActions.selections = selections;
		sheetActions.sheetPlayer = parts.AddComponent<SheetPlayer>();
		sheetActions.sheetOverlayCamera = new GameObject("Overlay Camera").AddComponent<Camera>();
		sheetActions.pointerHitCalculator = new GameObject("Pointer").AddComponent<PointerHitCalculator>();
		var camera = sheetActions.pointerHitCalculator.sheetCamera = new GameObject("Camera").AddComponent<Camera>();
		camera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10);
		sheetActions.softHighlightController = Wire(Wire(parts.AddComponent<SoftHighlightController>(), "softHighlight", softHighlight), "scoreObject", scoreObject);
		sheetActions.figureLibraryActions = Wire(parts.AddComponent<FigureLibraryActions>(), "figuresParent", new GameObject("Figures").transform);
		sheetActions.figuresLibraryScrollRect = parts.AddComponent<ScrollRectWithCustomMouseButton>();
		sheetActions.menuController = Wire(parts.AddComponent<ToolbarsMenuController>(), "selections", selections);
		sheetActions.inputContext = new GameObject("Sheet Input").AddComponent<InputContextComponent>();
		Wire(sheetActions, "selectionModeUnderlay", underlay);
		sheet.SetActive(true);
		EngineLoop.RunFrame();
		return sheetActions;
	}

	// SheetActions each frame, on a sheet with nothing under the pointer: Shift and the command key
	// push the range and add modes over the base mode (both: add-range; the add modes show their
	// underlay) and letting go pops them; Escape takes the toolbar's Delete mode back to Select; a
	// right press that moves 100 squared pixels (a frame's move squared, summed) is dropped.
	[Fact]
	public void SheetActionsFollowsTheModeKeysAndEscape()
	{
		using var env = new AppTestEnvironment();
		var sheetActions = SheetActionsOn(ScoreBuild.New(1), out var underlay);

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

	// Pools that hand out note objects as the note prefabs hold them (a chord's head has only its
	// collider) and ledger lines, and the sheet's sprites.
	static void NotePools()
	{
		SheetSprites.Instance = new GameObject("Sheet Sprites").AddComponent<SheetSprites>();
		ScorePools.Initialize();
		ScorePools.Notes = new ObjectPool<NoteObject>(() =>
		{
			var noteObj = new GameObject("Note").AddComponent<NoteObject>();
			foreach (var (part, renderer) in new[] { ("BodyTransform", "bodyRenderer"), ("EyesTransform", "eyesRenderer"), ("TailTransform", "tailRenderer"), ("TailTopTransform", "tailTopRenderer") })
			{
				var partRenderer = new GameObject(part).AddComponent<SpriteRenderer>();
				partRenderer.transform.SetParent(noteObj.transform, false);
				Wire(Wire(noteObj, part, partRenderer.transform), renderer, partRenderer);
			}
			noteObj.TailTransform.localScale = new Vector3(4, 4, 1);
			noteObj.ColliderObj = noteObj.gameObject.AddComponent<BoxCollider2D>();
			return noteObj;
		}, noteObj => noteObj.gameObject.SetActive(true), noteObj => noteObj.gameObject.SetActive(false));
		ScorePools.ChordNotes = new ObjectPool<NoteObject>(() =>
		{
			var chordObj = new GameObject("Chord").AddComponent<NoteObject>();
			chordObj.ColliderObj = chordObj.gameObject.AddComponent<BoxCollider2D>();
			return chordObj;
		}, chordObj => chordObj.gameObject.SetActive(true), chordObj => chordObj.gameObject.SetActive(false));
		ScorePools.LinesBehind = new ObjectPool<Transform>(() => new GameObject("Line Behind").AddComponent<SpriteRenderer>().transform,
			line => line.gameObject.SetActive(true), line => line.gameObject.SetActive(false));
	}

	// The sheet's objects of staff 0's measures, one at each point, their notes made and laid out by
	// the sheet's own code, each over its highlight's collider.
	static List<MeasureObject> StaffObj(ScoreObject scoreObject, params Vector3[] positions)
	{
		var staffObj = new GameObject("Staff").AddComponent<StaffObject>();
		staffObj.MeasureObjects = new List<MeasureObject>();
		for (int m = 0; m < positions.Length; m++)
		{
			var measureObj = new GameObject("Measure").AddComponent<MeasureObject>();
			measureObj.transform.position = positions[m];
			measureObj.Measure = scoreObject.Score.AllStaves[0][m];
			measureObj.MeasureIndex = m;
			var highlight = new GameObject("Measure Highlight").AddComponent<BoxCollider2D>();
			highlight.transform.SetParent(measureObj.transform, false);
			highlight.size = new Vector2(1000, 400);
			var config = new DynamicValuesConfig { Parent = measureObj.transform };
			measureObj.NoteObjects = FiguresInstantiator.InstantiateNotesInMeasure(measureObj, m, scoreObject.SheetConfig, config);
			ScoreCalculations.CalculateDesiredWidthFromNotes(scoreObject.SheetConfig, new[] { measureObj });
			measureObj.ActualNotesWidth = measureObj.DesiredNotesWidth;
			var offsetsInY = FiguresVerticalSpacer.GetOffsetsInY(measureObj.Measure.Notes, measureObj.Measure.Clef, scoreObject.SheetConfig);
			FiguresInstantiator.PositionNotesInMeasure(measureObj, offsetsInY, scoreObject.SheetConfig, config);
			staffObj.MeasureObjects.Add(measureObj);
		}
		scoreObject.UpdateStaffObjectIndexLists();
		Wire(scoreObject, "staffObjects", new List<StaffObject> { staffObj });
		return staffObj.MeasureObjects;
	}

	// A left click at a point of the sheet: a frame for the press, one for the release.
	static void Click(Vector3 worldPosition)
	{
		Input.Device.MousePosition = worldPosition;
		Input.Device.SetMouseButton(0, true);
		EngineLoop.RunFrame();
		Input.Device.SetMouseButton(0, false);
		EngineLoop.RunFrame();
	}

	// In Delete mode a click on the middle note of a C-E-G chord deletes that note alone.
	[Fact]
	public void AClickOnAChordsNoteHitsThatNote()
	{
		using var env = new AppTestEnvironment();
		var score = ScoreBuild.New(1);
		var chord = Note.CreateChordedNote(ScoreBuild.N(4, 0));
		chord.AddToChord(ScoreBuild.N(4, 2));
		chord.AddToChord(ScoreBuild.N(4, 4));
		ScoreBuild.Enter(score, 0, 0, chord);
		var sheetActions = SheetActionsOn(score, out _);
		NotePools();
		var chordObj = StaffObj(sheetActions.scoreObject, new Vector3(500, 500))[0][0];
		sheetActions.ModeToggle(SheetActionsUtils.State.Delete);

		Click(chordObj.ChordNoteObjects.Find(n => n.Note.Pitch.Step == 2).transform.position);

		Assert.Equal(new[] { 4, 0 }, score.AllStaves[0][0, 0].ChordNotes?.ConvertAll(n => n.Pitch.Step));
		Assert.Contains("SelectionsController.DeselectAllNotes", Assert.Single(EngineLoop.Exceptions).StackTrace);
	}

	// With a figure of the library chosen by its number key, a click enters it as the model's timed
	// replacement does: the quarter on measure 2, beat 2, at D5 makes a quarter D5 there; the dot on
	// measure 1's first half note makes it a dotted half.
	[Fact]
	public void ClicksInInsertModeEnterTheChosenLibraryFigures()
	{
		using var env = new AppTestEnvironment();
		var score = ScoreBuild.New(2);
		ScoreBuild.Enter(score, 0, 0, ScoreBuild.N(2, 0, 5), ScoreBuild.N(2, 0, 5), ScoreBuild.N(4, 0, 5));
		var expected = new Score(score);
		expected.ReplaceAtTimeWithOverflow(0, 1, 1f, new List<Note> { ScoreBuild.N(1, 1, 5) }, new float[1]);
		expected.ReplaceAtTimeWithOverflow(0, 0, 0f, new List<Note> { ScoreBuild.N(3, 0, 5) }, new float[1]);
		var sheetActions = SheetActionsOn(score, out _);
		UserSettings.Active = UserSettings.GetDefault();
		NotePools();
		var measureObjs = StaffObj(sheetActions.scoreObject, new Vector3(300, 500), new Vector3(1000, 500));
		// The library's quarter as FiguresInstantiator builds it, and its dot as the menu's prefab
		// holds it.
		var library = new GameObject("Figures Content", typeof(RectTransform)).transform;
		Wire(sheetActions.menuController, "figuresContent", library);
		var quarter = new GameObject("Quarter", typeof(RectTransform)).AddComponent<DraggableMenuNoteGroup>();
		quarter.transform.SetParent(library, false);
		quarter.NoteObjects.Add(FiguresInstantiator.CreateNoteForDraggableNoteGroup(ScoreBuild.N(1, 0), quarter.transform, Vector3.zero, new Vector3(9, 9, 1),
			sheetActions.scoreObject.SheetConfig, sheetActions.scoreObject.DynamicValuesConfig, LayerMask.NameToLayer("UI"), "Menu Figures"));
		UnityEngine.Object.Destroy(quarter.NoteObjects[0].GetComponent<Collider2D>());
		var dot = new GameObject("Dot", typeof(RectTransform)).AddComponent<DraggableMenuDecorator>();
		dot.transform.SetParent(library, false);
		dot.Type = DecoratorType.Dot;
		dot.Decorator = new GameObject("Dot Decorator").AddComponent<DecoratorObject>();
		dot.Decorator.transform.SetParent(dot.transform, false);
		Wire(dot.Decorator, "spriteRenderer", dot.Decorator.gameObject.AddComponent<SpriteRenderer>());
		foreach (var figure in new Component[] { quarter, dot })
			figure.gameObject.AddComponent<LayoutElement>();
		EngineLoop.RunFrame();

		Tap(KeyCode.Alpha1);
		Click(measureObjs[1].transform.position + new Vector3(measureObjs[1].ActualNotesWidth / 4, 2 * sheetActions.scoreObject.SheetConfig.HeightOfNoteSpots));
		Tap(KeyCode.Alpha2);
		Click(measureObjs[0][0].transform.position);

		Assert.True(score.Equals(expected));
		Assert.Equal(new[] { true, true }, EngineLoop.Exceptions.ConvertAll(e => e.StackTrace.Contains("SelectionsController.DeselectAllNotes")));
	}
}
