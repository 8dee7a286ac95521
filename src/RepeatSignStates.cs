/*
 * Handles pressing, deleting and dragging a repeat sign. On the first press frame, a highlight
 * copy of the sign is created and kept in repeatSignHighlightObj; a release or long press destroys
 * it. In delete mode, a release first removes the repeat section of the pressed measure. Once the
 * pointer passes the drag distance, StartDrag stores neighbouring repeat-sign measure indexes in
 * repeatSignValues and switches to the dragging state. Each dragging frame snaps the highlight to
 * a hover position and records a result, which EndDrag turns into a move, a warning or no change
 * before destroying the highlight.
 */
using SheetActionsUtils;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class RepeatSignStates : StateController
{
    /// <summary>
    /// Highlight copy of the pressed sign, null when no press or drag is active. Drag and EndDrag
    /// use it without a null check, so Press must have created it first.
    /// </summary>
    private RepeatSignObject repeatSignHighlightObj;

    /// <summary>
    /// Neighbour measure indexes, computed once at drag start and reused by every hover calculation
    /// and by the final move.
    /// </summary>
    private RepeatSignValues repeatSignValues = new RepeatSignValues();

    public RepeatSignStates(SheetActions sheetActions)
        : base(sheetActions)
    {
    }

    /// <summary>
    /// Appends one debug line with this type's name and the current highlight.
    /// </summary>
    public void GetUserActionsStateAsString(StringBuilder sb)
    {
        string typeName = GetType().Name;
        sb.AppendLine($"{typeName}.{nameof(repeatSignHighlightObj)}: {repeatSignHighlightObj}");
    }

    public State ProcessInput_PressingSheetRepeatSign(State thisState)
    {
        if (PointerInput.Phase == PointerPhase.Ended ||
            PointerInput.Phase == PointerPhase.LongPress)
        {
            // A long press also ends the press here, but deletion happens only on a plain release.
            PointerUpOrLongPress(thisState);
        }
        else if (PointerInput.Phase == PointerPhase.Began ||
            PointerInput.Phase == PointerPhase.Moved)
        {
            // Press runs on every Began or Moved frame before the distance check, so the highlight
            // already exists when StartDrag is reached.
            RepeatSignObject repeatSignObject = Press();

            Vector3 pointerPositionInWorld = sheetActions.
                pointerHitCalculator.
                CalculatePointerPositionInWorld();

            if ((pointerPositionInWorld -
                sheetActions.originalPointerHit.WorldPosition).sqrMagnitude >=
                sheetActions.moveDistToDrag)
            {
                return StartDrag(repeatSignObject);
            }
        }

        return State.None;
    }

    private void PointerUpOrLongPress(State thisState)
    {
        // delete
        if (PointerInput.Phase == PointerPhase.Ended &&
            thisState == State.Delete)
        {
            // Changes are cleared before deleting. Selected notes and the cursor are then captured
            // so Cleanup can reload the score and reselect them, and the cursor is set again
            // afterwards.
            sheetActions.scoreObject.Score.ClearChanges();

            sheetActions.scoreObject.Score.DeleteRepeatSections(new int[] { sheetActions.originalPointerHit.MeasureObj.MeasureIndex });

            List<List<NoteIndex>> notesToSelect = sheetActions.selections.Selections.
                IterateSelectedNoteIndexesIncludingNotesInChords().
                ToListOfLists();
            GlobalNoteIndex cursorNoteIndex = sheetActions.selections.GetCursorNoteIndex();
            SheetStaticMethods.Cleanup(
                sheetActions.scoreObject, sheetActions.selections,
                CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select,
                notesToSelect, cursorNoteIndex, null, null);
            sheetActions.selections.ChangeCursorNoteIndex(cursorNoteIndex);
        }

        // The highlight is removed on every release or long press, whether or not anything was
        // deleted.
        if (repeatSignHighlightObj != null)
        {
            UnityEngine.Object.Destroy(repeatSignHighlightObj.gameObject);
            repeatSignHighlightObj = null;
        }
    }

    private RepeatSignObject Press()
    {
        RepeatSignObject repeatSignObject = (RepeatSignObject)sheetActions.originalPointerHit.ClickableSheetElement;

        // The highlight is created only once per press. Soft highlight is switched off first, then
        // processed again for the pressed sign.
        if (repeatSignHighlightObj == null)
        {
            sheetActions.softHighlightController.DeactivateSoftHighlight();

            repeatSignHighlightObj = repeatSignObject.CreateHighlight(
                sheetActions.scoreObject,
                repeatSignObject.RepeatSignType);

            sheetActions.softHighlightController.ProcessSoftHighlight(repeatSignObject);
        }

        return repeatSignObject;
    }

    private State StartDrag(RepeatSignObject repeatSignObject)
    {
        // Looks up the previous and next repeat-sign measures and the section number measure for
        // the pressed measure and sign type. These are passed to each hover calculation in Drag
        // and again to MoveRepeatSign.
        sheetActions.scoreObject.Score.CalculateSupportValuesForRepeatSign(
            sheetActions.originalPointerHit.MeasureObj.MeasureIndex,
            repeatSignObject.RepeatSignType,
            out repeatSignValues.PreviousRepeatSignMeasureIndex,
            out repeatSignValues.NextRepeatSignMeasureIndex,
            out repeatSignValues.RepeatSectionNumberMeasureIndex);

        // Offset from the grab point to the sign, so the sign keeps its place relative to the
        // pointer. For example, grabbing one unit left of the sign gives an offset of +1, which
        // keeps the highlight one unit right of the pointer.
        sheetActions.dragOffset = repeatSignObject.transform.position -
            sheetActions.originalPointerHit.WorldPosition;

        PointerInput.SetCancelLongPress();
        sheetActions.softHighlightController.DeactivateSoftHighlight();
        sheetActions.figureLibraryActions.DeactivateFigureToInsert();
        // Turns on the dragging preview, which Drag moves each frame and CleanupOnEndDrag turns
        // off.
        sheetActions.DraggingPreviewSetEnabled(true);

        sheetActions.doProcessStateAgain = true;

        return State.DraggingRepeatSign;
    }

    public State ProcessState_DraggingRepeatSign(State thisState)
    {
        // Drag also runs on the release frame, so EndDrag uses the result computed at the release
        // position.
        Drag(
            thisState,
            out int repeatSignMeasureIndex,
            out int finalDestinationMeasureIndex,
            out DragRepeatSignState dragRepeatSignResult);

        if (PointerInput.Phase == PointerPhase.Ended)
        {
            return EndDrag(
                repeatSignMeasureIndex,
                finalDestinationMeasureIndex,
                dragRepeatSignResult);
        }
        else if (PointerInput.Phase == PointerPhase.Canceled)
        {
            return CleanupOnEndDrag();
        }

        return State.None;
    }

    private void Drag(
        State thisState,
        out int repeatSignMeasureIndex,
        out int finalDestinationMeasureIndex,
        out DragRepeatSignState dragRepeatSignResult)
    {
        // The source measure is always the originally pressed one, not the hovered one.
        repeatSignMeasureIndex = sheetActions.originalPointerHit.MeasureObj.MeasureIndex;

        Vector3 pointerPositionInWorld = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();

        Vector3 finalHighlightPosition = pointerPositionInWorld + sheetActions.dragOffset;
        PointerHitData pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(
            thisState,
            finalHighlightPosition,
            sheetActions.tempPointerHit);
        // The hit is tested at the offset position rather than at the raw pointer, so the measure
        // checked is the one under the sign.
        if (pointerHit.MeasureObj != null && !pointerHit.IsOverUI)
        {
            MeasureHoverData hoverData = pointerHit.MeasureObj.CalculateHoverData_RepeatSign(
                finalHighlightPosition,
                repeatSignHighlightObj.RepeatSignType,
                repeatSignMeasureIndex,
                repeatSignValues.PreviousRepeatSignMeasureIndex,
                repeatSignValues.NextRepeatSignMeasureIndex,
                repeatSignValues.RepeatSectionNumberMeasureIndex,
                out dragRepeatSignResult,
                out finalDestinationMeasureIndex,
                sheetActions.tempHoverData);

            // The highlight snaps to the position chosen by the hover calculation instead of
            // following the pointer freely.
            finalHighlightPosition = hoverData.WorldPosition;
        }
        else
        {
            // Off the sheet or over UI, the result is Nothing, which drops without a change.
            finalDestinationMeasureIndex = -1;
            dragRepeatSignResult = DragRepeatSignState.Nothing;
        }

        repeatSignHighlightObj.transform.position = finalHighlightPosition;

        // The preview receives both the snapped position and the unsnapped pointer-plus-offset
        // position.
        sheetActions.DraggingPreviewSetPosition(finalHighlightPosition, pointerPositionInWorld + sheetActions.dragOffset);
    }

    private State EndDrag(int repeatSignMeasureIndex, int finalDestinationMeasureIndex, DragRepeatSignState dragRepeatSignResult)
    {
        string warningMessage = null;

        // Only Successful changes the score. The two refusals pick a message by sign type, and any
        // unlisted value throws.
        switch (dragRepeatSignResult)
        {
            case DragRepeatSignState.BeforeOrAfterCorrespondentSign:
                if (repeatSignHighlightObj.RepeatSignType == RepeatSignType.Start)
                    warningMessage = Language.Get("msg-cant-drag-repeat-start-after-end");
                else
                    warningMessage = Language.Get("msg-cant-drag-repeat-end-before-start");
                break;

            case DragRepeatSignState.OverlappingAnotherSection:
                warningMessage = Language.Get("msg-repeat-sign-cant-overlap-another-repeat-section");
                break;

            case DragRepeatSignState.Successful:
                sheetActions.scoreObject.Score.ClearChanges();

                // Uses the same neighbour indexes as the hover calculation, then restores
                // selection and cursor the same way deletion does.
                sheetActions.scoreObject.Score.MoveRepeatSign(
                    repeatSignMeasureIndex,
                    finalDestinationMeasureIndex,
                    repeatSignHighlightObj.RepeatSignType,
                    repeatSignValues.PreviousRepeatSignMeasureIndex,
                    repeatSignValues.NextRepeatSignMeasureIndex,
                    repeatSignValues.RepeatSectionNumberMeasureIndex);

                List<List<NoteIndex>> notesToSelect = sheetActions.selections.Selections.
                    IterateSelectedNoteIndexesIncludingNotesInChords().
                    ToListOfLists();
                GlobalNoteIndex cursorNoteIndex = sheetActions.selections.GetCursorNoteIndex();
                SheetStaticMethods.Cleanup(
                    sheetActions.scoreObject, sheetActions.selections,
                    CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select,
                    notesToSelect, cursorNoteIndex, null, null);
                sheetActions.selections.ChangeCursorNoteIndex(cursorNoteIndex);

                break;

            case DragRepeatSignState.Nothing:
                break;

            default:
                throw new Exception($"CalculateFinalValuesForRepeatSign did not return any of {nameof(DragRepeatSignState)}s states.");
        }

        // Only the two refusal results raise an error notification, with a duration argument of 5.
        if (dragRepeatSignResult == DragRepeatSignState.OverlappingAnotherSection ||
            dragRepeatSignResult == DragRepeatSignState.BeforeOrAfterCorrespondentSign)
        {
            NotificationSystem.Notify(
                warningMessage,
                NotificationType.Error,
                5f);
        }

        return CleanupOnEndDrag();
    }

    private State CleanupOnEndDrag()
    {
        // Reached on both release and cancel, so the highlight and preview are removed on either
        // path.
        UnityEngine.Object.Destroy(repeatSignHighlightObj.gameObject);
        repeatSignHighlightObj = null;
        sheetActions.DraggingPreviewSetEnabled(false);

        return sheetActions.GetCurrentSelectionMode();
    }

    /// <summary>
    /// Holds the three neighbour indexes as fields so StartDrag can fill them through out
    /// arguments.
    /// </summary>
    public class RepeatSignValues
    {
        public int NextRepeatSignMeasureIndex;
        public int RepeatSectionNumberMeasureIndex;
        public int PreviousRepeatSignMeasureIndex;
    }
}
