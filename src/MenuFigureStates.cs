/*
 * Drives the states for taking figures from the figure library and placing them on the sheet. A
 * press on a library figure is classified by how the pointer moves. A tap selects the figure for
 * insert mode. A mostly upward drag picks up a copy and enters the note-drag or decorator-drag
 * state. A sideways move gives the press back to the library scroll. In insert mode, a lazily
 * created figure follows the mouse and is inserted on a tap. Both the drag path and the tap path
 * share the same hover, move and insert helpers, which read and write state held on the shared
 * SheetActions object.
 */
using System;
using System.Collections.Generic;
using Functional;

using SheetActionsUtils;
using UnityEngine;
using UnityEngine.EventSystems;


public class MenuFigureStates : StateController {
    public MenuFigureStates(SheetActions sheetActions) : base(sheetActions){}

    /// <summary>
    /// Skin type last applied to a dragged or inserted figure. It is shared by note groups and
    /// decorators, so a change of skin type in the score config triggers one reskin on the next
    /// move.
    /// </summary>
    SheetSkinType lastSkinType;

    // MenuFigures

    public State ProcessInput_PressingMenuFigure(State thisState) {

        // Pointer
        if (PointerInput.Phase == PointerPhase.Ended) { // when figure is just a selection
            // A release before any valid drag counts as a tap on the library figure, so it selects
            // rather than inserts.
            return PointerUp();
        }
        else if(PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved) {
            // Movement is measured from the world point where the press started, kept in
            // originalPointerHit.
            Vector2 pointerMovement = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld() - sheetActions.originalPointerHit.WorldPosition;

            // Each axis is squared and compared separately against the threshold. Movement past it
            // on either axis ends the chance of a long press.
            if ((pointerMovement.x * pointerMovement.x) > sheetActions.distToCheckIfValidDragMenuNote || (pointerMovement.y * pointerMovement.y) > sheetActions.distToCheckIfValidDragMenuNote) {
                PointerInput.SetCancelLongPress();

                // A pickup needs enough vertical movement and a direction within 70 degrees of
                // straight up. For example, a move of (1, 3) is about 18 degrees from up and
                // qualifies, while (3, 1) is about 72 degrees and does not.
                if ((pointerMovement.y * pointerMovement.y) > sheetActions.distToCheckIfValidDragMenuNote && Vector2.Angle(Vector2.up, pointerMovement) < 70) { // can pick up a figure to drag
                    // End scrollRect drag when picking up a figure so that it doesn't get stuck
                    sheetActions.figuresLibraryScrollRect.ForceEndDrag();
                    sheetActions.figureLibraryActions.CreateFigureToDrag(sheetActions.originalPointerHit.DraggableMenuFigure);

                    // The drag offset keeps the dragged notes at the same spot relative to the
                    // pointer as the first library note had, so the figure does not jump to the
                    // pointer.
                    DraggableMenuNoteGroup draggableMenuNote = sheetActions.originalPointerHit.DraggableMenuFigure as DraggableMenuNoteGroup;
                    if (draggableMenuNote != null) {
                        Vector3 placeToDrag3d = draggableMenuNote.NoteObjects[0].transform.position;
                        placeToDrag3d = sheetActions.pointerHitCalculator.UIToWorldPosition(placeToDrag3d);
                        sheetActions.dragOffset = placeToDrag3d - sheetActions.originalPointerHit.WorldPosition;
                        // Asks for this frame to be processed again in the new drag state, so the
                        // dragged figure is positioned right away.
                        sheetActions.doProcessStateAgain = true;
                        sheetActions.DraggingPreviewSetEnabled(true);
                        return State.DraggingMenuNote;
                    }
                    else if (sheetActions.originalPointerHit.DraggableMenuFigure is DraggableMenuDecorator) {
                        sheetActions.doProcessStateAgain = true;
                        sheetActions.DraggingPreviewSetEnabled(true);
                        return State.DraggingMenuDecorator;
                    }
                }
                else { // pointer moved out of horizontal line in menu - can't pick up
                    // Marking the original hit invalid stops this press from being treated as a
                    // figure press again; control returns to the current selection mode.
                    sheetActions.originalPointerHit.IsValid = false;
                    return sheetActions.GetCurrentSelectionMode();
                }
            }
        }
        // Also reached when a pickup happens but the figure is neither a note group nor a
        // decorator; the state is then left unchanged.
        return State.None;
    }

