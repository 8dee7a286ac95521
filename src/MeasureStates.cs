/*
 * Handles pointer input while a measure on the sheet is pressed, branching on the pointer phase to
 * a release handler, a touch-only long-press handler or a drag handler. The release and long-press
 * handlers take the measure from sheetActions.originalPointerHit and, depending on the current
 * State, select, toggle, extend or delete measures through sheetActions.selections and the score,
 * then move the cursor. All work goes through the sheetActions object handed to the base
 * constructor.
 */
using SheetActionsUtils;
using UnityEngine.EventSystems;

public class MeasureStates : StateController
{
	public MeasureStates(SheetActions sheetActions) : base(sheetActions) { }

	public State ProcessInput_PressingSheetMeasure(State thisState)
	{
		// Ended is checked first, so a release takes priority; a long press is handled only in
		// touch mode, and Began or Moved fall through to the drag handler.
		if (PointerInput.Phase == PointerPhase.Ended)
			PointerUp(thisState);
		else if (PointerInput.InputMode == InputMode.Touch && PointerInput.Phase == PointerPhase.LongPress)
			LongPress(thisState);
		else if (PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved)
			StartDrag();

		// Always returns State.None, so no state transition is requested from here.
		return State.None;
	}

	/// <summary>
	/// States other than the five cases below change nothing beyond clearing the decorator
	/// selection.
	/// </summary>
	private void PointerUp(State thisState)
	{
		sheetActions.selections.DeselectAllDecorators();

		MeasureObject hitMeasure = sheetActions.originalPointerHit.MeasureObj;
		int staff = hitMeasure.StaffIndexInScore;

		switch (thisState)
		{
			case State.Select:
			case State.SelectMore:
				// Select always selects the measure, passing true; SelectMore deselects a measure
				// already selected on that staff, so a second tap toggles it off.
				bool isBefore = thisState == State.Select;
				if (isBefore || !sheetActions.selections.Selections.AllStavesSelections[staff].IsMeasureSelected(hitMeasure.MeasureIndex))
					sheetActions.selections.SelectMeasure(hitMeasure, isBefore);
				else
					sheetActions.selections.DeselectMeasure(hitMeasure);

				// The cursor and pivot go to the measure's first note, with a range from its first
				// to its last note; this reads NoteObjects[0], so the measure must contain notes.
				NoteIndex measureStartFinalNoteIndex = new NoteIndex(hitMeasure.MeasureIndex, hitMeasure.NoteObjects[0].NoteIndex.NoteIndexInMeasure);
				NoteIndex measureEndFinalNoteIndex = new NoteIndex(hitMeasure.MeasureIndex, hitMeasure.NoteObjects.Last().NoteIndex.NoteIndexInMeasure);

				sheetActions.selections.ChangeCursorNoteIndex(
					new GlobalNoteIndex(staff, measureStartFinalNoteIndex),
					new GlobalNoteIndex(staff, measureStartFinalNoteIndex),
					new NoteRange(staff, measureStartFinalNoteIndex, measureEndFinalNoteIndex),
					selectionRectOptions: SelectionRectOptions.ReportMeasures);
				break;

			case State.SelectRange:
			case State.SelectMoreRange:
				GlobalNoteIndex startGlobalNoteIndex = hitMeasure.NoteObjects[0].NoteIndex;
				GlobalNoteIndex endGlobalNoteIndex = hitMeasure.NoteObjects.Last().NoteIndex;
				GlobalNoteIndex globalNewCursorNoteIndex = endGlobalNoteIndex;

				// Starting from the measure's first and last notes, with the cursor on the last,
				// this widens start, end and cursor against the last selected range and the pivot.
				SheetStaticMethods.UpdateSelectionRangeForBeamsAndMeasures(sheetActions.scoreObject.Score,
					sheetActions.selections.GetLastSelectedRange(), sheetActions.selections.GetSelectionPivotNoteIndex(),
					ref startGlobalNoteIndex, ref endGlobalNoteIndex, ref globalNewCursorNoteIndex, false);

				bool isStart = thisState == State.SelectRange;
				sheetActions.selections.SelectSuperRange(startGlobalNoteIndex, endGlobalNoteIndex, isStart);

				// The cursor moves to the adjusted position while the existing selection pivot is
				// kept.
				sheetActions.selections.ChangeCursorNoteIndex(
					globalNewCursorNoteIndex,
					selectionRectOptions: SelectionRectOptions.ReportMeasures,
					behaviourOptions: BehaviourOptions.KeepPivot);
				break;

			case State.Delete:
				sheetActions.softHighlightController.DeactivateSoftHighlight();
				sheetActions.scoreObject.Score.ClearChanges();
				sheetActions.scoreObject.Score.DeleteMeasures(new() { hitMeasure.MeasureIndex });
				// If a measure still exists at the deleted index, the cursor goes to its first
				// note; otherwise, for example after deleting index 4 of 5 measures, 4 remain and
				// the cursor goes to measure 3, note 0.
				GlobalNoteIndex nextCursorPos = (sheetActions.scoreObject.Score.AllStaves[staff].Measures.Count > hitMeasure.MeasureIndex)
					? new GlobalNoteIndex(staff, hitMeasure.MeasureIndex, 0)
					: new GlobalNoteIndex(staff, sheetActions.scoreObject.Score.AllStaves[staff].Measures.Count - 1, 0);

				// Deselection and reload run before the cursor is placed, so the cursor is set on
				// the reloaded score.
				SheetStaticMethods.Cleanup(sheetActions.scoreObject, sheetActions.selections,
					CleanupType.DeselectAll | CleanupType.Reload,
					null, nextCursorPos);

				sheetActions.selections.ChangeCursorNoteIndex(
					nextCursorPos,
					nextCursorPos,
					cursorOptions: CursorOptions.ForceVisible);
				break;
		}
	}

