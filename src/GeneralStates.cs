/*
 * Handles general input each frame: hover highlighting, Escape back to Select mode, recording the
 * pointer hit when a press begins, and the right-click context menu. ProcessInput_General returns
 * PressingRightMouse when the right button goes down. ProcessState_PressingRightMouse then adds up
 * the movement each frame and either aborts, or on release selects the hit element and shows the
 * menu, returning ContextMenuOpen. ProcessState_ContextMenuOpen returns the current selection mode
 * once the menu closes. pointerPositionLastFrame and distMovedThisRightClick are set when the
 * right button goes down, then read and updated while it is held.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Functional;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UInput = UnityService;

public class GeneralStates : StateController
{
    /// <summary>
    /// This is the threshold for the sum of squared per-frame pointer moves. Moves of 6 then 8 give
    /// 36 + 64 = 100 and abort, yet ten moves of 1 only reach 10.
    /// </summary>
    private const float moveDistCancelRightClick = 100f;
    private Vector2 pointerPositionLastFrame;
    private float distMovedThisRightClick;

    public GeneralStates(SheetActions sheetActions) : base(sheetActions) { }

    /// <summary>
    /// Appends both right-click tracking fields to sb as name-value lines.
    /// </summary>
    public void GetUserActionsStateAsString(StringBuilder sb)
    {
        string objName = GetType().Name;
        sb.AppendLine($"{objName}.{nameof(pointerPositionLastFrame)}: {pointerPositionLastFrame}");
        sb.AppendLine($"{objName}.{nameof(distMovedThisRightClick)}: {distMovedThisRightClick}");
    }

    public SheetActionsUtils.State ProcessInput_General(SheetActionsUtils.State thisState)
    {
        // Unselect and hover
        ProcessHover(thisState);

        // Escape only switches mode when the mode is not already Select, and then returns None
        // without handling the pointer.
        if (UInput.GetKeyDown(KeyCode.Escape) && sheetActions.GetCurrentSelectionMode() != SheetActionsUtils.State.Select)
        {
            sheetActions.ModeToggle(SheetActionsUtils.State.Select);
            return SheetActionsUtils.State.None;
        }

        if (PointerInput.Phase == PointerPhase.Began)
        {
            // A new press records its hit in originalPointerHit and sets doProcessStateAgain so
            // the state is handled again.
            sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, sheetActions.originalPointerHit);
            sheetActions.doProcessStateAgain = true;
        }
        else if (PointerInput.InputMode == InputMode.Mouse && UInput.GetMouseButtonDown(1))
        {
            // Start pressing right mouse button
            sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, sheetActions.tempPointerHit);
            distMovedThisRightClick = 0;
            pointerPositionLastFrame = PointerInput.GetPointerPosition(0);

            // Copy to original hit
            sheetActions.originalPointerHit.Copy(sheetActions.tempPointerHit);
            sheetActions.doProcessStateAgain = true;
            return SheetActionsUtils.State.PressingRightMouse;
        }

        return SheetActionsUtils.State.None;
    }

    private void ProcessHover(SheetActionsUtils.State thisState)
    {
        // Hover applies only to mouse input in states that allow it, and a null predicate accepts
        // any hit type. In every other case an active highlight is turned off.
        if (PointerInput.InputMode == InputMode.Mouse && SheetActionsUtils.Utils.StateAllowsHover(thisState, out System.Func<SheetActionsUtils.PointerHitType, bool> hoverIsValid))
        {
            sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, sheetActions.tempPointerHit);

            // Does new element have highlight? If so, deactivate current highlight (if any). If not, cancel. 
            if (hoverIsValid == null || hoverIsValid(sheetActions.tempPointerHit.PointerHitType))
                sheetActions.softHighlightController.ProcessSoftHighlight(sheetActions.tempPointerHit.ClickableSheetElement);
        }
        else if (sheetActions.softHighlightController.SoftHighlightIsActive())
            sheetActions.softHighlightController.DeactivateSoftHighlight();
    }

    public SheetActionsUtils.State ProcessState_PressingRightMouse(SheetActionsUtils.State thisState)
    {
        if (UInput.GetMouseButton(1))
        {
            // Adds the squared movement since the last frame, so the total grows with each frame
            // of movement instead of measuring distance from the start.
            distMovedThisRightClick += (PointerInput.GetPointerPosition(0) - pointerPositionLastFrame).sqrMagnitude;
            if (distMovedThisRightClick >= moveDistCancelRightClick) // Abort
            {
                sheetActions.originalPointerHit.IsValid = false;
                // Aborting invalidates the hit and returns to the current selection mode without
                // showing a menu.
                return sheetActions.GetCurrentSelectionMode();
            }
            pointerPositionLastFrame = PointerInput.GetPointerPosition(0);
        }
        else // Mouse up - open context menu
        {
            // A hit invalidated elsewhere ends the right click with no menu. Otherwise measures,
            // notes and beams are selected before the menu shows, and other hit types keep the
            // existing selection.
            if (!sheetActions.originalPointerHit.IsValid)
                return sheetActions.GetCurrentSelectionMode();

            // Select element
            if (sheetActions.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetMeasure)
                SelectMeasureBeforeOpeningContextMenu(sheetActions.originalPointerHit.MeasureObj);
            else if (sheetActions.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetNote)
                SelectNoteBeforeOpeningContextMenu(sheetActions.originalPointerHit.NoteObj);
            else if (sheetActions.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetBeam)
                SelectRangeBeforeOpeningContextMenu((BeamObject)sheetActions.originalPointerHit.ClickableSheetElement, sheetActions.originalPointerHit.MeasureObj);

            // Any figure to insert, the hit and the hover highlight are cleared before the menu
            // appears at the pointer's UI-world position.
            sheetActions.figureLibraryActions.DeactivateFigureToInsert();
            sheetActions.originalPointerHit.IsValid = false;
            sheetActions.softHighlightController.DeactivateSoftHighlight();
            sheetActions.sheetContextMenu.Show(sheetActions.pointerHitCalculator.CalculatePointerPositionInUIWorld());
            return SheetActionsUtils.State.ContextMenuOpen;
        }

        return SheetActionsUtils.State.None;
    }

    public SheetActionsUtils.State ProcessState_ContextMenuOpen(SheetActionsUtils.State thisState)
    {
        // If user is pressing Esc, close context menu
        if (UInput.GetKeyDown(KeyCode.Escape))
        {
            sheetActions.sheetContextMenu.Hide();
            return sheetActions.GetCurrentSelectionMode();
        }

        // If user clicked outside of menu, close context menu
        if (PointerInput.Phase == PointerPhase.Began || UInput.GetMouseButtonDown(1))
        {
            // A press keeps the menu open only when the pointer is over a UI object tagged Context
            // Menu. Any other press hides the menu and sets doProcessStateAgain before returning
            // the selection mode.
            if (!(PointerInput.IsPointerOverUI() && sheetActions.pointerHitCalculator.CalculateHoveredUIObject()?.gameObject.CompareTag("Context Menu") == true))
            {
                sheetActions.sheetContextMenu.Hide();
                sheetActions.doProcessStateAgain = true;
                return sheetActions.GetCurrentSelectionMode();
            }
        }

        // If context menu closed by its own means (without user pressing Esc or clicking outside), stop calling ContextMenuOpen
        if (!sheetActions.sheetContextMenu.IsContextMenuOpen())
            return sheetActions.GetCurrentSelectionMode();

        return SheetActionsUtils.State.None;
    }

    // Select measure and move cursor to its first note
    private void SelectMeasureBeforeOpeningContextMenu(MeasureObject measureObj)
    {
        int staffIndexInScore = measureObj.StaffIndexInScore;

        // Only an unselected measure changes the selection, so a right click inside an existing
        // measure selection keeps it.
        if (!sheetActions.selections.Selections.AllStavesSelections[staffIndexInScore].IsMeasureSelected(measureObj.MeasureIndex))
        {
            sheetActions.selections.DeselectAllDecorators();
            sheetActions.selections.SelectMeasure(measureObj, true);

            // The cursor goes to the measure's first note, with a range to its last note, so
            // NoteObjects must hold at least one note.
            GlobalNoteIndex measureElement = new GlobalNoteIndex(staffIndexInScore, measureObj.MeasureIndex, measureObj.NoteObjects[0].NoteIndex.NoteIndexInMeasure, -1);
            GlobalNoteIndex lastInMeasure = new GlobalNoteIndex(staffIndexInScore, measureObj.MeasureIndex, measureObj.NoteObjects.Last().NoteIndex.NoteIndexInMeasure, -1);
            sheetActions.selections.ChangeCursorNoteIndex(measureElement, measureElement, new NoteRange(staffIndexInScore, measureElement.NoteIndexStruct, lastInMeasure.NoteIndexStruct), BehaviourOptions.None, SelectionRectOptions.None, CursorOptions.None);
        }
    }

    private void SelectNoteBeforeOpeningContextMenu(NoteObject noteObj)
    {
        // The selection changes only when the note is not already selected, so a right click
        // inside a larger selection keeps it.
        if (!sheetActions.selections.Selections.AllStavesSelections[noteObj.NoteIndex.StaffIndexInScore].IsNoteSelected(noteObj.NoteIndex.NoteIndexStruct))
        {
            sheetActions.selections.DeselectAllDecorators();
            sheetActions.selections.SelectNote(noteObj.NoteIndex, true);

            GlobalNoteIndex noteElement = noteObj.NoteIndex;
            sheetActions.selections.ChangeCursorNoteIndex(noteElement, noteElement, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes, CursorOptions.None);
        }
    }

    private void SelectRangeBeforeOpeningContextMenu(BeamObject beamObj, MeasureObject measureObject)
    {
        int measureIndex = measureObject.MeasureIndex, staffIndexInScore = measureObject.StaffIndexInScore;
        int firstInRange = beamObj.Range.First, lastInRange = beamObj.Range.Last;
        var notes = new List<NoteObject>();

        // Gathers the beam's note objects from first to last inclusive so they can be checked as a
        // group.
        for (int i = firstInRange; i <= lastInRange; i++)
            notes.Add(sheetActions.scoreObject[staffIndexInScore, measureIndex, i]);

        // When AreNotesSelected reports false, decorators are deselected, the beam becomes the
        // selected range and the cursor moves to its first note.
        if (!sheetActions.selections.AreNotesSelected(notes))
        {
            sheetActions.selections.DeselectAllDecorators();
            GlobalNoteIndex firstInRangeGl = new GlobalNoteIndex(staffIndexInScore, measureIndex, firstInRange, -1);
            GlobalNoteIndex lastInRangeGl = new GlobalNoteIndex(staffIndexInScore, measureIndex, lastInRange, -1);
            // SelectRange is used here, whereas the beam press states use SelectSuperRange.
            sheetActions.selections.SelectRange(firstInRangeGl, lastInRangeGl, true);
            sheetActions.selections.ChangeCursorNoteIndex(firstInRangeGl, firstInRangeGl, new NoteRange(staffIndexInScore, firstInRangeGl.NoteIndexStruct, lastInRangeGl.NoteIndexStruct), BehaviourOptions.None, SelectionRectOptions.ReportNotes, CursorOptions.None);
        }
    }
}
