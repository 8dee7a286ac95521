using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static AppTestEnvironment;

// Editing: undo/redo, the clipboard and the selections, through the program's own classes;
// lengths are in quarter notes.
public class EditingTests : IDisposable
{
	public void Dispose()
	{
		ClipboardManager.Clear();
		ClipboardManager.SetSize(1);
		ScoreSettings.Active = null;
		EngineLoop.Reset();
	}

	// A score of two one-staff parts (piano over violin), nMeasures whole rests each.
	static Score TwoStaves(int nMeasures)
	{
		var score = ScoreBuild.New(nMeasures);
		var violin = new Part { Name = "Violin", Instrument = PartInstrumentType.violin, Staves = new List<Staff> { new Staff(score.AllStaves[0]) } };
		return new Score(new List<Part> { score.Parts[0], violin });
	}

	static void SetupUndo(Score score) =>
		UndoSystem.Setup(score, () => ScoreBuild.Sel(score), () => new GlobalNoteIndex(0, 0, 0));

	// One undo point of deleted, added and changed measures replays both ways (deletes before adds
	// at one index), and the save mark follows.
	[Fact]
	public void MeasureEditIsUndoneAndRedoneAndTheSaveMarkFollows()
	{
		var score = ScoreBuild.New(4);
		ScoreBuild.Enter(score, 1, 0, ScoreBuild.N(2, 0), ScoreBuild.N(2, 2));
		ScoreBuild.Enter(score, 2, 0, ScoreBuild.N(4, 4));
		SetupUndo(score);
		var original = new Score(score);

		score.ClearChanges();
		score.DeleteMeasures(new List<int> { 1, 2 });
		score.AddMeasures(new List<int> { 0 }, 1);
		score.ChangeBpm(new List<int> { 2 }, 60f, out _);
		UndoSystem.Add(score, score.CalculateMeasureChanges());
		var edited = new Score(score);
		Assert.True(UndoSystem.HasUnsavedChanges());

		UndoSystem.SetLastSaveIndex();
		Assert.False(UndoSystem.HasUnsavedChanges());

		UndoSystem.Undo(score);
		Assert.True(score.Equals(original));
		Assert.Equal(120f, score.AllStaves[0][3].Bpm);
		Assert.True(UndoSystem.HasUnsavedChanges());
		Assert.False(UndoSystem.CanUndo());

		UndoSystem.Redo(score);
		Assert.True(score.Equals(edited));
		Assert.False(UndoSystem.HasUnsavedChanges());
		Assert.False(UndoSystem.CanRedo());
	}

	[Fact]
	public void PartChangesAreUndoneAndRedone()
	{
		var score = ScoreBuild.New(2);
		SetupUndo(score);

		// As the staves dialog does: the score's own part methods change it and report each change.
		var changes = new List<PartOrStaffChange> { score.AddPart(PartInstrumentType.violin), score.ChangeInstrument(0, PartInstrumentType.cello) };
		UndoSystem.Add(score, changes);
		Assert.True(UndoSystem.HasUnsavedChanges());

		UndoSystem.Undo(score);
		Assert.Single(score.AllStaves);
		Assert.Equal(PartInstrumentType.acoustic_grand_piano, score.Parts[0].Instrument);
		Assert.False(UndoSystem.HasUnsavedChanges());

		UndoSystem.Redo(score);
		Assert.Equal(new[] { PartInstrumentType.cello, PartInstrumentType.violin }, score.Parts.ConvertAll(p => p.Instrument));
		Assert.Equal(2, score.AllStaves.Count);
	}

	[Fact]
	public void DeletionsReplayAfterRepeatedUndoAndRedo()
	{
		var score = ScoreBuild.New(3);
		ScoreBuild.Enter(score, 2, 0, ScoreBuild.N(4, 4));
		SetupUndo(score);

		score.ClearChanges();
		score.DeleteMeasures(new List<int> { 0, 1 });
		UndoSystem.Add(score, score.CalculateMeasureChanges());

		// Undo rewrites copies of the changes it reads, so each redo still deletes.
		for (int i = 0; i < 2; i++)
		{
			UndoSystem.Undo(score);
			Assert.Equal(3, score.AllStaves[0].Measures.Count);
			Assert.True(score.AllStaves[0].Measures[0].Notes[0].IsRest);
			UndoSystem.Redo(score);
			Assert.Single(score.AllStaves[0].Measures);
			Assert.Equal(4, score.AllStaves[0].Measures[0].Notes[0].Pitch.Step);
		}
	}