    State PointerUp() {
        
        DraggableMenuFigure prevMenuFigure = sheetActions.selections.MenuFigure;
        // Any figure already waiting for insertion is dropped before the selection changes.
        sheetActions.figureLibraryActions.StopInsert();
        
        // Tapping a different figure, or tapping with nothing selected, selects it and enters
        // insert mode. Tapping the figure that is already selected switches back to plain select
        // mode.
        if (prevMenuFigure == null || prevMenuFigure != sheetActions.originalPointerHit.DraggableMenuFigure) {
            sheetActions.selections.SelectMenuNote(sheetActions.originalPointerHit.DraggableMenuFigure);
            sheetActions.baseInteractionState = State.Insert;
        }
        else {
            sheetActions.baseInteractionState = State.Select;
        }

        return sheetActions.GetCurrentSelectionMode();
    }


    /// <summary>
    /// Runs every frame of a note drag. The figure is moved first, so the hover data used on
    /// release matches where the figure was last drawn.
    /// </summary>
    public State ProcessState_DraggingMenuNote(State thisState) {

        PointerHitData pointerHit;
        MeasureHoverData hoverData;
        DraggableMenuNoteGroup dragNote;
        Drag_MenuNote(thisState, out pointerHit, out hoverData, out dragNote);
        

        // Pointer
        if (PointerInput.Phase == PointerPhase.Ended) {
            // Only insert when phase ends
            EndDrag_MenuNote(pointerHit, hoverData, dragNote);
            return CleanupOnEndDrag_MenuNote();
        }
        else if(PointerInput.Phase == PointerPhase.Canceled) {
            return CleanupOnEndDrag_MenuNote();
        }

        return State.None;
    }




    void Drag_MenuNote(State thisState, out PointerHitData pointerHit, out MeasureHoverData hoverData, out DraggableMenuNoteGroup dragNote) {
        // The cast relies on the state having been entered only after CreateFigureToDrag made a
        // note group from a DraggableMenuNoteGroup.
        dragNote = (DraggableMenuNoteGroup)sheetActions.figureLibraryActions.FigureToDrag;
        Vector3 draggedNotePosition;
        CalcHoverData_DraggableNoteGroup(thisState, dragNote, out draggedNotePosition, out pointerHit, out hoverData);
        MoveDraggableNoteGroup(dragNote, draggedNotePosition, pointerHit, hoverData);
    }

    void EndDrag_MenuNote(PointerHitData pointerHit, MeasureHoverData hoverData, DraggableMenuNoteGroup dragNote) {
        // Null hover data means the release was not over a measure, or was over UI. The drag then
        // ends with no insertion.
        if (hoverData != null) {
            InsertDraggedNotes(dragNote, pointerHit, hoverData);
        }
    }

    State CleanupOnEndDrag_MenuNote() {
        sheetActions.StopDrag();
        return sheetActions.GetCurrentSelectionMode();
    }


    /// <summary>
    /// Mirrors the note drag for decorators, but the release result can move the controller into a
    /// connection state rather than ending the drag.
    /// </summary>
    public State ProcessState_DraggingMenuDecorator(State thisState) {
        PointerHitData pointerHit;
        MeasureHoverData hoverData;
        DraggableMenuDecorator dragDecorator;
        Drag_MenuDecorator(thisState, out pointerHit, out hoverData, out dragDecorator);


        // Pointer
        if (PointerInput.Phase == PointerPhase.Ended) {
            // Only insert when phase ends
            return EndDrag_MenuDecorator(pointerHit, hoverData, dragDecorator);
        }
        else if(PointerInput.Phase == PointerPhase.Canceled) {
            return CleanupOnEndDrag_MenuDecorator();
        }

        return State.None;
    }


    void Drag_MenuDecorator(State thisState, out PointerHitData pointerHit, out MeasureHoverData hoverData, out DraggableMenuDecorator dragDecorator) {
        dragDecorator = (DraggableMenuDecorator)sheetActions.figureLibraryActions.FigureToDrag;
        Vector3 draggedFigurePosition;
        CalcHoverData_DraggableDecorator(thisState, dragDecorator, out draggedFigurePosition, out pointerHit, out hoverData);
        // Decorators have no pitch-dependent skin, so they are positioned directly here instead of
        // through MoveDraggableDecorator.
        dragDecorator.transform.position = draggedFigurePosition;
        sheetActions.DraggingPreviewSetPosition(draggedFigurePosition, pointerHit.WorldPosition);

        // The overlay camera has to be on for the dragged figure to be visible above the sheet.
        if (!sheetActions.sheetOverlayCamera.enabled) {
            sheetActions.sheetOverlayCamera.enabled = true;
        }
    }

    State EndDrag_MenuDecorator(PointerHitData pointerHit, MeasureHoverData hoverData, DraggableMenuDecorator dragDecorator) {
        if (hoverData != null) {
            State res = InsertDraggedDecoratorOrStartConnection(dragDecorator, pointerHit, hoverData);
            // A non-None result (starting a tie or slur connection) skips cleanup, so the drag
            // figure survives into the connection state.
            if (res != State.None){ 
                return res;
            }
        }
        return CleanupOnEndDrag_MenuDecorator();
    }