	private void LongPress(State thisState)
	{
		MeasureObject hitMeasure = sheetActions.originalPointerHit.MeasureObj;
		int staff = hitMeasure.StaffIndexInScore;

		if (thisState == State.SelectMore)
		{
			GlobalNoteIndex start = hitMeasure.NoteObjects[0].NoteIndex;
			GlobalNoteIndex end = hitMeasure.NoteObjects.Last().NoteIndex;
			GlobalNoteIndex newCursorPos = end;

			SheetStaticMethods.UpdateSelectionRangeForBeamsAndMeasures(sheetActions.scoreObject.Score,
				sheetActions.selections.GetLastSelectedRange(), sheetActions.selections.GetSelectionPivotNoteIndex(),
				ref start, ref end, ref newCursorPos, false);

			// With the pivot on the hit measure's staff, a plain range is selected; across staves,
			// a super range runs from the adjusted start to the pivot. Both branches invalidate
			// the original hit.
			if (sheetActions.selections.GetSelectionPivotNoteIndex().StaffIndexInScore == hitMeasure.StaffIndexInScore)
			{
				sheetActions.selections.SelectRange(start, end, false);
				sheetActions.originalPointerHit.IsValid = false;
			}
			else
			{
				sheetActions.selections.SelectSuperRange(start, sheetActions.selections.GetSelectionPivotNoteIndex(), false);
				sheetActions.originalPointerHit.IsValid = false;
			}

			sheetActions.selections.ChangeCursorNoteIndex(
				newCursorPos,
				behaviourOptions: BehaviourOptions.KeepPivot,
				selectionRectOptions: SelectionRectOptions.ReportMeasures);
			// This return skips the context menu, so a SelectMore long press never opens it.
			return;
		}
		else
		{
			// Any other state selects the measure fresh and places the cursor as a Select release
			// does, then opens the context menu.
			sheetActions.selections.SelectMeasure(hitMeasure, true);

			NoteIndex measureStartFinalNoteIndex = new NoteIndex(hitMeasure.MeasureIndex, hitMeasure.NoteObjects[0].NoteIndex.NoteIndexInMeasure);
			NoteIndex measureEndFinalNoteIndex = new NoteIndex(hitMeasure.MeasureIndex, hitMeasure.NoteObjects.Last().NoteIndex.NoteIndexInMeasure);

			sheetActions.selections.ChangeCursorNoteIndex(
				new GlobalNoteIndex(staff, measureStartFinalNoteIndex),
				new GlobalNoteIndex(staff, measureStartFinalNoteIndex),
				new NoteRange(staff, measureStartFinalNoteIndex, measureEndFinalNoteIndex),
				selectionRectOptions: SelectionRectOptions.ReportMeasures);
		}

		sheetActions.menuController.OpenContextMenu();
	}

	private void StartDrag()
	{
		// Began and Moved only reach this call; no selection changes are made here.
		sheetActions.InvalidatePointerHitOnMovedTooMuch();
	}
}