	[Fact]
	public void SavedStateLeftByANewEditStaysUnsaved()
	{
		var score = ScoreBuild.New(2);
		SetupUndo(score);
		score.ClearChanges();
		ScoreBuild.Enter(score, 0, 0, ScoreBuild.N(4, 0));
		UndoSystem.Add(score, score.CalculateMeasureChanges());
		UndoSystem.SetLastSaveIndex();

		UndoSystem.Undo(score);
		score.ClearChanges();
		ScoreBuild.Enter(score, 1, 0, ScoreBuild.N(4, 1));
		UndoSystem.Add(score, score.CalculateMeasureChanges());
		Assert.False(UndoSystem.CanRedo());

		// The saved edit is gone from the history, so no undo or redo reaches the saved state.
		UndoSystem.Undo(score);
		Assert.True(UndoSystem.HasUnsavedChanges());
		UndoSystem.SetLastSaveIndex(null);
		UndoSystem.Redo(score);
		Assert.True(UndoSystem.HasUnsavedChanges());
	}

	// Staff 0 measure 0: C D E F quarters; staff 1 measure 0: G A halves; the rest whole rests.
	static Score TwoStavesWithNotes()
	{
		var score = TwoStaves(2);
		score.ReplaceAtTimeWithOverflow(0, 0, 0, new List<Note> { ScoreBuild.N(1, 0), ScoreBuild.N(1, 1), ScoreBuild.N(1, 2), ScoreBuild.N(1, 3) }, new float[4]);
		score.ReplaceAtTimeWithOverflow(1, 0, 0, new List<Note> { ScoreBuild.N(2, 4), ScoreBuild.N(2, 5) }, new float[2]);
		return score;
	}

	static List<List<NoteIndex>> Selected(ScoreSelections selections) =>
		selections.IterateSelectedNoteIndexes().ToListOfLists();

	[Fact]
	public void NoteSelectionSpreadsOverTheSameTimeInStavesWithSelections()
	{
		var score = TwoStavesWithNotes();
		var selections = new ScoreSelections(score);

		// A lone staff gets no company: selecting D selects nothing in the other staff.
		selections.SelectNote(score, new GlobalNoteIndex(0, 0, 1));
		Assert.Equal(new List<bool> { true, false }, selections.CalculateHasSelectionsForAllStaves());

		// Selecting the first half note of staff 1 selects the quarters of staff 0 that start in its
		// time (C, with D already selected), and nothing of staff 1 starts within D's time.
		selections.SelectNote(score, new GlobalNoteIndex(1, 0, 0));
		var selected = Selected(selections);
		Assert.Equal(new[] { new NoteIndex(0, 0), new NoteIndex(0, 1) }, selected[0]);
		Assert.Equal(new[] { new NoteIndex(0, 0) }, selected[1]);

		// Now the second half note: its time (2 to 4) is spread to E and F of staff 0.
		selections.SelectNote(score, new GlobalNoteIndex(1, 0, 1));
		Assert.Equal(4, Selected(selections)[0].Count);

		// With both staves selected, deselecting one note clears the whole selection.
		selections.DeselectNote(score, new GlobalNoteIndex(0, 0, 2));
		Assert.False(selections.AreAnyMeasuresSelected());
	}