    State CleanupOnEndDrag_MenuDecorator() {
        sheetActions.StopDrag();
        return sheetActions.GetCurrentSelectionMode();
    }



    // Insert
    bool isEscDown;

    /// <summary>
    /// The steps run in a fixed order each frame: the Escape shortcut, then making sure an insert
    /// figure exists, then pausing while the library is scrolled, then handling whichever figure
    /// type is pending. Only one of the two figure handlers can match, because FigureToInsert is
    /// either a note group or a decorator.
    /// </summary>
    public State ProcessState_Insert(State thisState) {
        State state = CheckKeyboardShortcuts();
        if (state != State.None) { return state; }

        state = CreateFigureToInsert();
        if (state != State.None) { return state; }

        if (sheetActions.figuresLibraryScrollRect.IsDragging()) { return State.None; }

        state = ProcessDragNoteGroup(thisState);
        if (state != State.None) { return state; }
        state = ProcessDragDecorator(thisState);
        if (state != State.None) { return state; }

        return State.None;
    }



    State CheckKeyboardShortcuts() {
        // When the input context is not being processed, the Escape tracking is reset, so a press
        // started elsewhere cannot trigger the switch.
        if (sheetActions.inputContext.IsBeingProcessed()) {
            if (UnityService.GetKeyDown(KeyCode.Escape)) {
                isEscDown = true;
            }

            // Escape
            if (isEscDown) {
                if (UnityService.GetKeyUp(KeyCode.Escape)) {
                    isEscDown = false;
                    sheetActions.ModeToggle(State.Select);
                    return sheetActions.GetCurrentSelectionMode();
                }
                else if (!UnityService.GetKey(KeyCode.Escape)) {
                    isEscDown = false;
                }
            }
        }
        else {
            isEscDown = false;
        }
        return State.None;
    }


    State CreateFigureToInsert() {
        // The insert figure is built once per selection and then reused on every frame. It starts
        // inactive until ShowOrHideFigureToInsert decides whether to show it.
        if (sheetActions.figureLibraryActions.FigureToInsert == null) {
            
            // Without a selected library figure there is nothing to insert; an error is logged and
            // control returns to the selection mode.
            if (sheetActions.selections.MenuFigure == null) { Debug.LogError("MenuFigure is null!"); return sheetActions.GetCurrentSelectionMode(); }
            
            sheetActions.figureLibraryActions.CreateFigureToInsert(sheetActions.selections.MenuFigure);
            sheetActions.figureLibraryActions.FigureToInsert.gameObject.SetActive(false);

            // Decorators and any other non-note figures are drawn at 65% opacity while they follow
            // the pointer; note groups keep full opacity.
            if (!(sheetActions.selections.MenuFigure is DraggableMenuNoteGroup)) {
                // change while inserting figures with gray bars
                var spriteRenderers = sheetActions.figureLibraryActions.FigureToInsert.GetComponentsInChildren<SpriteRenderer>();
                foreach (var spriteRenderer in spriteRenderers) {
                    Color c = spriteRenderer.color;
                    c.a = 0.65f;
                    spriteRenderer.color = c;
                }
            }
        }
        return State.None;
    }

    State ProcessDragNoteGroup(State thisState) {

        DraggableMenuNoteGroup dragNote = sheetActions.figureLibraryActions.FigureToInsert as DraggableMenuNoteGroup;
        if (dragNote != null) {

            PointerHitData pointerHit;
            MeasureHoverData hoverData;
            Vector3 draggedNotePosition;
            CalcHoverData_DraggableNoteGroup(thisState, dragNote, out draggedNotePosition, out pointerHit, out hoverData);

            // The hover position is computed even while the figure is hidden, so a touch tap can
            // still insert without the figure having been shown.
            if (ShowOrHideFigureToInsert(pointerHit)) {
                MoveDraggableNoteGroup(dragNote, draggedNotePosition, pointerHit, hoverData);
            }

            if (ShouldInsert(pointerHit, hoverData)) {
                InsertDraggedNotes(dragNote, pointerHit, hoverData);
            }
        }
        return State.None;
    }

    State ProcessDragDecorator(State thisState) {

        DraggableMenuDecorator dragDecorator = sheetActions.figureLibraryActions.FigureToInsert as DraggableMenuDecorator;
        if (dragDecorator != null) {

            PointerHitData pointerHit;
            MeasureHoverData hoverData;
            Vector3 draggedFigurePosition;
            CalcHoverData_DraggableDecorator(thisState, dragDecorator, out draggedFigurePosition, out pointerHit, out hoverData);

            if (ShowOrHideFigureToInsert(pointerHit)) {
                MoveDraggableDecorator(dragDecorator, draggedFigurePosition);
            }

            if (ShouldInsert(pointerHit, hoverData)) {
                // A tie or slur can return DraggingConnection here, which leaves insert mode for
                // the connection state.
                return InsertDraggedDecoratorOrStartConnection(dragDecorator, pointerHit, hoverData);
            }
        }
        return State.None;
    }


