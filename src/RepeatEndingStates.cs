/*
 * Drives the press-and-drag gesture for a repeat ending through two state handlers. A press stays
 * pending until the pointer moves far enough from the original hit. At that point, if the pressed
 * measure holds ending number 1 on the first staff, StartDrag records that measure and switches to
 * the dragging state. While dragging, each frame moves the ending to the hovered measure. A
 * release commits at the last measure hovered, while a cancel only returns to the selection mode.
 * In delete mode, a release during the press removes the ending instead.
 */
using SheetActionsUtils;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// State handlers for pressing and dragging a repeat ending; each returns State.None to stay in
/// the current state.
/// </summary>
public class RepeatEndingStates : StateController
{
    /// <summary>
    /// Measure the ending was last dragged over, or -1 before any drag. It is kept through frames
    /// where the pointer is off the sheet or over UI, so a release there still uses the last valid
    /// measure.
    /// </summary>
    private int lastHoveredMeasureIndex = -1;

    public RepeatEndingStates(SheetActions sheetActions)
        : base(sheetActions)
    {
    }

    public State ProcessInput_PressingSheetRepeatEnding(
        State thisState)
    {
        if (PointerInput.Phase == PointerPhase.Ended)
        {
            PointerUp(thisState);
        }
        else if (
            PointerInput.Phase == PointerPhase.Began ||
            PointerInput.Phase == PointerPhase.Moved)
        {
            Vector3 pointerPositionInWorld = sheetActions.
                pointerHitCalculator.
                CalculatePointerPositionInWorld();

            // The squared distance from the original hit is compared with moveDistToDrag; below
            // it, the gesture stays a press.
            if ((pointerPositionInWorld -
                sheetActions.originalPointerHit.WorldPosition).sqrMagnitude >=
                sheetActions.moveDistToDrag)
            {
                int measureIndex = sheetActions.originalPointerHit.MeasureObj.MeasureIndex;
                // Only an ending numbered 1 on the first staff can be dragged. For any other
                // ending, the original hit is marked invalid and control returns to the current
                // selection mode.
                if (sheetActions.scoreObject.Score.AllStaves[0].
                    Measures[measureIndex].RepeatEndingNumber != 1)
                {
                    sheetActions.originalPointerHit.IsValid = false;
                    return sheetActions.GetCurrentSelectionMode();
                }

                return StartDrag();
            }
        }

        return State.None;
    }

    private void PointerUp(State thisState)
    {
        // delete
        if (thisState == State.Delete)
        {
            RepeatEndingActions.Delete(
                sheetActions.originalPointerHit.MeasureObj.MeasureIndex,
                sheetActions.scoreObject,
                sheetActions.selections);
        }
    }

    private State StartDrag()
    {
        lastHoveredMeasureIndex = sheetActions.originalPointerHit.MeasureObj.MeasureIndex;
        RepeatEndingActions.OnStartDrag(lastHoveredMeasureIndex, sheetActions.scoreObject);

        PointerInput.SetCancelLongPress();
        sheetActions.softHighlightController.DeactivateSoftHighlight();
        sheetActions.figureLibraryActions.DeactivateFigureToInsert();

        // Asks sheetActions to process state again after this switch, through doProcessStateAgain.
        sheetActions.doProcessStateAgain = true;

        return State.DraggingRepeatEnding;
    }

    public State ProcessState_DraggingRepeatEnding(State thisState)
    {
        PointerHitData pointerHit = Drag(thisState);

        if (PointerInput.Phase == PointerPhase.Ended)
        {
            return EndDrag(pointerHit);
        }
        else if (PointerInput.Phase == PointerPhase.Canceled)
        {
            // A canceled pointer skips OnEndDrag and just returns to the selection mode, so the
            // score is not committed.
            return CleanupOnEndDrag();
        }

        return State.None;
    }

    private PointerHitData Drag(State thisState)
    {
        Vector3 pointerPositionInWorld = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();

        PointerHitData pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(
            thisState,
            pointerPositionInWorld,
            sheetActions.tempPointerHit);

        // When no measure lies under the pointer itself, the hit is retried at a point shifted by
        // OffsetDragRepeatEnding.
        if (pointerHit.MeasureObj == null)
        {
            Vector3 p = pointerPositionInWorld + RepeatEndingActions.OffsetDragRepeatEnding;

            pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(
                thisState,
                p,
                sheetActions.tempPointerHit);
        }

        if (pointerHit.MeasureObj != null && !pointerHit.IsOverUI)
        {
            lastHoveredMeasureIndex = pointerHit.MeasureObj.MeasureIndex;
            RepeatEndingActions.OnDrag(pointerHit.MeasureObj.MeasureIndex, sheetActions.scoreObject);
        }

        return pointerHit;
    }

    private State EndDrag(PointerHitData pointerHit)
    {
        // Commits at lastHoveredMeasureIndex rather than at the release hit, which may lie off the
        // sheet or over UI.
        RepeatEndingActions.OnEndDrag(
            lastHoveredMeasureIndex,
            sheetActions.scoreObject,
            sheetActions.selections);

        return CleanupOnEndDrag();
    }

    private State CleanupOnEndDrag()
    {
        return sheetActions.GetCurrentSelectionMode();
    }
}
