using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DevToolsTests : IDisposable
{
	public DevToolsTests() => EngineLoop.Reset();

	public void Dispose()
	{
		UnityService.Current = new EngineUnityService();
		EngineLoop.Reset();
	}

	static readonly string[] Axes = { "Horizontal" };
	static readonly string[] Buttons = { "Fire1" };

	// What a service answers for the scripted keys, button, axis and mouse in the current frame.
	static string Read(IUnityService s)
	{
		var text = $"dt {s.deltaTime} mouse {s.mousePosition} scroll {s.mouseScrollDelta} anyKey {s.anyKey}";
		foreach (var key in new[] { KeyCode.A, KeyCode.LeftShift })
			text += $" {key} {s.GetKeyDown(key)}{s.GetKey(key)}{s.GetKeyUp(key)}";
		text += $" Fire1 {s.GetButtonDown("Fire1")}{s.GetButton("Fire1")}{s.GetButtonUp("Fire1")}";
		text += $" M0 {s.GetMouseButtonDown(0)}{s.GetMouseButton(0)}{s.GetMouseButtonUp(0)}";
		text += $" H {s.GetAxis("Horizontal")} {s.GetAxisRaw("Horizontal")} touches {s.touchCount}";
		return s.touchCount == 0 ? text : text + $" {s.GetTouch(0).fingerId} {s.GetTouch(0).position} {s.GetTouch(0).phase}";
	}

	// Input scripted frame by frame on the device, recorded from the live service, written, read back
	// and replayed as UnityService: every frame answers as it did live, and so do the pointer's
	// phases (a long press after two still frames) and a wait in UnityService time.
	[Fact]
	public void RecordedFramesAreWrittenReadBackAndReplayed()
	{
		EngineLoop.FrameDuration = 0.25f;
		var recorder = new UnityServiceRecorder(UnityService.Current, Axes, Axes, Buttons);
		Action[] script =
		{
			() => { Input.Device.SetKey(KeyCode.A, true); Input.Device.SetAxis("Horizontal", 0.5f); Input.Device.MousePosition = new Vector3(10, 20); },
			() => { Input.Device.SetButton("Fire1", true); Input.Device.SetMouseButton(0, true); Input.Device.ScrollDelta = new Vector2(0, 2); },
			() => { },
			() => { },
			() => { Input.Device.SetKey(KeyCode.A, false); Input.Device.SetAxis("Horizontal", -1f); Input.Device.MousePosition = new Vector3(30, 5); },
			() => { Input.Device.SetButton("Fire1", false); Input.Device.SetMouseButton(0, false); },
			() => { Input.Device.SetTouches(new Touch { fingerId = 3, position = new Vector2(7, 8), phase = TouchPhase.Moved }); },
		};
		var live = new List<string>();
		UnityService.WaitForSeconds wait = null;
		foreach (var step in script)
		{
			step();
			EngineLoop.RunFrame();
			recorder.Record();
			wait ??= new UnityService.WaitForSeconds(0.3f);
			live.Add(Read(UnityService.Current) + $" {PointerInput.Phase} {wait.keepWaiting}");
		}
		Assert.EndsWith(" Began True", live[1]);
		Assert.EndsWith(" LongPress False", live[3]);

		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		foreach (var frame in recorder.GetInputFrameData())
			frame.Write(writer);
		stream.Position = 0;
		var reader = new BinaryReader(stream);
		var reproducer = new UnityServiceReproducer();
		while (stream.Position < stream.Length)
			reproducer.Add(FrameInputData.Read(reader));

		UnityService.Current = reproducer;
		var replayed = new List<string>();
		wait = null;
		while (reproducer.MoveNext())
		{
			wait ??= new UnityService.WaitForSeconds(0.3f);
			replayed.Add(Read(UnityService.Current) + $" {PointerInput.Phase} {wait.keepWaiting}");
		}
		Assert.Equal(live, replayed);
		Assert.False(reproducer.HasMore());
	}

	// A recorder given no axis or button names leaves those out; an idle frame reads back with no
	// dictionaries at all and replays as no input. anyKeyDown holds while another key is held.
	[Fact]
	public void IdleFramesReplayAsNoInputAndAnyKeyDownHoldsWithAnotherKeyHeld()
	{
		var recorder = new UnityServiceRecorder(UnityService.Current);
		EngineLoop.RunFrame();
		recorder.Record();
		Assert.Equal((null, null, null, 0), (recorder.GetInputFrameData()[0].Axis, recorder.GetInputFrameData()[0].AxisRaw, recorder.GetInputFrameData()[0].Buttons, recorder.GetInputFrameData()[0].Keys.Count));

		var stream = new MemoryStream();
		recorder.GetInputFrameData()[0].Write(new BinaryWriter(stream));
		stream.Position = 0;
		var frame = FrameInputData.Read(new BinaryReader(stream));
		Assert.Null(frame.Keys);
		var reproducer = new UnityServiceReproducer(new List<FrameInputData> { frame });
		Assert.True(reproducer.MoveNext());
		Assert.False(reproducer.GetKey(KeyCode.A) || reproducer.GetButton("Fire1") || reproducer.GetMouseButton(0) || reproducer.anyKey);
		Assert.Equal((0f, 0), (reproducer.GetAxis("Horizontal"), reproducer.touchCount));

		var held = FrameInputData.GetInitializedFrame();
		held.Keys[KeyCode.A] = PressedState.Down;
		Assert.True(held.anyKeyDown);
		held.Keys[KeyCode.B] = PressedState.Pressed;
		held.ResetCache();
		Assert.True(held.anyKeyDown);
		Assert.True(held.anyKey);
	}

	// A seeded run of the fuzzer, one step a frame, through an empty reproducer in UnityService.Current
	// (seed 14's first pick is a pointer move, before any frame): a
	// key or the left mouse button is only pressed while up and released while held, paired keys go
	// down and up together, and its UI button presses reach the pointer at the button's position.
	[Fact]
	public void ButtonActionGeneratorPairsPressesWithReleases()
	{
		var camera = new GameObject("UI Camera").AddComponent<Camera>();
		camera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10);
		var canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		var buttonObject = new GameObject("button", typeof(RectTransform));
		buttonObject.transform.SetParent(canvas.transform, false);
		buttonObject.AddComponent<Button>();
		Vector2 buttonPosition = camera.WorldToScreenPoint(buttonObject.transform.position);

		UnityService.Current = new UnityServiceReproducer();
		UnityEngine.Random.InitState(14);
		var generator = new ButtonActionGenerator();
		var heldKeys = new HashSet<KeyCode>();
		bool leftHeld = false;
		int presses = 0, releases = 0, buttonPresses = 0;
		for (int i = 0; i < 600; i++)
		{
			ISimulatedAction action = generator.GetNextAction();
			if (action is KeyStateAction keys)
			{
				foreach (var key in keys.Keys)
					Assert.True(keys.Held ? heldKeys.Add(key) : heldKeys.Remove(key), $"step {i}: {key} {keys.Held}");
				if (keys.Held) presses++; else releases++;
			}
			else if (action is MouseButtonStateAction { MouseID: 0 } mouse)
			{
				Assert.NotEqual(leftHeld, mouse.Held);
				leftHeld = mouse.Held;
			}
			action.Execute();
			EngineLoop.RunFrame();
			Assert.Equal(UnityService.GetKey(KeyCode.LeftShift), UnityService.GetKey(KeyCode.Backslash));
			Assert.Equal(UnityService.GetKey(KeyCode.LeftControl), UnityService.GetKey(KeyCode.CapsLock));
			if (PointerInput.Phase == PointerPhase.Began && PointerInput.GetPointerPosition() == buttonPosition) buttonPresses++;
		}
		Assert.True(presses > 50 && releases > 50, $"{presses} presses, {releases} releases");
		Assert.True(buttonPresses > 0);
	}

	// Random sheet clicks (only presses are in the generator's pool), through a reproducer in
	// UnityService.Current: each is a move, a press and a release of the left button at a note's or
	// a measure's screen position, where the sheet's hit calculator then finds that note or measure.
	[Fact]
	public void SheetActionGeneratorClicksNotesAndMeasures()
	{
		UnityService.Current = new UnityServiceReproducer();
		var staffObj = new GameObject("Staff").AddComponent<StaffObject>();
		staffObj.MeasureObjects = new List<MeasureObject>();
		for (int m = 0; m < 2; m++)
		{
			var measureObj = new GameObject("Measure").AddComponent<MeasureObject>();
			measureObj.transform.position = new Vector3(100 * m, 0, 0);
			var highlight = new GameObject("Measure Highlight").AddComponent<BoxCollider2D>();
			highlight.transform.SetParent(measureObj.transform, false);
			highlight.size = new Vector2(100, 40);
			measureObj.NoteObjects = new List<NoteObject>();
			for (int n = 0; n < 2; n++)
			{
				var noteObj = new GameObject("Note").AddComponent<NoteObject>();
				noteObj.transform.SetParent(measureObj.transform, false);
				noteObj.transform.localPosition = new Vector3(20 + 25 * n, 5, -1);
				noteObj.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
				measureObj.NoteObjects.Add(noteObj);
			}
			staffObj.MeasureObjects.Add(measureObj);
		}
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		AppTestEnvironment.Wire(scoreObject, "staffObjects", new List<StaffObject> { staffObj });
		var sheet = new GameObject("Sheet Actions");
		sheet.SetActive(false);
		var sheetActions = sheet.AddComponent<SheetActions>();
		sheetActions.pointerHitCalculator = new GameObject("Pointer").AddComponent<PointerHitCalculator>();
		var camera = sheetActions.pointerHitCalculator.sheetCamera = new GameObject("Sheet Camera").AddComponent<Camera>();
		camera.orthographicSize = 100;
		camera.transform.position = new Vector3(50, 0, -10);

		UnityEngine.Random.InitState(21);
		var generator = new SheetActionGenerator(scoreObject, sheetActions);
		var hit = new SheetActionsUtils.PointerHitData();
		var hits = new List<SheetActionsUtils.PointerHitType>();
		for (int i = 0; i < 20; i++)
		{
			Assert.IsType<MousePositionAction>(generator.GetNextAction()).Execute();
			EngineLoop.RunFrame();
			hits.Add(sheetActions.pointerHitCalculator.CalculatePointerHit(SheetActionsUtils.State.Select, null, hit).PointerHitType);
			Assert.IsType<MouseButtonStateAction>(generator.GetNextAction()).Execute();
			EngineLoop.RunFrame();
			Assert.True(UnityService.GetMouseButtonDown(0));
			Assert.IsType<MouseButtonStateAction>(generator.GetNextAction()).Execute();
			EngineLoop.RunFrame();
			Assert.True(UnityService.GetMouseButtonUp(0));
		}
		Assert.Contains(SheetActionsUtils.PointerHitType.SheetNote, hits);
		Assert.Contains(SheetActionsUtils.PointerHitType.SheetMeasure, hits);
		Assert.All(hits, type => Assert.True(type == SheetActionsUtils.PointerHitType.SheetNote || type == SheetActionsUtils.PointerHitType.SheetMeasure));
	}

	// The unit-test text for a one-measure score: a note, a chord, a tied pair, and the selection.
	[Fact]
	public void UnitTestTextIsWrittenForAScore()
	{
		var score = ScoreBuild.New(1);
		var chord = Note.CreateChordedNote(ScoreBuild.N(1f, 0));
		chord.AddToChord(ScoreBuild.N(1f, 4));
		ScoreBuild.Enter(score, 0, 0f, ScoreBuild.N(1f, 2, 5, 1), chord, ScoreBuild.N(1f, 4), ScoreBuild.N(1f, 4));
		score.AllStaves[0].PlaceTie(new NoteIndex(0, 2), new NoteIndex(0, 3));
		var selections = new ScoreSelections(score);
		selections.SelectNote(score, new GlobalNoteIndex(0, new NoteIndex(0, 1, 1)));

		var folder = Directory.CreateTempSubdirectory("devtools").FullName;
		var directory = Directory.GetCurrentDirectory();
		try
		{
			Directory.SetCurrentDirectory(folder);
			ScoreStringUnitTestCreator.CreateUnitTestFromScore(score, selections);
		}
		finally
		{
			Directory.SetCurrentDirectory(directory);
		}
		var text = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folder, "TestCreator"), "_TEST_(*).txt")));
		Directory.Delete(folder, true);

		Assert.StartsWith("\t[Test]\n\tpublic void _METHOD_NAME_()\n\t{\n\t\tScore expectedScore = Score.GetInitializedScore();\n\t\texpectedScore.Parts = new List<Part> {", text);
		// The chord's notes come as the chord holds them; each one nests a tab deeper, as written.
		Assert.Contains("\t\t\t\t\t\t\tUT.GetMeasure(new TimeSignature(4,4), 60, new List<Note> {\n" +
			"\t\t\t\t\t\t\t\tUT.GetNote(1f, pitch: new Pitch(octave: 5, step: 2, alter: 1)),\n" +
			"\t\t\t\t\t\t\t\tUT.GetNote(1f, chordNotes: new List<Note> {\n" +
			"\t\t\t\t\t\t\t\t\tUT.GetNote(1f, pitch: new Pitch(octave: 4, step: 4, alter: 0)),\n" +
			"\t\t\t\t\t\t\t\t\t\tUT.GetNote(1f, pitch: new Pitch(octave: 4, step: 0, alter: 0)),\n" +
			"\t\t\t\t\t\t\t\t\t\t}),\n" +
			"\t\t\t\t\t\t\t\t\tUT.GetNote(1f, pitch: new Pitch(octave: 4, step: 4, alter: 0), isStartOfTie: true),\n" +
			"\t\t\t\t\t\t\t\t\tUT.GetNote(1f, pitch: new Pitch(octave: 4, step: 4, alter: 0), isEndOfTie: true),\n", text);
		Assert.EndsWith("\t\tvar noteIndexes = new List<List<NoteIndex>> {\n\n\t\t\tnew List<NoteIndex> {\n\t\t\t\tnew NoteIndex(0, 1, 1),\n\t\t\t},\n\t\t};\n\n\t}\n", text);
	}

	// The random tester waits a second, then runs 1000 random chord, tie, delete and transpose edits
	// on a fresh score without an error. An error logged afterwards writes its log file: the error,
	// then every step of the run, then the score.
	[Fact]
	public void ChordsAndTiesRandomTesterRunsItsEditsWithoutErrors()
	{
		var logs = new List<string>();
		Application.logMessageReceived += (message, stackTrace, type) => logs.Add(type + " " + message + " " + stackTrace);
		var folder = Directory.CreateTempSubdirectory("devtools").FullName;
		var directory = Directory.GetCurrentDirectory();
		try
		{
			Directory.SetCurrentDirectory(folder);
			new GameObject("tester").AddComponent<ChordsAndTiesRandomTester>();
			EngineLoop.RunFrames(65);
			Assert.Equal(new[] { "Log <color=green>finished testing</color> " }, logs);
			Debug.LogError("boom");
		}
		finally
		{
			Directory.SetCurrentDirectory(directory);
		}
		var text = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folder, "Error logs for Chords & Ties"), "error log (*).txt")));
		Directory.Delete(folder, true);
		Assert.StartsWith("[Error] boom\n", text);
		Assert.Equal(1000 + 1, text.Split("Title: ").Length - 1);
		Assert.StartsWith("Log <color=red>finished with errors! (saved to Error logs for Chords & Ties/error log (", logs[2]);
	}
}