    bool ShowOrHideFigureToInsert(PointerHitData pointerHit) {
        GameObject figureToInsert = sheetActions.figureLibraryActions.FigureToInsert.gameObject;
        // Shown only for the mouse, whose pointer hovers, and when the pointer is not over UI.
        bool show = !pointerHit.IsOverUI && PointerInput.InputMode == InputMode.Mouse;

        // SetActive is called only on an actual change, to avoid toggling the object every frame.
        if (figureToInsert.activeSelf != show) {
            figureToInsert.SetActive(show);
        }
        return show;
    }

    static bool ShouldInsert(PointerHitData pointerHit, MeasureHoverData hoverData) {
        // An insert needs a tap: the pointer was released without having moved, over a measure and
        // not over UI, and the hit type is not one that insert mode treats as interactable.
        return PointerInput.Phase == PointerPhase.Ended && !PointerInput.HasMoved && hoverData != null && !pointerHit.IsOverUI && !Utils.InteractableInInsertMode(pointerHit.PointerHitType);
    }




    void CalcHoverData_DraggableNoteGroup(State thisState, DraggableMenuNoteGroup dragNote, out Vector3 draggedNotePosition, out PointerHitData pointerHit, out MeasureHoverData hoverData) {
        // In the drag path the offset comes from the pickup. In the insert path it is whatever
        // sheetActions.dragOffset holds at the time.
        draggedNotePosition = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld() + sheetActions.dragOffset;
        // The shared temp instances are passed in as scratch storage for the hit and hover
        // results.
        pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, draggedNotePosition, sheetActions.tempPointerHit);

        hoverData = null;
        