	[Fact]
	public void MeasureSelectionSpreadsToStavesWithSelectedMeasures()
	{
		var score = TwoStavesWithNotes();
		var selections = new ScoreSelections(score);

		selections.SelectMeasure(score, 0, 0);
		Assert.Equal(new[] { 0 }, new List<int>(selections.IterateSelectedMeasureIndexes()));
		Assert.Empty(Selected(selections)[1]);

		// Selecting measure 1 of staff 1 first fills staff 1 over the selected area (measure 0), and
		// staff 0, which has a measure selected, gets measure 1 too.
		selections.SelectMeasure(score, 1, 1);
		Assert.Equal(new[] { new NoteIndex(0, 0), new NoteIndex(0, 1), new NoteIndex(1, 0) }, Selected(selections)[1]);
		Assert.True(selections.AllStavesSelections[0].IsMeasureSelected(1));

		selections.DeselectMeasureColumn(1);
		Assert.Equal(new[] { new NoteIndex(0, 0), new NoteIndex(0, 1) }, Selected(selections)[1]);
		Assert.Equal(new[] { 0 }, new List<int>(selections.AllStavesSelections[0].IterateSelectedMeasureIndexes()));
	}

	// The composer's sheet objects joined as the scene joins them, with undo set up as the composer
	// does; the sheet is not drawn, its prefabs are not in the repository.
	static ContextMenuActions Sheet(Score score, out SelectionsController selections) => Sheet(score, out selections, out _);

	static ContextMenuActions Sheet(Score score, out SelectionsController selections, out ScoreObject scoreObject)
	{
		ScoreSettings.LoadDefault();
		scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = score;
		var controller = Wire(new GameObject("Selections").AddComponent<SelectionsController>(), "scoreObject", scoreObject);
		controller.Selections = new ScoreSelections(score);
		ClipboardManager.SetSize(score.AllStaves.Count);
		UndoSystem.Setup(score,
			() => controller.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists(),
			() => controller.GetCursorNoteIndex());
		selections = controller;
		return new ContextMenuActions(controller, scoreObject);
	}

	// Runs a command up to the drawn sheet: Cleanup records the undo point, then deselects the note
	// highlights and redraws the changed measures, which needs the sheet's objects.
	static void RunUpToTheSheet(Action command)
	{
		var e = Assert.ThrowsAny<NullReferenceException>(command);
		Assert.Contains("SelectionsController.DeselectAllNotes", e.StackTrace);
	}

