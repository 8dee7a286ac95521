/*
 * Handles pointer input while a sheet note is pressed and while it is dragged. Releasing the note
 * changes the selection or deletes the note, depending on the state. A touch long-press extends a
 * range selection. Moving past the drag threshold starts a pitch drag. On each drag frame, a new
 * clamped step difference first undoes the previous provisional transpose and then transposes
 * again by the accumulated stepDiff. stepDiff and isFirstPitchChangeInThisDrag carry this across
 * Drag calls until EndDrag either rolls back a net-zero drag or finalises chords, pitches and
 * ties.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class NoteStates : StateController
{
	/// <summary>
	/// Total step offset of the dragged notes from their pitch before the drag. It is accumulated
	/// from per-frame differences and zeroed on the first pitch change of each drag.
	/// </summary>
	private int stepDiff;
	/// <summary>
	/// True until the first nonzero pitch change of a drag, which is the only change that needs no
	/// undo first. Set back to true in EndDrag.
	/// </summary>
	private bool isFirstPitchChangeInThisDrag = true;

	public NoteStates(SheetActions sheetActions) : base(sheetActions)
	{
	}

	/// <summary>
	/// Runs each input frame while a note is pressed. It returns None to stay in this state, or the
	/// state to switch to.
	/// </summary>
	public SheetActionsUtils.State ProcessInput_PressingSheetNote(SheetActionsUtils.State thisState)
	{
		// A release is checked before anything else, so a press ending this frame never starts a
		// drag.
		if (PointerInput.Phase == PointerPhase.Ended)
		{
			PointerUp(thisState);
		}
		else if (PointerInput.InputMode == InputMode.Touch && PointerInput.Phase == PointerPhase.LongPress)
		{
			LongPress(thisState);
		}
		else if (PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved)
		{
			Vector3 currentPos = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();
			// The squared distance is compared to moveDistToDrag, so that threshold is a squared
			// world length.
			if ((currentPos - sheetActions.originalPointerHit.WorldPosition).sqrMagnitude >= sheetActions.moveDistToDrag)
			{
				return StartDrag();
			}
		}

		return SheetActionsUtils.State.None;
	}

	/// <summary>
	/// What a release does depends on the interaction state it was pressed in: plain or additive
	/// selection, range selection, or deletion.
	/// </summary>
	private void PointerUp(SheetActionsUtils.State thisState)
	{
		sheetActions.selections.DeselectAllDecorators();

		NoteObject clickedNoteObj = sheetActions.originalPointerHit.NoteObj;
		// In a rhythmic sheet, a hit on a chord member is redirected to the note object at the
		// same staff, measure and note index, so the action applies to that object instead of the
		// single member.
		if (ScoreSettings.Active.UseRhythmicSheet && clickedNoteObj.IsNoteInChord)
		{
			int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
			clickedNoteObj = sheetActions.scoreObject[staffIndex,
				clickedNoteObj.NoteIndex.MeasureIndex, clickedNoteObj.NoteIndex.NoteIndexInMeasure];
		}

		switch (thisState)
		{
			case SheetActionsUtils.State.Select:
			case SheetActionsUtils.State.SelectMore:
				// Select always selects the note and plays it. SelectMore does the same for an
				// unselected note but deselects a note that is already selected, so repeated
				// clicks toggle it.
				bool shouldNoteBeSelected = thisState == SheetActionsUtils.State.Select;
				// change selection
				if (shouldNoteBeSelected || !sheetActions.selections.Selections.AllStavesSelections[clickedNoteObj.NoteIndex.StaffIndexInScore].IsNoteSelected(clickedNoteObj.NoteIndex.NoteIndexStruct))
				{
					sheetActions.selections.SelectNote(clickedNoteObj.NoteIndex, shouldNoteBeSelected);
					sheetActions.sheetPlayer.PlayNote(clickedNoteObj.Note, clickedNoteObj.NoteIndex.StaffIndexInScore);
				}
				else
				{
					sheetActions.selections.DeselectNote(clickedNoteObj.NoteIndex);
				}
				// The clicked note is passed as both cursor arguments, so the cursor is placed on
				// that one note.
				sheetActions.selections.ChangeCursorNoteIndex(clickedNoteObj.NoteIndex, clickedNoteObj.NoteIndex);
				break;

			case SheetActionsUtils.State.SelectRange:
			case SheetActionsUtils.State.SelectMoreRange:
				GlobalNoteIndex pivotIndex = sheetActions.selections.GetSelectionPivotNoteIndex();
				int pivotStaffIndex = pivotIndex.StaffIndexInScore;
				NoteIndex pivotIndex2 = pivotIndex.NoteIndexStruct;
				int lastSelectedStaffIndex = clickedNoteObj.NoteIndex.StaffIndexInScore;
				NoteIndex lastSelectedIndex = clickedNoteObj.NoteIndex.NoteIndexStruct;
				// Both range ends are passed by ref and may be adjusted using the last selected
				// range before the range from the pivot to the clicked note is selected.
				SheetStaticMethods.UpdateSelectionRangeForSingleNotes(sheetActions.selections.GetLastSelectedRange(), ref pivotIndex2, ref lastSelectedIndex);
				sheetActions.selections.SelectSuperRange(
					new GlobalNoteIndex(pivotStaffIndex, pivotIndex2),
					new GlobalNoteIndex(lastSelectedStaffIndex, lastSelectedIndex),
					thisState == SheetActionsUtils.State.SelectRange);

				// KeepPivot keeps the selection pivot, so a further range click extends from the
				// same anchor.
				sheetActions.selections.ChangeCursorNoteIndex(clickedNoteObj.NoteIndex, null, null, BehaviourOptions.KeepPivot);
				break;

			case SheetActionsUtils.State.Delete:
				// The soft highlight is turned off only for mouse input before the note is
				// deleted.
				if (PointerInput.InputMode == InputMode.Mouse)
				{
					sheetActions.softHighlightController.DeactivateSoftHighlight();
				}
				SheetStaticMethods.DeleteSingleNote(clickedNoteObj, sheetActions.scoreObject, sheetActions.selections);
				break;
		}
	}

	/// <summary>
	/// Extends the selection from the current pivot to the long-pressed note. Within one staff the
	/// range ends are adjusted first. Across staves a super range is selected from the unadjusted
	/// pivot.
	/// </summary>
	private void LongPress(SheetActionsUtils.State thisState)
	{
		NoteObject clickedNoteObj = sheetActions.originalPointerHit.NoteObj;
		if (ScoreSettings.Active.UseRhythmicSheet && clickedNoteObj.IsNoteInChord)
		{
			int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
			clickedNoteObj = sheetActions.scoreObject[staffIndex,
				clickedNoteObj.NoteIndex.MeasureIndex, clickedNoteObj.NoteIndex.NoteIndexInMeasure];
		}

		GlobalNoteIndex pivotIndex = sheetActions.selections.GetSelectionPivotNoteIndex();
		NoteIndex pivotIndex2 = pivotIndex.NoteIndexStruct;
		NoteIndex hitIndex = clickedNoteObj.NoteIndex.NoteIndexStruct;
		int pivotStaffIndex = pivotIndex.StaffIndexInScore;

		SheetStaticMethods.UpdateSelectionRangeForSingleNotes(sheetActions.selections.GetLastSelectedRange(), ref pivotIndex2, ref hitIndex);
		if (pivotStaffIndex == clickedNoteObj.NoteIndex.StaffIndexInScore)
		{
			sheetActions.selections.SelectRange(
				new GlobalNoteIndex(pivotStaffIndex, pivotIndex2), new GlobalNoteIndex(pivotStaffIndex, hitIndex),
				thisState == SheetActionsUtils.State.SelectRange);
			sheetActions.originalPointerHit.IsValid = false; // so that we stay in the doubleClick state
		}
		else
		{
			// Select from current note selection pivot to the note we just pressed
			sheetActions.selections.SelectSuperRange(pivotIndex, new GlobalNoteIndex(clickedNoteObj.NoteIndex.StaffIndexInScore, clickedNoteObj.NoteIndex.NoteIndexStruct));
			// Invalidated here as well, as on the same-staff path.
			sheetActions.originalPointerHit.IsValid = false;
		}
		sheetActions.selections.ChangeCursorNoteIndex(clickedNoteObj.NoteIndex, null, null, BehaviourOptions.KeepPivot);
	}

	/// <summary>
	/// Cancels the pending long press and clears the soft highlight and figure insertion. In a
	/// rhythmic sheet, or when the note is a rest, it invalidates the hit and returns None, so no
	/// drag begins.
	/// </summary>
	private SheetActionsUtils.State StartDrag()
	{
		PointerInput.SetCancelLongPress();
		sheetActions.softHighlightController.DeactivateSoftHighlight();
		sheetActions.figureLibraryActions.DeactivateFigureToInsert();

		if (ScoreSettings.Active.UseRhythmicSheet)
		{
			sheetActions.originalPointerHit.IsValid = false;
			return SheetActionsUtils.State.None;
		}

		NoteObject originalNoteObj = sheetActions.originalPointerHit.NoteObj;
		if (!originalNoteObj.Note.IsRest)
		{
			Vector3 originalNotePosition = originalNoteObj.IsChord
				? originalNoteObj.ChordNoteObjects[0].transform.position
				: originalNoteObj.transform.position;
			// The offset from the pointer to the note keeps the note where it was grabbed. For a
			// chord the first chord member is the reference.
			sheetActions.dragOffset = originalNotePosition - sheetActions.originalPointerHit.WorldPosition;
			// Colliders of the selected notes stay disabled for the whole drag and are re-enabled
			// in EndDrag.
			SetSelectedNotesCollidersState(false);
			sheetActions.DraggingPreviewSetEnabled(true);
			sheetActions.doProcessStateAgain = true;
			return SheetActionsUtils.State.DraggingSheetNote;
		}
		else
		{
			sheetActions.originalPointerHit.IsValid = false;
			return SheetActionsUtils.State.None;
		}
	}

	/// <summary>
	/// Drag runs before the end check, so the pointer position of the final frame is still applied.
	/// Ended, None and LongPress all end the drag.
	/// </summary>
	public SheetActionsUtils.State ProcessState_DraggingSheetNote(SheetActionsUtils.State thisState)
	{
		Drag();

		if (PointerInput.Phase == PointerPhase.Ended || PointerInput.Phase == PointerPhase.None || PointerInput.Phase == PointerPhase.LongPress)
		{
			return EndDrag();
		}

		return SheetActionsUtils.State.None;
	}

	private void Drag()
	{
		Vector3 pointerPosition = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();
		// For a chord, pitch is tracked on its first member, matching the reference used for
		// dragOffset.
		NoteObject draggedNoteObj = sheetActions.originalPointerHit.NoteObj.IsChord ? sheetActions.originalPointerHit.NoteObj.ChordNoteObjects[0] : sheetActions.originalPointerHit.NoteObj;
		SheetActionsUtils.MeasureHoverData hoverData = sheetActions.originalPointerHit.MeasureObj.CalculateHoverData_Note((pointerPosition + sheetActions.dragOffset),
			sheetActions.scoreObject.SheetConfig, draggedNoteObj, true, sheetActions.tempHoverData);
		sheetActions.DraggingPreviewSetPosition(draggedNoteObj.transform.position, pointerPosition);

		Pitch newPitch = hoverData.Pitch;
		// Continues only when the hovered pitch differs from the note's current pitch, checking
		// reference equality and nulls before Equals.
		if (draggedNoteObj.Note.Pitch != newPitch && (draggedNoteObj.Note.Pitch == null || newPitch == null || !draggedNoteObj.Note.Pitch.Equals(newPitch)))
		{
			// diff is measured from the note's current, possibly already transposed, pitch.
			// Example: after a +2 transpose, hovering 3 steps above the original pitch gives diff
			// 1.
			int diff = ClampStepDiffForDraggedNotes(draggedNoteObj, newPitch);
			if (diff != 0)
			{
				List<int> changedMeasures = null;
				if (isFirstPitchChangeInThisDrag)
				{
					sheetActions.selections.DeselectAllDecorators();
					isFirstPitchChangeInThisDrag = false;
					stepDiff = 0;
				}
				else
				{
					// Changed measures must be read before Undo, because they are needed
					// afterwards to rebind note objects to the notes the undo restored.
					int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
					changedMeasures = sheetActions.scoreObject.Score.AllStaves[staffIndex].Changes.CalculateChangedMeasureIndexes();
					UndoSystem.Undo(sheetActions.scoreObject.Score);
					RestoreNoteReferencesInNoteObjects(changedMeasures);
				}
				// Continuing the example: stepDiff 2 plus diff 1 gives 3, so the note is
				// transposed +3 from its undone original pitch.
				stepDiff += diff;
				if (changedMeasures != null && stepDiff == 0)
				{
					//Needed to update pitch of decorator attached to noteobject. Only needed when diff is reverted back to 0 
					sheetActions.scoreObject.ReloadMeasurePitches(changedMeasures);
				}

				List<List<NoteIndex>> noteIndexes = GenerateListOfSelectedNoteIndexesForTranspose();
				// Notes tied to the chosen notes are added so that tied notes move together.
				noteIndexes = sheetActions.scoreObject.Score.CalculateNoteIndexesIncludingTiedNoteIndexes(noteIndexes);
				
				if (stepDiff != 0)
				{
					// Recorded changes are cleared before transposing, so a later
					// CalculateChangedMeasureIndexes reports only the measures of this transpose.
					// When stepDiff is 0 nothing is transposed and the score stays at the undone
					// state.
					sheetActions.scoreObject.Score.ClearChanges();
					sheetActions.scoreObject.Score.Transpose(noteIndexes, stepDiff, false);
					SortNotesInChords(noteIndexes);
				}
				SheetStaticMethods.ActOnTransposeResult(noteIndexes, sheetActions.scoreObject, sheetActions.selections);
				// Plays only the first note of the first staff that has any transposed indexes.
				for (int staffIndex = 0; staffIndex < noteIndexes.Count; staffIndex++)
				{
					List<NoteIndex> staffIndexes = noteIndexes[staffIndex];
					if (staffIndexes.Count > 0)
					{
						sheetActions.PlayNote(new GlobalNoteIndex(staffIndex, staffIndexes[0]));
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Finalises the drag. If no pitch ever changed there is nothing to undo. If the net offset is
	/// 0, one more undo is applied when possible and the redo history is dropped. Otherwise chords,
	/// pitches, ties and slurs are updated for the transposed notes.
	/// </summary>
	private SheetActionsUtils.State EndDrag()
	{
		if (!isFirstPitchChangeInThisDrag)
		{
			if (stepDiff == 0)
			{
				// only regard when least 1 note has been transposed as a change (undo otherwise!)
				if (UndoSystem.CanUndo())
				{
					int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
					List<int> changedMeasures = sheetActions.scoreObject.Score.AllStaves[staffIndex].Changes.CalculateChangedMeasureIndexes();
					UndoSystem.Undo(sheetActions.scoreObject.Score);
					RestoreNoteReferencesInNoteObjects(changedMeasures);
					UndoSystem.DeleteFuture();
				}
			}
			else
			{
				List<List<NoteIndex>> noteIndexes = GenerateListOfSelectedNoteIndexesForTranspose();

				//Used to ensure correct handling of ties
				for (int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++)
				{
					// Each staff's list is expanded separately with its tied notes before the
					// chords are fixed.
					noteIndexes[i] = sheetActions.scoreObject.Score.AllStaves[i].CalculateNoteIndexesIncludingTiedNoteIndexes(noteIndexes[i]);
				}

				SheetStaticMethods.FixNotesInChordsAfterTranspose(noteIndexes, sheetActions.scoreObject, sheetActions.selections);
				int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
				// Only measures changed on the staff of the pressed note get their pitches
				// reloaded.
				List<int> changedMeasures = sheetActions.scoreObject.Score.AllStaves[staffIndex].Changes.CalculateChangedMeasureIndexes();
				sheetActions.scoreObject.ReloadMeasurePitches(changedMeasures);
				sheetActions.scoreObject.ProcessAllTiesAndSlurs();
			}
		}

		SetSelectedNotesCollidersState(true);
		// stepDiff is not reset here. It is zeroed on the first pitch change of the next drag.
		isFirstPitchChangeInThisDrag = true;
		sheetActions.StopDrag();
		return sheetActions.GetCurrentSelectionMode();
	}

	/// <summary>
	/// Enables or disables the BoxCollider2D of every note object in each selected note or chord on
	/// all staves. Incompletely selected chords are skipped by the iterator.
	/// </summary>
	private void SetSelectedNotesCollidersState(bool state)
	{
		for (int staffIndex = 0; staffIndex < sheetActions.scoreObject.Score.AllStaves.Count; staffIndex++)
		{
			foreach (var noteIndex in sheetActions.selections.Selections.AllStavesSelections[staffIndex].IterateSelectedNoteIndexesIgnoringIncompletelySelectedChords())
			{
				NoteObject noteObj = sheetActions.scoreObject[staffIndex, noteIndex];
				int noteObjectCountInChord = noteObj.GetNoteObjectCount();
				for (int i = 0; i < noteObjectCountInChord; i++)
				{
					noteObj.GetNoteObject(i).GetComponent<BoxCollider2D>().enabled = state;
				}
			}
		}
	}

	/// <summary>
	/// Starts from the raw difference in total steps between the hovered and current pitch. It
	/// clamps that value by clef for the notes that will move and returns the result. An unselected
	/// single note that is neither beamed nor a chord gets no clamping.
	/// </summary>
	private int ClampStepDiffForDraggedNotes(NoteObject noteObj, Pitch pitch)
	{
		Pitch originalPitch = noteObj.Note.Pitch;
		int stepDiff = pitch.ToTotalStep() - originalPitch.ToTotalStep();
		int staffIndex = noteObj.NoteIndex.StaffIndexInScore;

		BeamObject beamObject = sheetActions.originalPointerHit.ClickableSheetElement as BeamObject;
		if (beamObject != null)
		{
			int first = beamObject.Range.First;
			int last = beamObject.Range.Last;
			List<NoteIndex> beamNoteIndexes = new List<NoteIndex>();
			for (int noteIndex = first; noteIndex <= last; noteIndex++)
			{
				// Beamed notes are addressed by their position in the pressed measure, with index
				// in chord -1.
				beamNoteIndexes.Add(new NoteIndex(sheetActions.originalPointerHit.MeasureObj.MeasureIndex, noteIndex, -1));
			}

			SheetStaticMethods.ClampTransposeDiffBasedOnClef(sheetActions.scoreObject.Score, staffIndex,
				beamNoteIndexes, ref stepDiff, false);
		}
		else if (sheetActions.selections.Selections.AllStavesSelections[staffIndex].IsNoteSelected(noteObj.NoteIndex.NoteIndexStruct)) //some notes have been selected
		{
			// Every staff with selected measures clamps the same stepDiff in turn through ref, so
			// the value returned has passed each staff's clamp.
			for (int i = 0; i < sheetActions.selections.Selections.AllStavesSelections.Count; i++)
			{
				StaffSelections staffSelections = sheetActions.selections.Selections.AllStavesSelections[i];
				if (staffSelections.AreAnyMeasuresSelected())
				{
					IEnumerable<NoteIndex> changedNoteIndexes = staffSelections.IterateSelectedNoteIndexes();
					SheetStaticMethods.ClampTransposeDiffBasedOnClef(sheetActions.scoreObject.Score, i,
						changedNoteIndexes, ref stepDiff, false);
				}
			}
		}
		else if (sheetActions.originalPointerHit.NoteObj.IsChord)
		{
			SheetStaticMethods.ClampTransposeDiffBasedOnClef(sheetActions.scoreObject.Score, staffIndex,
				new[] { sheetActions.originalPointerHit.NoteObj.NoteIndex.NoteIndexStruct }, ref stepDiff, false);
		}

		return stepDiff;
	}

	/// <summary>
	/// Use after undo when notes change measure (for example over/under tie and over/under barline)
	/// </summary>
	private void RestoreNoteReferencesInNoteObjects(List<int> changedMeasureIndexes)
	{
		Score score = sheetActions.scoreObject.Score;

		foreach (int measureIndex in changedMeasureIndexes)
		{
			for (int staffIndex = 0; staffIndex < score.AllStaves.Count; staffIndex++)
			{
				StaffIndex staffIndexInScore = score.CreateStaffIndex(staffIndex);
				int partIndex = staffIndexInScore.PartIndex;

				if (score.Parts[partIndex].IsVisible)
				{
					MeasureObject measureObject = sheetActions.scoreObject[staffIndex, measureIndex];
					int noteIndex = 0;
					// Note objects are matched to the score's notes by position in the measure.
					// Staves of parts that are not visible are skipped.
					for (int i = measureObject.NoteObjects.Count; noteIndex < i; noteIndex++)
					{
						NoteObject noteObject = measureObject.NoteObjects[noteIndex];
						Note newNoteReference = sheetActions.scoreObject.Score.AllStaves[staffIndex].Measures[measureIndex].Notes[noteIndex];
						noteObject.Note = newNoteReference;
						if (noteObject.IsChord)
						{
							// Chord members are sorted before rebinding, so chord member i gets
							// ChordNotes[i].
							noteObject.SortChordAccordingToNoteIndexes();
							int chordIndex = 0;
							for (int j = noteObject.ChordNoteObjects.Count; chordIndex < j; chordIndex++)
							{
								noteObject.ChordNoteObjects[chordIndex].Note = newNoteReference.ChordNotes[chordIndex];
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Always returns one list per staff, in staff order, holding the indexes to transpose.
	/// Priority: the whole selection when the pressed note is selected and no beam was hit, then
	/// the beamed range, then only the pressed note.
	/// </summary>
	private List<List<NoteIndex>> GenerateListOfSelectedNoteIndexesForTranspose()
	{
		List<List<NoteIndex>> noteIndexes = new List<List<NoteIndex>>();
		BeamObject beamObject = sheetActions.originalPointerHit.ClickableSheetElement as BeamObject;
		int staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;

		// if selection and original note is selected
		if (beamObject == null && sheetActions.selections.Selections.IsNoteSelected(new GlobalNoteIndex(staffIndex, sheetActions.originalPointerHit.NoteObj.NoteIndex.NoteIndexStruct)))
		{
			for (int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++)
			{
				// don't transpose rests
				List<NoteIndex> noteIndexesForTransposeOnStaff = new List<NoteIndex>();
				foreach (NoteIndex noteIndex in sheetActions.selections.Selections.AllStavesSelections[i].IterateSelectedNoteIndexesIncludingNotesInChords())
				{
					// Rests are left out, so only pitched notes are transposed.
					if (!sheetActions.scoreObject[i, noteIndex].Note.IsRest)
					{
						noteIndexesForTransposeOnStaff.Add(noteIndex);
					}
				}
				noteIndexes.Add(noteIndexesForTransposeOnStaff);
			}
		}
		//transpose only the beamed notes
		else if (beamObject != null)
		{
			for (int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++)
			{
				if (i == staffIndex)
				{
					List<NoteIndex> noteIndexesForTransposeOnStaff = new List<NoteIndex>();
					int first = beamObject.Range.First;
					int last = beamObject.Range.Last;
					for (int j = first; j <= last; j++)
					{
						NoteObject beamedNoteObject = sheetActions.originalPointerHit.MeasureObj.NoteObjects[j];
						noteIndexesForTransposeOnStaff.Add(beamedNoteObject.NoteIndex.NoteIndexStruct);
					}
					noteIndexes.Add(noteIndexesForTransposeOnStaff);
				}
				else
				{
					noteIndexes.Add(new List<NoteIndex>());
				}
			}
		}
		else //no note selection: transpose only the original note
		{
			for (int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++)
			{
				if (i == staffIndex) //original staff
				{
					List<NoteIndex> noteIndexesForTransposeOnStaff = new List<NoteIndex>();
					noteIndexesForTransposeOnStaff.Add(sheetActions.originalPointerHit.NoteObj.NoteIndex.NoteIndexStruct);
					noteIndexes.Add(noteIndexesForTransposeOnStaff);
				}
				else
				{
					noteIndexes.Add(new List<NoteIndex>());
				}
			}
		}

		return noteIndexes;
	}

	/// <summary>
	/// Walks each staff's indexes and groups consecutive chord-member entries with the same measure
	/// and note index as one chord. The chord object is re-sorted once at the end of a group, and
	/// only if some member's wrapper no longer refers to the score note at its chord index.
	/// </summary>
	private void SortNotesInChords(List<List<NoteIndex>> noteIndexes)
	{
		bool noteInChordChanged = false;
		NoteObject currentMeasureChordNoteObject = null;
		for (int staffIndex = 0; staffIndex < sheetActions.scoreObject.Score.AllStaves.Count; staffIndex++)
		{
			List<NoteIndex> staffIndexes = noteIndexes[staffIndex];
			for (int i = 0; i < staffIndexes.Count; i++)
			{
				NoteIndex noteIndex = staffIndexes[i];
				if (noteIndex.IndexInChord != -1)
				{
					// A group ends at the last entry, or when the next entry has a different
					// measure or note index.
					bool chordEnded = i >= staffIndexes.Count - 1 || noteIndex.MeasureIndex != staffIndexes[i + 1].MeasureIndex || noteIndex.NoteIndexInMeasure != staffIndexes[i + 1].NoteIndexInMeasure;
					if (!noteInChordChanged)
					{
						currentMeasureChordNoteObject = sheetActions.scoreObject[staffIndex, noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure];
						Note changedNote = sheetActions.scoreObject.Score.AllStaves[staffIndex].Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure];
						NoteObject noteInChordWrapper = currentMeasureChordNoteObject.ChordNoteObjects[noteIndex.IndexInChord];
						Note note = changedNote.ChordNotes[noteIndex.IndexInChord];
						if (noteInChordWrapper.Note == note)
						{
							continue;
						}
						else
						{
							noteInChordChanged = true;
						}
					}
					if (chordEnded && noteInChordChanged)
					{
						currentMeasureChordNoteObject.SortChord();
						noteInChordChanged = false;
						continue;
					}
				}
			}
		}
	}
}