        if (pointerHit.MeasureObj != null && !pointerHit.IsOverUI) {
            // The hover is computed against the first note of the group, and the position is
            // snapped to the measure position it reports. Off a measure the raw pointer position
            // is kept and the hover stays null.
            hoverData = pointerHit.MeasureObj.CalculateHoverData_Note(draggedNotePosition, sheetActions.scoreObject.SheetConfig, dragNote.NoteObjects[0], false, sheetActions.tempHoverData);
            draggedNotePosition = hoverData.WorldPosition;
        }
    }

    void MoveDraggableNoteGroup(DraggableMenuNoteGroup draggedNoteGroup, Vector3 draggedNotePosition, PointerHitData pointerHit, MeasureHoverData hoverData) {
        if (!sheetActions.sheetOverlayCamera.enabled) {
            sheetActions.sheetOverlayCamera.enabled = true;
        }

        // Pitch is null when the figure is not over a measure. This resets the notes to an
        // unpitched skin.
        Pitch pitch = hoverData?.Pitch;

        Note currentFirstNote = draggedNoteGroup.NoteObjects[0].Note;
        
        // Reskinning is costly, so it only happens when the first note's pitch differs from the
        // hover pitch or when the skin type has changed since the last skin.
        if (ShouldSkinDraggedNotes(currentFirstNote.Pitch, pitch)) {
            SheetConfig sheetConfig = sheetActions.scoreObject.SheetConfig;
            DynamicValuesConfig dynamicValuesConfig = sheetActions.scoreObject.DynamicValuesConfig;

            // The tilt rotation is computed once and passed by reference to every note in the
            // group.
            Quaternion cachedQuaternion = dynamicValuesConfig.DoTiltNotes ? sheetConfig.NoteTiltRotation : Quaternion.identity;

            foreach (NoteObject noteObject in draggedNoteGroup.NoteObjects) {
                noteObject.Note.Pitch = pitch;
                noteObject.Skin(dynamicValuesConfig.Skinner, dynamicValuesConfig.SkinType, !ScoreSettings.Active.UseNoteColors);
                noteObject.TiltNote(ref cachedQuaternion);
                noteObject.SetNoteFace(ScoreSettings.Active.UseNoteFaces, ScoreSettings.Active.UseNoteAnimations, !ScoreSettings.Active.UseNoteColors, false);
            }

            lastSkinType = dynamicValuesConfig.SkinType;
        }

        // The old y position is read before moving, so the lines behind the notes are only rebuilt
        // when the figure moves vertically.
        float draggedFigureInitialNotePosY = draggedNoteGroup.transform.position.y;
        draggedNoteGroup.transform.position = draggedNotePosition;

        // The dragging preview exists only in the drag path. In insert mode FigureToDrag is null
        // and the preview is left alone.
        if (sheetActions.figureLibraryActions.FigureToDrag != null) {
            sheetActions.DraggingPreviewSetEnabled(!pointerHit.IsOverUI);
            if (!pointerHit.IsOverUI) {
                sheetActions.DraggingPreviewSetPosition(draggedNotePosition, pointerHit.WorldPosition);
            }
        }

        if (draggedFigureInitialNotePosY != draggedNotePosition.y) {
            if (pointerHit.MeasureObj != null) {
                foreach (var noteObject in draggedNoteGroup.NoteObjects) {
                    SetLinesBehindState(noteObject, true);
                    // The note's height above the measure is expressed in score units by dividing
                    // by the score scale. For example, a note at y 3.0 over a measure at y 1.0
                    // with scale 0.5 gives 4.0.
                    float percentageY = (noteObject.transform.position.y - pointerHit.MeasureObj.transform.position.y) / sheetActions.scoreObject.transform.localScale.y;
                    FiguresInstantiator.placeLinesBehindNotes(noteObject, percentageY, sheetActions.scoreObject.SheetConfig, sheetActions.scoreObject.DynamicValuesConfig);
                }
                // The lines behind each note come from a shared pool; entries that
                // placeLinesBehindNotes did not reuse this pass are deactivated.
                ScorePools.LinesBehind.DeactivateUnusedObjects();
            }
            else {
                foreach (var noteObject in draggedNoteGroup.NoteObjects) {
                    SetLinesBehindState(noteObject, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the pitch appears, disappears or changes, or when the skin type changed.
    /// It returns false only when the pitches are both null or equal and the skin type is the same.
    /// </summary>
    bool ShouldSkinDraggedNotes(Pitch currentPitch, Pitch targetPitch) {
        if (currentPitch == null && targetPitch != null) {
            return true;
        }
        if (currentPitch != null) {
            if (targetPitch == null || !currentPitch.Equals(targetPitch)) {
                return true;
            }
        }
        if (lastSkinType != sheetActions.scoreObject.DynamicValuesConfig.SkinType) {
            return true;
        }
        return false;
    }

    void SetLinesBehindState(NoteObject noteObj, bool state) {
        if (noteObj.LinesBehind != null) {
            for (int i = 0; i < noteObj.LinesBehind.Count; i++) {
                noteObj.LinesBehind[i].gameObject.SetActive(state);
            }
        }
    }


    void InsertDraggedNotes(DraggableMenuNoteGroup dragNote, PointerHitData pointerHit, MeasureHoverData hoverData) {
        MeasureObject measureObject = pointerHit.MeasureObj;
        // This is the existing note under the hover point. It decides between adding to a chord
        // and replacing by time.
        NoteObject noteObject = measureObject.NoteObjects[hoverData.NoteIndexInMeasure];

        GlobalNoteIndex globalNoteIndex = new GlobalNoteIndex(measureObject.StaffIndexInScore, measureObject.MeasureIndex, hoverData.NoteIndexInMeasure);

        // The notes are taken straight from the dragged figure's note objects, and each non-rest
        // one gets its own copy of the hover pitch.
        List<Note> notesInGroup = new List<Note>(dragNote.NoteObjects.Map(n => n.Note));
        KeySignature keySignature = measureObject.Measure.KeySignature;

        foreach (Note note in notesInGroup) {
            if (note.IsRest) { continue; }

            note.Pitch = new Pitch(hoverData.Pitch);
            // A step in the key signature gets the key's accidental: +1 when Fifths is positive
            // (sharp keys) and -1 otherwise. For example, with Fifths -3 an affected step gets
            // Alter -1.
            if (keySignature.AffectsStep(note.Pitch.Step)) {
                note.Pitch.Alter = (keySignature.Fifths > 0) ? 1 : -1;
            }
        }
            
        // The chord path needs all of these: a non-rhythmic sheet, a drop not over snapping space,
        // a single dragged note, neither note a rest, and matching length types. Anything else
        // falls back to replacing notes at the hover time.
        if (!ScoreSettings.Active.UseRhythmicSheet && !hoverData.IsOverSnappingSpace && notesInGroup.Count == 1 && !noteObject.Note.IsRest && !notesInGroup[0].IsRest && noteObject.Note.Length.Type == notesInGroup[0].Length.Type) {
            Note theNote = new Note(notesInGroup[0]);
            // The added chord note takes the target's exact length, so the chord stays a single
            // duration.
            if (theNote.Length.Value != noteObject.Note.Length.Value) {
                theNote.Length = new Length(noteObject.Note.Length);
            }

            Note otherNote;
            // An existing chord is copied; a single note is first turned into a chord, and the
            // dragged note is then added to it.
            if (noteObject.Note.IsChord) {
                otherNote = new Note(noteObject.Note);
            }
            else {
                otherNote = Note.CreateChordedNote(noteObject.Note);
            }

            otherNote.AddToChord(theNote);

            SheetStaticMethods.SingleReplaceAt(
                                            sheetActions.scoreObject, 
                                            sheetActions.selections, 
                                            globalNoteIndex, 
                                            new List<Note>() { otherNote }, 
                                            true); 

            // The cursor is set to the chord's position, not to an index reported by the score
            // changes.
            NoteIndex selectedNoteIndex = new NoteIndex(measureObject.MeasureIndex, hoverData.NoteIndexInMeasure);
            int staffIndex = measureObject.StaffIndexInScore;
            sheetActions.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(staffIndex, selectedNoteIndex),
                                                new GlobalNoteIndex(staffIndex, selectedNoteIndex));
            // play the chord
            sheetActions.sheetPlayer.PlayNote(otherNote, measureObject.StaffIndexInScore);
        }
        else {
            // Clearing changes first makes the change lists read below, and the ones discarded on
            // failure, cover only this insertion.
            sheetActions.scoreObject.Score.ClearChanges();
            int staffIndex = measureObject.StaffIndexInScore;

            try {
                // One zero-filled offset array entry is passed per inserted note. Notes that run
                // past the measure overflow into the following measures.
                sheetActions.scoreObject.Score.ReplaceAtTimeWithOverflow(
                    staffIndex,
                    measureObject.MeasureIndex,
                    hoverData.TimeToInsertNote,
                    notesInGroup,
                    new float[notesInGroup.Count]);
            }
            catch (NoteTooShortException ex) {
                // discard changes and restore selection
                UndoSystem.DiscardChanges(sheetActions.scoreObject.Score, sheetActions.scoreObject.Score.CalculateMeasureChanges());
                // After discarding, the note objects are relinked to the restored score, and the
                // method returns without moving the cursor or playing.
                sheetActions.scoreObject.RestoreNoteReferences();

                NotificationSystem.Notify(ex.exceptionString, NotificationType.Error, 5.0f);

                return;
            }

            SheetStaticMethods.FinishReplaceAt(
                                            sheetActions.scoreObject, 
                                            sheetActions.selections, 
                                            sheetActions.scoreObject.Score.CalculateLegacyChangedNoteIndexes(), 
                                            true);

            // The cursor goes to the first note index this staff reports as changed, which is the
            // first inserted note.
            NoteIndex selectedNoteIndex = sheetActions.scoreObject.Score.AllStaves[staffIndex].Changes.LegacyChangedNoteIndexes[0];
            sheetActions.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(staffIndex, selectedNoteIndex),
                                                new GlobalNoteIndex(staffIndex, selectedNoteIndex));
            sheetActions.sheetPlayer.PlayNote(notesInGroup[0], staffIndex);
        }
    }


    void CalcHoverData_DraggableDecorator(State thisState, DraggableMenuDecorator dragDecorator, out Vector3 draggedFigurePosition, out PointerHitData pointerHit, out MeasureHoverData hoverData) {
        // Decorators follow the pointer itself with no drag offset. Passing null makes the hit
        // calculation use the pointer position.
        pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, sheetActions.tempPointerHit);
        draggedFigurePosition = pointerHit.WorldPosition;

        hoverData = null;

        Vector3 scale = sheetActions.scoreObject.transform.localScale;
        
        MeasureObject measureObject = pointerHit.MeasureObj;
        if (measureObject != null && !pointerHit.IsOverUI) {
            // The dot flag changes how the measure resolves the hover target.
            hoverData = measureObject.CalculateHoverData_Decorator(pointerHit.WorldPosition, dragDecorator.Type == DecoratorType.Dot, sheetActions.tempHoverData);

            draggedFigurePosition = hoverData.WorldPosition;
            
            if (dragDecorator.Alter != null) {
                // Accidentals sit 20 units left of the note at score scale; a flat also sits 18
                // units higher.
                draggedFigurePosition.x -= 20 * scale.x;

                if (dragDecorator.Type == DecoratorType.Flat) {
                    draggedFigurePosition.y += 18 * scale.y;
                }               
            }
            else if (dragDecorator.Type == DecoratorType.Dot) {
                // The dot offset depends on whether the hovered note is a chord, and within a
                // chord on which member is hovered.
                NoteObject noteObject = measureObject.NoteObjects[hoverData.NoteIndexInMeasure];
                if (noteObject.IsChord) {
                    float dotOffsetForBaseNotes, dotOffsetForMovedNotes;
                    FiguresInstantiator.CalculateValuesForDotOffsetX(noteObject, sheetActions.scoreObject.SheetConfig, ScoreSettings.Active.UseRhythmicSheet, out dotOffsetForBaseNotes, out dotOffsetForMovedNotes);
                    NoteObject currentWichDraggedNoteIsOn = noteObject.ChordNoteObjects[hoverData.IndexInChord];
                    Vector3 lossyScale = currentWichDraggedNoteIsOn.transform.lossyScale;
                    // Chord members shifted sideways (non-zero local x) use the moved-note offset,
                    // and the others use the base offset; both are scaled and then nudged 0.1
                    // right.
                    draggedFigurePosition.x += (((currentWichDraggedNoteIsOn.transform.localPosition.x != 0f) ? dotOffsetForMovedNotes : dotOffsetForBaseNotes) * lossyScale.x + 0.1f);
                    // This asks for the dot y offset of the hovered chord member only, scaled by
                    // that member's world scale.
                    draggedFigurePosition.y += FiguresInstantiator.CalculateAndSetChordNotesDotsPositions(noteObject, sheetActions.scoreObject.SheetConfig, ScoreSettings.Active.UseRhythmicSheet, true, hoverData.IndexInChord) * lossyScale.y;
                }
                else {
                    // A single note uses the configured dot offset scaled by the note's world
                    // scale, plus the same 0.1 nudge.
                    draggedFigurePosition.x += noteObject.transform.lossyScale.x * sheetActions.scoreObject.SheetConfig.DotObjectOffsetX + 0.1f;
                    draggedFigurePosition.y += FiguresInstantiator.CalculateNoteDotPositionY(noteObject, sheetActions.scoreObject.SheetConfig, false) * (scale.y * noteObject.transform.localScale.y);
                }
            }
            else if ((dragDecorator.Type == DecoratorType.Tie || dragDecorator.Type == DecoratorType.Slur) && (!measureObject.NoteObjects[hoverData.NoteIndexInMeasure].Note.IsRest)) {
                // Ties and slurs over a non-rest are shown 40 units right and 25 units down at
                // score scale. For example, scale 0.01 moves the figure by 0.4 and -0.25.
                draggedFigurePosition.x += 40 * scale.x;
                draggedFigurePosition.y -= 25 * scale.y;
            }
        }
    }

    void MoveDraggableDecorator(DraggableMenuDecorator dragDecorator, Vector3 draggedFigurePosition) {
        if (!sheetActions.sheetOverlayCamera.enabled) {
            sheetActions.sheetOverlayCamera.enabled = true;
        }
        
        // Decorator skins do not depend on pitch, so only a change of skin type triggers a reskin.
        if (ShouldSkinDraggedDecorator()) { 
            DynamicValuesConfig dynamicValuesConfig = sheetActions.scoreObject.DynamicValuesConfig;
            dragDecorator.Decorator.Skin(dynamicValuesConfig.Skinner);
            lastSkinType = dynamicValuesConfig.SkinType;
        }

        dragDecorator.transform.position = draggedFigurePosition;
    }
    
    bool ShouldSkinDraggedDecorator() {
        return lastSkinType != sheetActions.scoreObject.DynamicValuesConfig.SkinType;
    }

    State InsertDraggedDecoratorOrStartConnection(DraggableMenuDecorator dragDecorator, PointerHitData pointerHit, MeasureHoverData hoverData) {
        MeasureObject measureObject = pointerHit.MeasureObj;
        NoteObject noteObject = measureObject.NoteObjects[hoverData.NoteIndexInMeasure];
        Note note = noteObject.Note;

        // A tie or slur starts a two-step connection on a non-rest note. On a rest none of the
        // branches below are tried, and the method returns None with nothing changed.
        if (dragDecorator.Type == DecoratorType.Tie || dragDecorator.Type == DecoratorType.Slur) {
            if (!note.IsRest) {
                // Touch users get an extra hint about pressing Escape to cancel, added to the same
                // message.
                if (PointerInput.InputMode == InputMode.Mouse) {
                    NotificationSystem.NotifyPersistently(Language.Get("msg-applying-tie-slur"), 2);
                }
                else {
                    NotificationSystem.NotifyPersistently(Language.Get("msg-applying-tie-slur") + " " + Language.Get("msg-press-escape-to-cancel"), 2);
                }

                sheetActions.DraggingPreviewSetEnabled(false);

                // The connection is anchored on the hovered chord member, or on the note itself
                // when it is not a chord.
                NoteObject addConnectionNoteObject = !noteObject.IsChord ? noteObject : noteObject.ChordNoteObjects[hoverData.IndexInChord];

                NoteObject selectedNote = addConnectionNoteObject;
                // On a rhythmic sheet the highlight goes on the last chord member instead of the
                // hovered one.
                if (ScoreSettings.Active.UseRhythmicSheet && noteObject.IsChord) {
                    selectedNote = noteObject.ChordNoteObjects.Last();
                }

                sheetActions.selections.SelectNoteWithGeneralHighlightWhenAddingConnection(selectedNote);

                GlobalNoteIndex noteIndex = addConnectionNoteObject.NoteIndex;
                sheetActions.lastHoveredNoteIndexWhenAddingConnection = noteIndex;
                // The start and the last hovered note begin equal; the connection state updates
                // the hovered note as the pointer moves.
                sheetActions.noteIndexOfConnectionStartWhenAddingConnection = noteIndex; // start as the same note

                // Only the mouse shows a following figure, so only in that case is it hidden for
                // the connection step.
                if (PointerInput.InputMode == InputMode.Mouse) {
                    (sheetActions.figureLibraryActions.FigureToDrag ?? sheetActions.figureLibraryActions.FigureToInsert).gameObject.SetActive(false);
                }

                return State.DraggingConnection;
            }            
        }
        else if (dragDecorator.Alter != null && !note.IsRest) { // alter is always sharp or flat
            sheetActions.scoreObject.Score.ClearChanges();
            int staffIndex = noteObject.NoteIndex.StaffIndexInScore;
            
            try {
                List<NoteIndex> changedNoteIndexes = sheetActions.scoreObject.Score.AllStaves[staffIndex].AddAccidentalToNote(
                    new NoteIndex(pointerHit.MeasureObj.MeasureIndex, hoverData.NoteIndexInMeasure, hoverData.IndexInChord), 
                    dragDecorator.Alter.Value);

                // An empty result means the accidental changed nothing, and no redraw is done.
                if (changedNoteIndexes.Count > 0) {
                    // FinishReplaceAt takes one change list per staff, so every other staff gets
                    // an empty list and only this staff is rebuilt.
                    var indexes = new List<List<NoteIndex>>();
                    for (int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++) {
                        if (i == staffIndex) {
                            indexes.Add(changedNoteIndexes);
                        }
                        else {
                            indexes.Add(new List<NoteIndex>());
                        }
                    }

                    SheetStaticMethods.FinishReplaceAt(
                                                    sheetActions.scoreObject, 
                                                    sheetActions.selections, 
                                                    indexes, 
                                                    true);

                    // play note already implemented in FinishReplaceAt
                }
            }
            catch (NoteTooShortException ex) {
                // discard changes - no need to restore selection because it wasn't changed at all
                UndoSystem.DiscardChanges(sheetActions.scoreObject.Score, sheetActions.scoreObject.Score.CalculateMeasureChanges());
                sheetActions.scoreObject.RestoreNoteReferences(); // just in case
                
                NotificationSystem.Notify(ex.exceptionString, NotificationType.Error, 5.0f);
            }
        }
        else if (dragDecorator.Type == DecoratorType.Dot && !note.Length.IsDotted) {    // cant make already dotted notes further dotted - their order of ordered by their length (based on longest possible length)
            sheetActions.scoreObject.Score.ClearChanges();
            int staffIndex = noteObject.NoteIndex.StaffIndexInScore;

            Note newNote = new Note(note);
            // Dotting multiplies the length by 1.5; a length value of 1 becomes 1.5. The note is
            // replaced at its own start time, so any extra length overflows forward.
            newNote.SetLength(note.Length.Value * 1.5f);
            List<Note> replaceAtNotes = new List<Note>() { newNote };

            float timeOfInsertedNote = measureObject.Measure.CalculateTimeOfNoteAt(hoverData.NoteIndexInMeasure);

            try {
                sheetActions.scoreObject.Score.ReplaceAtTimeWithOverflow(
                    staffIndex,
                    measureObject.MeasureIndex,
                    timeOfInsertedNote,
                    replaceAtNotes,
                    new float[replaceAtNotes.Count]);
            }
            catch (NoteTooShortException ex) {
                // discard changes - no need to restore selection because it wasn't changed at all
                UndoSystem.DiscardChanges(sheetActions.scoreObject.Score, sheetActions.scoreObject.Score.CalculateMeasureChanges());
                sheetActions.scoreObject.RestoreNoteReferences();

                NotificationSystem.Notify(ex.exceptionString, NotificationType.Error, 5.0f);

                return State.None;
            }

            SheetStaticMethods.FinishReplaceAt(
                                            sheetActions.scoreObject, 
                                            sheetActions.selections, 
                                            sheetActions.scoreObject.Score.CalculateLegacyChangedNoteIndexes(), 
                                            true);

            NoteIndex selectedNoteIndex = new NoteIndex(measureObject.MeasureIndex, hoverData.NoteIndexInMeasure);
            // The ReportNotes option is passed here, unlike the note insert, when the cursor moves
            // onto the dotted note.
            sheetActions.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(staffIndex, selectedNoteIndex),
                                                new GlobalNoteIndex(staffIndex, selectedNoteIndex),
                                                null,
                                                BehaviourOptions.None,
                                                SelectionRectOptions.ReportNotes);
            sheetActions.sheetPlayer.PlayNote(replaceAtNotes[0], staffIndex);
        }

        // Reached after an accidental, a tie or slur on a rest, an already dotted note, or any
        // decorator type that matches no branch.
        return State.None;
    }
}