	[Fact]
	public void ContextMenuOptionsAreValidAsTheSelectionClipboardAndSheetAllow()
	{
		var score = TwoStavesWithNotes();
		var actions = Sheet(score, out var selections);
		var copyAndSoOn = new[] { ContextMenuOptionType.Copy, ContextMenuOptionType.DeleteMeasures, ContextMenuOptionType.Tempo, ContextMenuOptionType.Triplet, ContextMenuOptionType.DeleteRepeatSectionEndings };
		var pitched = new[] { ContextMenuOptionType.Clef, ContextMenuOptionType.KeySignature, ContextMenuOptionType.Transpose };
		var paste = new[] { ContextMenuOptionType.Paste, ContextMenuOptionType.PasteMeasuresAfter };
		Func<ContextMenuOptionType[], bool[]> valid = options => Array.ConvertAll(options, o => actions.IsOptionCurrentlyValid(o, true));

		Assert.True(actions.IsOptionCurrentlyValid(ContextMenuOptionType.SelectAllNotes) && actions.IsOptionCurrentlyValid(ContextMenuOptionType.AddMeasures));
		Assert.DoesNotContain(true, valid(copyAndSoOn.Concat(pitched).Concat(paste).ToArray()));

		// A rest alone: everything that needs a selection, but no transposing and nothing to paste.
		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 1, 0));
		Assert.DoesNotContain(false, valid(copyAndSoOn));
		Assert.Equal(new[] { true, true, false }, valid(pitched));
		Assert.True(actions.IsOptionCurrentlyValid(ContextMenuOptionType.Transpose));
		Assert.DoesNotContain(true, valid(paste));

		actions.Copy();
		Assert.DoesNotContain(false, valid(paste));

		ScoreSettings.Active.UseRhythmicSheet = true;
		Assert.DoesNotContain(true, valid(pitched));
		Assert.Throws<Exception>(() => actions.IsOptionCurrentlyValid(ContextMenuOptionType.None));
	}

	[Fact]
	public void NotesCopiedFromOneStaffArePastedIntoAnother()
	{
		var score = TwoStavesWithNotes();
		var actions = Sheet(score, out var selections);
		var original = new Score(score);
		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 1));
		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 2));
		actions.Copy();
		Assert.Equal(new[] { 1, 2 }, ClipboardManager.AcquireStavesNotes()[0].ConvertAll(n => n.Pitch.Step));

		// Pasted at the start of measure 1 of staff 1, where the target selection is.
		selections.Selections.DeselectAll();
		selections.Selections.SelectNote(score, new GlobalNoteIndex(1, 1, 0));
		RunUpToTheSheet(actions.PasteNotes);

		var measure = score.AllStaves[1].Measures[1];
		Assert.Equal(new[] { 1, 2 }, new[] { measure.Notes[0].Pitch.Step, measure.Notes[1].Pitch.Step });
		Assert.Equal(4f, ScoreBuild.Lengths(measure).Sum());
		Assert.True(measure.Notes[2].IsRest);
		Assert.True(score.AllStaves[0].Equals(original.AllStaves[0]));

		UndoSystem.Undo(score);
		Assert.True(score.Equals(original));
	}

	[Fact]
	public void MeasuresCutFromOneStaffReplaceTheSelectedMeasuresOfAnother()
	{
		var score = TwoStavesWithNotes();
		var actions = Sheet(score, out var selections);
		var copied = new Measure(score.AllStaves[0].Measures[0]);
		selections.Selections.SelectMeasure(score, 0, 0);
		RunUpToTheSheet(actions.CutMeasures);
		Assert.Single(score.AllStaves[0].Measures);
		Assert.Equal(new List<int> { 1, 0 }, ClipboardManager.AcquireStavesMeasureGroupSizes().ConvertAll(sizes => sizes.Count));

		UndoSystem.Undo(score);
		selections.Selections.DeselectAll();
		selections.Selections.SelectMeasure(score, 1, 1);
		RunUpToTheSheet(actions.PasteMeasures);
		Assert.True(score.AllStaves[1].Measures[1].Equals(copied));
		Assert.True(score.AllStaves[0].Measures[0].Equals(copied));
		Assert.Equal(new List<int> { 1 }, score.CalculateLegacyChangedMeasureIndexes()[1]);
	}

	// Runs a command on the sheet's score and its model call on a copy made before: both come out
	// the same, and the command's undo point takes the score back.
	static void AssertDoesAsItsModelCall(Score score, Action command, Action<Score> modelCall)
	{
		var before = new Score(score);
		var expected = new Score(score);
		modelCall(expected);
		RunUpToTheSheet(command);
		Assert.True(score.Equals(expected));
		Assert.False(score.Equals(before));
		UndoSystem.Undo(score);
		Assert.True(score.Equals(before));
		UndoSystem.Redo(score);
	}

	static List<List<NoteIndex>> SelectedIncludingChords(SelectionsController selections) =>
		selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

	[Fact]
	public void DeleteAndTupletCommandsChangeTheScoreAsTheirModelCalls()
	{
		var score = TwoStavesWithNotes();
		var actions = Sheet(score, out var selections);

		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 1));
		var selected = SelectedIncludingChords(selections);
		AssertDoesAsItsModelCall(score, actions.DeleteNotes, copy => copy.DeleteNotes(selected));

		selections.Selections.DeselectAll();
		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 2));
		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 3));
		var tupletNotes = selections.Selections.IterateSelectedNoteIndexes().ToListOfLists()[0];
		AssertDoesAsItsModelCall(score, () => actions.ReplaceWithTuplet(TupletType.Triplet),
			copy => copy.AllStaves[0].ConvertToTuplets(tupletNotes, TupletType.Triplet, out _));

		selections.Selections.DeselectAll();
		selections.Selections.SelectMeasure(score, 1, 1);
		AssertDoesAsItsModelCall(score, actions.DeleteMeasures, copy => copy.DeleteMeasures(new List<int> { 1 }));

		// Without a selection a command only says so.
		selections.Selections.DeselectAll();
		var unchanged = new Score(score);
		actions.DeleteNotes();
		Assert.True(score.Equals(unchanged));
	}

	[Fact]
	public void RepeatCommandsChangeTheScoreAsTheirModelCalls()
	{
		var score = TwoStavesWithNotes();
		score.AddMeasures(new List<int> { 1 }, 2);
		var actions = Sheet(score, out var selections);
		Action<int[]> selectMeasures = indexes =>
		{
			selections.Selections.DeselectAll();
			foreach (int m in indexes)
				selections.Selections.SelectMeasure(score, 0, m);
		};

		selectMeasures(new[] { 1, 2 });
		AssertDoesAsItsModelCall(score, actions.AddRepeatSection, copy => copy.AddRepeatSection(new List<int> { 1, 2 }, out _, out _));
		Assert.True(score.AllStaves[1].Measures[1].HasRepeatStart && score.AllStaves[1].Measures[2].HasRepeatEnd);

		selectMeasures(new[] { 2 });
		AssertDoesAsItsModelCall(score, actions.AddRepeatSectionEnding, copy => copy.AddRepeatEnding(new List<int> { 2 }));
		Assert.Equal(new[] { 1, 2 }, new[] { score.AllStaves[0].Measures[2].RepeatEndingNumber, score.AllStaves[0].Measures[3].RepeatEndingNumber });
		AssertDoesAsItsModelCall(score, actions.DeleteRepeatSectionEnding, copy => copy.DeleteRepeatEnding(new List<int> { 2 }));
		AssertDoesAsItsModelCall(score, actions.DeleteRepeatSection, copy => copy.DeleteRepeatSections(new List<int> { 2 }));

		// An ending outside any section is refused, and no undo point is added.
		selectMeasures(new[] { 0 });
		var lastUndo = UndoSystem.GetUndoNode();
		var unchanged = new Score(score);
		actions.AddRepeatSectionEnding();
		Assert.True(score.Equals(unchanged));
		Assert.Same(lastUndo, UndoSystem.GetUndoNode());
	}

	// A section over the selected measures that would overlap one already there asks first whether
	// to replace it.
	[Fact]
	public void OverlappingRepeatSectionAsksWhetherToReplaceTheOldOne()
	{
		using var env = new AppTestEnvironment();
		var score = TwoStavesWithNotes();
		score.AddMeasures(new List<int> { 1 }, 2);
		score.AddRepeatSection(new List<int> { 1, 2 }, out _, out _);
		var actions = Sheet(score, out var selections);
		selections.Selections.SelectMeasure(score, 0, 2);
		selections.Selections.SelectMeasure(score, 0, 3);

		actions.AddRepeatSection();

		Assert.Contains(env.Log, m => m.Contains("\"Dialogs/Confirmation Dialog\" not shown"));
		Assert.Contains("Confirmation dialog's question: The repeat sections overlap. Continue?", env.Log);
	}

	// A number or text spinner as its prefab holds it, showing a value.
	static NumberSpinner Number(int value) => Wire(new GameObject("Number Spinner").AddComponent<NumberSpinner>(), "currentNumber", value);
	static TextSpinner Text(int index) => Wire(new GameObject("Text Spinner").AddComponent<TextSpinner>(), "currentIndex", index);

	[Fact]
	public void DialogCommandsChangeTheScoreAsTheirModelCalls()
	{
		var score = TwoStavesWithNotes();
		score.AddMeasures(new List<int> { 1 }, 1);
		Sheet(score, out var selections, out var scoreObject);
		selections.Selections.SelectMeasure(score, 0, 1);
		var measures = new List<int> { 1 };

		var tempo = Wire(new GameObject("Tempo Dialog").AddComponent<TempoDialog>(), "tempoSpinner", Number(90));
		AssertDoesAsItsModelCall(score, () => SheetStaticMethods.ChangeBpm(measures, tempo, selections, scoreObject),
			copy => copy.ChangeBpm(measures, 90, out _));

		var timeSignature = Wire(Wire(new GameObject("Time Signature Dialog").AddComponent<TimeSignatureDialog>(),
			"upperSpinner", Number(3)), "lowerSpinner", Number(4));
		AssertDoesAsItsModelCall(score, () => SheetStaticMethods.ChangeTimeSignature(measures, timeSignature, selections, scoreObject),
			copy => copy.ChangeTimeSignature(new[] { new IndexRange(1, 1) }, 3, 4));

		var clef = Wire(Wire(Wire(new GameObject("Clef Dialog").AddComponent<ClefDialog>(),
			"clefTypeSpinner", Text(2)), "initialValue", (int)ClefType.Treble), "octaveChangeSpinner", Number(0));
		Assert.Equal(ClefType.Bass, clef.Clef);
		AssertDoesAsItsModelCall(score, () => SheetStaticMethods.ChangeClef(measures, clef, selections, scoreObject),
			copy => copy.AllStaves[0].ChangeClef(measures, new Clef(ClefType.Bass, 0), out _));

		var key = Wire(Wire(new GameObject("Key Signature Dialog").AddComponent<KeySignatureDialog>(),
			"modeSpinner", Text((int)KeySignatureMode.Minor)), "fifthsSpinner", Number(-2));
		AssertDoesAsItsModelCall(score, () => SheetStaticMethods.ChangeKeySignature(measures, key, selections, scoreObject),
			copy => copy.ChangeKeySignature(measures, new KeySignature(KeySignatureMode.Minor, -2), true, out _));

		// A time signature the measures already have is refused with a warning.
		var unchanged = new Score(score);
		SheetStaticMethods.ChangeTimeSignature(new List<int> { 0 }, Wire(timeSignature, "upperSpinner", Number(4)), selections, scoreObject);
		Assert.True(score.Equals(unchanged));
	}

	[Fact]
	public void RepeatEndingDraggedOrDeletedStaysInsideItsSection()
	{
		// Section over measures 1 to 3, first ending on measure 3, second on measure 4.
		var score = TwoStavesWithNotes();
		score.AddMeasures(new List<int> { 1 }, 3);
		score.AddRepeatSection(new List<int> { 1, 2, 3 }, out _, out _);
		score.AddRepeatEnding(new List<int> { 3 });
		Sheet(score, out var selections, out var scoreObject);
		scoreObject.SheetConfig = new SheetConfig();
		Func<int[]> endings = () => score.AllStaves[1].Measures.ConvertAll(m => m.RepeatEndingNumber).ToArray();

		// Dropped over the section's first measure, the ending grows only to the measure after it.
		RepeatEndingActions.OnStartDrag(3, scoreObject);
		RunUpToTheSheet(() => RepeatEndingActions.OnEndDrag(0, scoreObject, selections));
		Assert.Equal(new[] { 0, 0, 1, 1, 2 }, endings());

		RunUpToTheSheet(() => RepeatEndingActions.Delete(2, scoreObject, selections));
		Assert.Equal(new[] { 0, 0, 0, 0, 0 }, endings());
		UndoSystem.Undo(score);
		Assert.Equal(new[] { 0, 0, 1, 1, 2 }, endings());
	}

	// The drawn sheet's note objects, one staff object per staff, as far as the selection code reads
	// them (no layout: the sheet's prefabs are not in the repository).
	static void NoteObjects(ScoreObject scoreObject)
	{
		scoreObject.UpdateStaffObjectIndexLists();
		var staffObjects = new List<StaffObject>();
		for (int s = 0; s < scoreObject.Score.AllStaves.Count; s++)
		{
			var staffObj = new GameObject("Staff").AddComponent<StaffObject>();
			staffObj.MeasureObjects = new List<MeasureObject>();
			var measures = scoreObject.Score.AllStaves[s].Measures;
			for (int m = 0; m < measures.Count; m++)
			{
				var measureObj = new GameObject("Measure").AddComponent<MeasureObject>();
				measureObj.NoteObjects = new List<NoteObject>();
				for (int n = 0; n < measures[m].Notes.Count; n++)
				{
					var noteObj = new GameObject("Note").AddComponent<NoteObject>();
					noteObj.Note = measures[m].Notes[n];
					noteObj.NoteIndex = new GlobalNoteIndex(s, m, n);
					measureObj.NoteObjects.Add(noteObj);
				}
				staffObj.MeasureObjects.Add(measureObj);
			}
			staffObjects.Add(staffObj);
		}
		Wire(scoreObject, "staffObjects", staffObjects);
	}

	[Fact]
	public void RangeAcrossTwoStavesSelectsTheSameTimeInBoth()
	{
		var score = TwoStavesWithNotes();
		Sheet(score, out var selections, out var scoreObject);
		NoteObjects(scoreObject);

		// From D (time 1 of measure 0, staff 0) to the whole rest of measure 1 in staff 1; the
		// selection is stored, then the highlights are drawn, which needs the laid-out sheet.
		var e = Assert.ThrowsAny<NullReferenceException>(() =>
			selections.SelectSuperRange(new GlobalNoteIndex(0, 0, 1), new GlobalNoteIndex(1, 1, 0)));
		Assert.Contains("SelectionsController.VisuallySelectNotes", e.StackTrace);

		var selected = Selected(selections.Selections);
		Assert.Equal(new[] { new NoteIndex(0, 1), new NoteIndex(0, 2), new NoteIndex(0, 3), new NoteIndex(1, 0) }, selected[0]);
		// Staff 1's first half note starts before time 1, so its range starts with the second.
		Assert.Equal(new[] { new NoteIndex(0, 1), new NoteIndex(1, 0) }, selected[1]);
	}

	[Fact]
	public void ShiftDownSelectsFromThePivotIntoTheStaffBelow()
	{
		var score = TwoStavesWithNotes();
		Sheet(score, out var selections, out var scoreObject);
		NoteObjects(scoreObject);
		Wire(Wire(selections, "cursorNoteIndex", new GlobalNoteIndex(0, 0, 1)), "selectionPivotNoteIndex", new GlobalNoteIndex(0, 0, 1));

		// Shift+Down: the cursor goes to the note of staff 1 that sounds at D's time (the first half
		// note), and the notes from the pivot to it are selected in both staves.
		var e = Assert.ThrowsAny<NullReferenceException>(() =>
			selections.MoveCursorAndSelectionsBetweenStaves(moveUp: false, expandSelections: true, keepSelectionPivot: true));
		Assert.Contains("SelectionsController.VisuallySelectNotes", e.StackTrace);
		var selected = Selected(selections.Selections);
		Assert.Equal(new[] { new NoteIndex(0, 0), new NoteIndex(0, 1) }, selected[0]);
		Assert.Equal(new[] { new NoteIndex(0, 0) }, selected[1]);
	}

	[Fact]
	public void NewScoreDialogHandsBackWhatWasEntered()
	{
		// The dialog as its prefab holds it, after the user's entries.
		var dialog = new GameObject("New Score Dialog").AddComponent<NewScoreDialog>();
		var title = new GameObject("Title").AddComponent<TMPro.TMP_InputField>();
		var composer = new GameObject("Composer").AddComponent<TMPro.TMP_InputField>();
		var tag = new GameObject("Tag").AddComponent<UnityEngine.UI.Image>();
		var cross = new GameObject("Cross").AddComponent<UnityEngine.UI.Image>();
		title.text = "  Minuet ";
		composer.text = "";
		tag.color = Color.red;
		cross.enabled = false;
		var score = TwoStaves(1);
		foreach (var (field, value) in new (string, object)[] { ("measuresSpinner", Number(12)), ("upperSpinner", Number(3)), ("lowerSpinner", Number(4)),
			("tempoSpinner", Number(90)), ("TrackTitleText", title), ("ComposerText", composer), ("tagImage", tag), ("crossImage", cross), ("score", score) })
			Wire(dialog, field, value);

		var data = dialog.GenerateScoreConfigData();
		Assert.Equal((12, 3, 4, 90f), (data.NumOfMeasures, data.TimeSignature.NBeats, data.TimeSignature.Beat, data.Tempo));
		Assert.Equal(("Minuet", "", "#FF0000"), (data.Title, data.Composer, data.HexColor));
		Assert.Equal(new[] { PartInstrumentType.acoustic_grand_piano, PartInstrumentType.violin }, data.Instruments);

		// The cross over the tag means no colour.
		cross.enabled = true;
		Assert.Null(dialog.GenerateScoreConfigData().HexColor);
	}
}
