using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SelectionsController : MonoBehaviour {
    // prefab references
    [SerializeField] private ScoreObject scoreObject;

    // DraggableMenuFigure for menu notes, otherwise Selections for scoreobject notes
    public DraggableMenuFigure MenuFigure { get; private set; }
    public ScoreSelections Selections;

    public IEnumerable<DecoratorObject> Decorators {
        get { return decorators.Keys; }
    }

    public int NSelectedDecorators {
        get { return decorators.Count; }
    }

    // note highlights are created when selected and destroyed when deselected
    // as a result we need to store their references
    private List<SpriteRenderer> noteHighlights = new List<SpriteRenderer>();

    private Dictionary<DecoratorObject, GeneralHighlightObject> decorators =
        new Dictionary<DecoratorObject, GeneralHighlightObject>();
    private Dictionary<NoteObject, GeneralHighlightObject> notesOnChords =
        new Dictionary<NoteObject, GeneralHighlightObject>();

    private Color noteHighlightColor;
    private Color measureHighlightColor;

    // the actual note on which the mouse is hovering, not only through clicks
    private GlobalNoteIndex cursorNoteIndex;
    // the last note range selected as a result of the user's action
    private NoteRange lastSelectedRange;
    // the last note selected, when holding to select notes, this index
    // stays the same during the sweep, while the last selected
    // note index alters and the range changes
    private GlobalNoteIndex selectionPivotNoteIndex;

    private List<SpriteRenderer> temporaryNoteHighlights = new List<SpriteRenderer>();

    private const float tiesSlursHighlightsScale = 1.0f;
    private const float otherDecoratorsHighlightsScale = 1.2f;

    private ObjectPool<SpriteRenderer> noteHighlightPool;
    private ObjectPool<GeneralHighlightObject> generalHighlightPool;

    private Image selectedMenuNoteHighlight;
    private Transform selectionCursor;

    private Sequence noteTemporaryHighlightSequence;
    private Sequence measureTemporaryHighlightSequence;
    private const float highlightFadeTime = 0.3f;
    private const float highlightPauseTime = 0.3f;

    private GeneralHighlightObject highlightOfNoteWhenAddingConnection;

    void Start() {
        // load cursor
        var cursorGameObject = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Cursor Prefab");
        selectionCursor = Instantiate(cursorGameObject).transform;
        // don't base this value on ScorePrefabs.InverseScoreScaleFactor,
        // that's used for the highlights
        selectionCursor.localScale = new Vector3(
            scoreObject.SheetConfig.NoteScale * 4f * scoreObject.transform.localScale.x,
            scoreObject.SheetConfig.HeightOfLinesSection * scoreObject.transform.localScale.y,
            1
        );
        selectionCursor.gameObject.SetActive(false);
        scoreObject.DynamicValuesConfig.Skinner.LoadCursor(selectionCursor.GetComponent<SpriteRenderer>());

        // load menu note highlight
        var prefabObject = Resources.Load<Image>("Sheet/Note Prefabs/Menu Note Highlight");
        selectedMenuNoteHighlight = Instantiate(prefabObject);

        generalHighlightPool = new ObjectPool<GeneralHighlightObject>(
            () => Instantiate(ScorePrefabs.GeneralHighlight),
            obj => obj.gameObject.SetActive(true),
            obj => {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            },
            3
        );

        noteHighlightPool = new ObjectPool<SpriteRenderer>(
            () => Instantiate(ScorePrefabs.NoteHighlight).GetComponent<SpriteRenderer>(),
            obj => obj.gameObject.SetActive(true),
            obj => {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            },
            3 // amount created initially
        );

        noteHighlightColor = ScorePrefabs.NoteHighlight.GetComponent<SpriteRenderer>().color;
        measureHighlightColor = ScorePrefabs.MeasureHighlight.GetComponent<SpriteRenderer>().color;

        ClearMouseAndKeyboardSelections();
    }


    #region Changing Mouse And Keyboard Cursor Id

    // the cursor is where the mouse is hovering and where the selection starts on drags
    public void ChangeCursorNoteIndex(
            GlobalNoteIndex? cursorIndex = null, 
            GlobalNoteIndex? selectionPivot = null,
            NoteRange selectedRange = null,
            BehaviourOptions behaviourOptions = BehaviourOptions.None,
            SelectionRectOptions selectionRectOptions = SelectionRectOptions.None,
            CursorOptions cursorOptions = CursorOptions.None) {

        // if a new cursor index is given, change it
        // if a new range has been selected, use it as the 
        // selection pivot, otherwise use the cursor
        // or if the cursor isn't null, either
        if (cursorIndex != null) {
            GlobalNoteIndex index = cursorIndex.Value;
            // A hidden staff cannot hold the cursor, so the cursor falls back to the first note of
            // the first visible staff.
            if (!scoreObject.Score.IsStaffVisible(index.StaffIndexInScore))
                index = new GlobalNoteIndex(scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0, -1);
            SetCursorNoteIndex(index, dontMoveCursor: (cursorOptions & CursorOptions.DontMove) != 0,
                    doForceVisible: (cursorOptions & CursorOptions.ForceVisible) != 0);
        }
        if (selectionPivot != null) {
            GlobalNoteIndex index = selectionPivot.Value;
            if (!scoreObject.Score.IsStaffVisible(index.StaffIndexInScore))
                index = new GlobalNoteIndex(scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0, -1);
            selectionPivotNoteIndex = index;
        } else if ((behaviourOptions & BehaviourOptions.KeepPivot) == 0)
            selectionPivotNoteIndex = cursorIndex ?? new GlobalNoteIndex(scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0, -1);

        if (selectedRange != null)
            lastSelectedRange = selectedRange;
        else if ((behaviourOptions & BehaviourOptions.KeepRange) == 0)
            lastSelectedRange = null;

        // if the cursor moves or if force report make sure action window is triggered
        if ((selectionRectOptions & SelectionRectOptions.ReportNotes) != 0 || (selectionRectOptions & SelectionRectOptions.ReportMeasures) != 0)
            ReportSelectionRectChanged(
                usedKeyboard: (selectionRectOptions & SelectionRectOptions.UsedKeyboard) != 0,
                reportForMeasures: (selectionRectOptions & SelectionRectOptions.ReportMeasures) != 0,
                forceReport: (selectionRectOptions & SelectionRectOptions.Force) != 0
            );
    }

    public void ResetLastSelectedRange() {
        lastSelectedRange = null;
    }

    #endregion

    #region Getters

    public GlobalNoteIndex GetCursorNoteIndex() { return cursorNoteIndex; }
    public NoteRange GetLastSelectedRange() { return lastSelectedRange; }

    #endregion

    #region Cursor And Selections Move Between Lines

    // moves cursor and selections on the score to the next stave up/down, included in the ScoreObject;
    // without expandSelections the other selections are cleared, and with keepSelectionPivot the
    // notes from the pivot to the new cursor are selected
    public void MoveCursorAndSelectionsBetweenStaves(bool moveUp, bool expandSelections, bool keepSelectionPivot) {
        List<int> indexesForVisibleStaves = new List<int>();

        int staffOffset = 0;
        foreach (Part part in scoreObject.Score.Parts) {
            if (part.IsVisible)
                for (int staffIndexInPart = 0; staffIndexInPart < part.Staves.Count; staffIndexInPart++)
                    indexesForVisibleStaves.Add(staffOffset + staffIndexInPart);
            staffOffset += part.Staves.Count;
        }

        // Throws when no part is visible, because the list is then empty.
        int visibleStaffTopIndex = indexesForVisibleStaves[0];
        int visibleStaffBottomIndex = indexesForVisibleStaves[indexesForVisibleStaves.Count - 1];

        // if the consequences apply, perform the move
        if (moveUp && cursorNoteIndex.StaffIndexInScore != visibleStaffTopIndex || !moveUp && cursorNoteIndex.StaffIndexInScore != visibleStaffBottomIndex) {
            
            // deselect previous measure and notes unless the selections are expanded
            if (!expandSelections) DeselectAllNotes();

            // if moveUp, hops up a staff, otherwise down
            // the auto copy in the top-bottom direction
            // calculate the fraction of the measure the cursor has passed, and apply it in reverse to the new staff
            int hopsUpOneStaff = moveUp ? -1 : 1;
            int indexInVisibleStaves = indexesForVisibleStaves.FindIndex(e => e == cursorNoteIndex.StaffIndexInScore);
            // Steps through the visible staves only, so hidden parts are skipped. This relies on
            // the cursor's staff being visible, because FindIndex returns -1 otherwise.
            int newStaffIndexInScore = indexesForVisibleStaves[indexInVisibleStaves + hopsUpOneStaff];

            float cursorMeasureAlignmentTime = scoreObject.Score.AllStaves[cursorNoteIndex.StaffIndexInScore]
                .Measures[cursorNoteIndex.MeasureIndex].CalculateTimeOfNoteAt(cursorNoteIndex.NoteIndexInMeasure);

            Measure newMeasure = scoreObject.Score.AllStaves[newStaffIndexInScore]
                .Measures[cursorNoteIndex.MeasureIndex];

            // align the cursor
            float tempTimeCounter = 0f;
            int newMeasureNoteAligmentIndex = 0;
            // Picks the note that starts at the cursor's time in the new staff, or the one that
            // sounds over it. Falls back to the last note when the time lies past every note
            // start.
            for (int i = 0; i < newMeasure.Notes.Count; i++) {
                if (tempTimeCounter >= cursorMeasureAlignmentTime) {
                    // An exact float match chooses this note. Otherwise the note before it is the
                    // one that covers the time.
                    if (tempTimeCounter == cursorMeasureAlignmentTime) {
                        newMeasureNoteAligmentIndex = i;
                        break;
                    } else {
                        newMeasureNoteAligmentIndex = i - 1;
                        break;
                    }
                }
                if (i == newMeasure.Notes.Count - 1)
                    newMeasureNoteAligmentIndex = i;
                tempTimeCounter += newMeasure.Notes[i].Length.Value;
            }


            GlobalNoteIndex newCursorNoteIndex = new GlobalNoteIndex(
                newStaffIndexInScore,
                cursorNoteIndex.MeasureIndex,
                newMeasureNoteAligmentIndex
            );

            // select the new note range
            if (keepSelectionPivot)
                SelectSuperRange(selectionPivotNoteIndex, newCursorNoteIndex);

            var behaviourOptions = BehaviourOptions.None;
            // After clearing other selections the pivot and range are kept, so a later
            // shift-extend still starts from them.
            if (!expandSelections) behaviourOptions = BehaviourOptions.KeepPivotAndRange;

            ChangeCursorNoteIndex(
                cursorIndex: newCursorNoteIndex,
                behaviourOptions: behaviourOptions,
                selectionRectOptions: SelectionRectOptions.ReportNotes | SelectionRectOptions.UsedKeyboard | SelectionRectOptions.Force,
                cursorOptions: CursorOptions.ForceVisible
            );

        }

        // Runs even when no move happened, so the highlights are redrawn either way.
        VisuallySelectNotes();
    }

    #endregion

    #region Selections

    /// if no selections have been made, returns the current cursor index
    public GlobalNoteIndex GetSelectionPivotNoteIndex(GlobalNoteIndex? otherNoteIndex_maybe = null) {
        if (lastSelectedRange != null) {
            // in the case where no measure is selected and the cursor is set as the region expansion index
            // and you're sweeping to the first note of the measure (before the last selected file)
            // the selection pivot really needs to be the last note of the measure, not the first
            var firstNoteIndex = new GlobalNoteIndex(
                      lastSelectedRange.StaffIndexInScore,
                      lastSelectedRange.First
                  );
            GlobalNoteIndex otherNoteIndex;
            if (otherNoteIndex_maybe != null)
                otherNoteIndex = otherNoteIndex_maybe.Value;
            else
                otherNoteIndex = cursorNoteIndex;

            // The pivot is the range end farthest from the other index, so dragging backwards past
            // the start keeps the range's last note fixed.
            if (otherNoteIndex.MeasureIndex > firstNoteIndex.MeasureIndex)
                selectionPivotNoteIndex = firstNoteIndex;
            else if (otherNoteIndex.MeasureIndex < firstNoteIndex.MeasureIndex)
                selectionPivotNoteIndex = new GlobalNoteIndex(
                      lastSelectedRange.StaffIndexInScore,
                      lastSelectedRange.Last
                  );
            else if (otherNoteIndex.NoteIndexInMeasure < firstNoteIndex.NoteIndexInMeasure)
                selectionPivotNoteIndex = new GlobalNoteIndex(
                      lastSelectedRange.StaffIndexInScore,
                      lastSelectedRange.Last
                  );
            else
                selectionPivotNoteIndex = firstNoteIndex;
        }
        return selectionPivotNoteIndex;
    }

    private void SetCursorNoteIndex(GlobalNoteIndex value, bool dontMoveCursor = false, bool doForceVisible = false) {
        cursorNoteIndex = value;

        // update the cursor's object position
        if (!dontMoveCursor) {
            // show the cursor only if a measure has been selected
            // or if force visible == true
            if (!doForceVisible)
                selectionCursor.gameObject.SetActive(Selections.NumOfSelectedMeasures() > 0);
            else
                selectionCursor.gameObject.SetActive(true);
            MeasureObject correspondingMeasure = null;
            NoteObject correspondingNote;
            // Rethrows with the index and the measure and note counts, so an index out of range
            // can be traced.
            try {
                correspondingMeasure = scoreObject[value.StaffIndexInScore, value.MeasureIndex];
                correspondingNote = correspondingMeasure.NoteObjects[value.NoteIndexInMeasure];
            } catch (Exception e) {
                throw new Exception(string.Format(
                    "[note index: ({0}), nMeasures: {1}, nNotesInMeasure: {2}]\n",
                        value, scoreObject[value.StaffIndexInScore].MeasureObjects.Count, correspondingMeasure?.NoteObjects.Count
                    ), e
                );
            }
            
            // The cursor takes the note's x position and the measure's y position, so it spans the
            // staff's line section.
            selectionCursor.position = new Vector3(
                correspondingNote.transform.position.x,
                correspondingMeasure.transform.position.y);
        }
    }

    // report to the action window that the selection rect has changed
    private void ReportSelectionRectChanged(bool usedKeyboard = false, bool reportForMeasures = false, bool forceReport = false) {
        // stop measuring if there are no selections
        if (Selections.NumOfSelectedMeasures() == 0 && !forceReport)
            return;

        // find where the notes selection rect is and report to sheet actions
        float minx = float.MaxValue, miny = float.MaxValue;
        float maxx = float.MinValue, maxy = float.MinValue;
        if (reportForMeasures) {
            foreach (StaffObject staff in scoreObject.StaffObjects) {
                foreach (var measureObj in staff.MeasureObjects) {
                    if (measureObj.Highlight.enabled) {
                        var bounds = measureObj.Highlight.bounds;
                        if (bounds.min.x < minx)
                            minx = bounds.min.x;
                        if (bounds.min.y < miny)
                            miny = bounds.min.y;
                        if (bounds.max.x > maxx)
                            maxx = bounds.max.x;
                        if (bounds.max.y > maxy)
                            maxy = bounds.max.y;
                    }
                }
            }
        } else {
            foreach (var highlight in noteHighlights) {
                var bounds = highlight.bounds;
                if (bounds.min.x < minx)
                    minx = bounds.min.x;
                if (bounds.min.y < miny)
                    miny = bounds.min.y;
                if (bounds.max.x > maxx)
                    maxx = bounds.max.x;
                if (bounds.max.y > maxy)
                    maxy = bounds.max.y;
            }
        }

        Events.Raise<CursorPositionChangedEvent>(new CursorPositionChangedEvent {
            Cursor = selectionCursor,
            SelectionRect = new Rect(
                minx, miny,
                maxx - minx, maxy - miny
            ),
            IsKeyboard = usedKeyboard
        });
    }

    public bool SelectMenuNote(DraggableMenuFigure draggableFigure) {
        // Returns false when this figure is already selected, so callers can tell nothing changed.
        if (MenuFigure == draggableFigure)
            return false;

        // select the note visually
        selectedMenuNoteHighlight.enabled = true;
        // The highlight is placed first among the figure's children, so it draws behind the
        // figure.
        selectedMenuNoteHighlight.transform.SetParent(draggableFigure.transform, false);
        selectedMenuNoteHighlight.transform.SetAsFirstSibling();

        LayoutElement layout = draggableFigure.GetComponent<LayoutElement>();
        selectedMenuNoteHighlight.rectTransform.sizeDelta = new Vector2(layout.minWidth, layout.minHeight);

        MenuFigure = draggableFigure;

        return true;
    }

    public bool DeselectMenuNote() {
        if (MenuFigure == null)
            return false;
        
        // deselect visually
        selectedMenuNoteHighlight.enabled = false;

        MenuFigure = null;

        return true;
    }

    // select the notes, as a result of adding new notes, so check if there its
    // parent container need to resize
    public void ReselectNotesAndMeasures() {
        VisuallySelectNotes();
    }

    public void SelectNote(GlobalNoteIndex noteIndex, bool deselectOthers = false) {
        if (deselectOthers) DeselectAllNotes();

        Selections.SelectNote(scoreObject.Score, noteIndex);

        // select the notes
        VisuallySelectNotes();
    }

    // a list of note *indexes* organised by staves
    public void SelectNotes(List<List<NoteIndex>> noteIndexesForEachStaff, bool deselectOthers = false) {
        if (deselectOthers)
            DeselectAllNotes();

        for (int staffIndex = 0; staffIndex < noteIndexesForEachStaff.Count; staffIndex++) {
            // The outer list is indexed by staff in the score, and hidden staves are skipped.
            if (!scoreObject.Score.IsStaffVisible(staffIndex)) continue;
            foreach (var noteIndex in noteIndexesForEachStaff[staffIndex]) {
                Selections.SelectNote(
                    scoreObject.Score,
                    new GlobalNoteIndex(staffIndex, noteIndex)
                );
            }
        }

        // select the notes
        VisuallySelectNotes();
    }

    public void SelectSuperRange(
        GlobalNoteIndex lastSelectedNoteIndex,
        GlobalNoteIndex selectedNoteIndex,
        bool deselectOthers = false
    ) {
        if (deselectOthers)
            DeselectAllNotes();

        var allStavesSelections = scoreObject.Score;

        Measure lastSelectedMeasure = allStavesSelections.AllStaves[lastSelectedNoteIndex.StaffIndexInScore]
            .Measures[lastSelectedNoteIndex.MeasureIndex];
        Measure selectedMeasure = allStavesSelections.AllStaves[selectedNoteIndex.StaffIndexInScore]
            .Measures[selectedNoteIndex.MeasureIndex];

        float lastSelectedNoteTime = lastSelectedMeasure.CalculateTimeOfNoteAt(
            lastSelectedNoteIndex.NoteIndexInMeasure);
        float newSelectedNoteTime = selectedMeasure.CalculateTimeOfNoteAt(
            selectedNoteIndex.NoteIndexInMeasure);

        GlobalNoteIndex starterIndex;
        GlobalNoteIndex enderIndex;
        float starterTime;
        float enderTime;

        // Orders the two ends by measure first and then by time within the measure, so the time
        // comparison works across staves whose note indexes differ.
        if (lastSelectedNoteIndex.MeasureIndex < selectedNoteIndex.MeasureIndex
                || lastSelectedNoteIndex.MeasureIndex == selectedNoteIndex.MeasureIndex &&
                lastSelectedNoteTime <= newSelectedNoteTime) {

            starterIndex = lastSelectedNoteIndex;
            enderIndex = selectedNoteIndex;

            starterTime = lastSelectedNoteTime;
            // The end time includes the length of the end note, so that note's whole duration
            // falls inside the range.
            enderTime = newSelectedNoteTime + selectedMeasure.Notes[selectedNoteIndex.NoteIndexInMeasure].Length.Value;
            
        } else {

            starterIndex = selectedNoteIndex;
            enderIndex = lastSelectedNoteIndex;

            starterTime = newSelectedNoteTime;
            enderTime = lastSelectedNoteTime + lastSelectedMeasure.Notes[lastSelectedNoteIndex.NoteIndexInMeasure].Length.Value;

        }

        int minStaffIndex = Mathf.Min(starterIndex.StaffIndexInScore, enderIndex.StaffIndexInScore);
        int maxStaffIndex = Mathf.Max(starterIndex.StaffIndexInScore, enderIndex.StaffIndexInScore);

        // Selections are captured before any change, so staves that gain selections during the
        // loop do not change which staves get skipped.
        var selectedNotesInStavesBeforeOperation = Selections.IterateSelectedNoteIndexes().ToListOfLists();

        // for each staff (not just the ones that receiving new selections)
        for (int i = 0; i < scoreObject.Score.AllStaves.Count; i++) {

            List<NoteIndex> selectedNoteIndexesInStaffBefore = selectedNotesInStavesBeforeOperation[i];

            // skip invisible staves, and staves without previous selections
            // that come before or after the staves we're expanding
            if ((selectedNoteIndexesInStaffBefore == null || selectedNoteIndexesInStaffBefore.Count <= 0) &&
                (i < minStaffIndex || i > maxStaffIndex) ||
                !scoreObject.Score.IsStaffVisible(i))
                continue;

            // for measure loop            
            for (int measureIndex = starterIndex.MeasureIndex; measureIndex <= enderIndex.MeasureIndex; measureIndex++) {
                var measure = allStavesSelections.AllStaves[i].Measures[measureIndex];

                GlobalNoteIndex newStarterIndex;
                GlobalNoteIndex newEnderIndex;

                // for unexpanded starter measure
                if (measureIndex == starterIndex.MeasureIndex) {
                    float tempTimeCounter = 0f;
                    int noteIndexInMeasure = 0;
                    // don't increment it after its been "selected" i.e. it is just before
                    // or equal to the starter time
                    for (; noteIndexInMeasure < measure.Notes.Count - 1; noteIndexInMeasure++) {
                        // Finds the first note that starts at or after starterTime, with an
                        // epsilon so float sums still match. It stops at the last note because
                        // that note is never tested.
                        if (tempTimeCounter >= starterTime - NoteIndex.COMPARE_EPSILON) // selected
                            break;
                        tempTimeCounter += measure.Notes[noteIndexInMeasure].Length.Value;
                    }

                    // When even the last note starts before starterTime, no note in this staff's
                    // measure is in range, so the measure is skipped.
                    if (tempTimeCounter < starterTime - NoteIndex.COMPARE_EPSILON) // unselected
                        continue; // skip it

                    newStarterIndex = new GlobalNoteIndex(i, measureIndex, noteIndexInMeasure);
                } else {
                    newStarterIndex = new GlobalNoteIndex(i, measureIndex, 0);
                }

                // for unexpanded ender measure
                if (measureIndex == enderIndex.MeasureIndex) {
                    float tempTimeCounter = 0f;
                    int noteIndexInMeasure = 0;
                    // increment it after its been selected i.e. it is just before the ender time
                    for (; noteIndexInMeasure < measure.Notes.Count - 1;) {
                        if (tempTimeCounter >= enderTime - NoteIndex.COMPARE_EPSILON) // unselected
                            break;
                        tempTimeCounter += measure.Notes[noteIndexInMeasure].Length.Value;
                        if (noteIndexInMeasure < measure.Notes.Count - 1) {
                            if (tempTimeCounter < enderTime - NoteIndex.COMPARE_EPSILON) { // selected
                                // go to the next note to "make it be selected" later in iteration
                                noteIndexInMeasure++;
                            }
                        }
                    }

                    newEnderIndex = new GlobalNoteIndex(i, measureIndex, noteIndexInMeasure);
                } else {
                    newEnderIndex = new GlobalNoteIndex(i, measureIndex, allStavesSelections.AllStaves[i].Measures[measureIndex].Notes.Count - 1);
                }

                int staffIndex = newEnderIndex.StaffIndexInScore;
                Staff staff = scoreObject.Score.AllStaves[staffIndex];
                foreach (NoteObject noteObj in IterateNoteObjectsBetween(newStarterIndex, newEnderIndex)) {
                    // Each note is selected on the staff that is being expanded, not on the staff
                    // of the original indexes.
                    Selections.AllStavesSelections[staffIndex].SelectNote(staff, noteObj.NoteIndex.NoteIndexStruct);
                }
            }
        }

        VisuallySelectNotes();
    }

    // selects notes that include the selection rect of indexes
    public void SelectRange(
        GlobalNoteIndex lastSelectedNoteIndex,
        GlobalNoteIndex selectedNoteIndex,
        bool deselectOthers = false
    ) {
        if (deselectOthers)
            DeselectAllNotes();

        // Only the staff of selectedNoteIndex gets selected, while the notes are taken from
        // lastSelectedNoteIndex's staff. Both are meant to be the same staff.
        int staffIndex = selectedNoteIndex.StaffIndexInScore;
        Staff staff = scoreObject.Score.AllStaves[staffIndex];
        foreach (NoteObject noteObj in IterateNoteObjectsBetween(lastSelectedNoteIndex, selectedNoteIndex)) {
            Selections.AllStavesSelections[staffIndex].SelectNote(staff, noteObj.NoteIndex.NoteIndexStruct);
        }

        VisuallySelectNotes();
    }

    public void SelectAllNotes() {
        DeselectAllNotes();
        DeselectAllDecorators();

        for (int staffIndex = 0; staffIndex < scoreObject.Score.AllStaves.Count; staffIndex++) {
            if (!scoreObject.Score.IsStaffVisible(staffIndex)) continue;
            Staff staff = scoreObject.Score.AllStaves[staffIndex];
            for (int measureIndex = 0; measureIndex < staff.Measures.Count; measureIndex++) {
                Selections.AllStavesSelections[staffIndex].SelectMeasure(staff, measureIndex);
                VisuallySelectMeasure(scoreObject[staffIndex, measureIndex]);
            }
        }

        VisuallySelectNotes();
    }

    public void DeselectRange(
        GlobalNoteIndex lastSelectedNoteIndex,
        GlobalNoteIndex selectedNoteIndex
    ) {
        foreach (NoteObject noteObj in IterateNoteObjectsBetween(lastSelectedNoteIndex, selectedNoteIndex)) {
            var measureResults = Selections.DeselectNote(scoreObject.Score, noteObj.NoteIndex);
            for (int staffIndex = 0; staffIndex < measureResults.Count; staffIndex++)
                foreach (NoteSelectionsChangeInStaff change in measureResults[staffIndex])
                    if (change.Result == NoteSelectionChangeResult.NoteAndMeasureDeselected) {
                        // interrupt temporary highlights
                        if (measureTemporaryHighlightSequence != null) {
                            measureTemporaryHighlightSequence.Complete();
                            measureTemporaryHighlightSequence = null;
                        }
                        VisuallyDeselectMeasure(scoreObject[staffIndex, change.NoteIndex.MeasureIndex]);
                    }
        }

        VisuallySelectNotes();
    }

    public void DeselectNote(GlobalNoteIndex noteIndex) {
        var measureResults = Selections.DeselectNote(scoreObject.Score, noteIndex);
        for (int staffIndex = 0; staffIndex < measureResults.Count; staffIndex++) {
            foreach (NoteSelectionsChangeInStaff change in measureResults[staffIndex])
                if (change.Result == NoteSelectionChangeResult.NoteAndMeasureDeselected)
                    VisuallyDeselectMeasure(scoreObject[staffIndex, change.NoteIndex.MeasureIndex]);
        }

        VisuallySelectNotes();
    }

    public void DeselectAllNotes() {
        foreach (StaffObject staff in scoreObject.StaffObjects) {
            // Turns off highlights for measure indexes taken from Selections. The range check
            // guards staves that have fewer measures.
            foreach (int indexOfSelectedMeasure in Selections.IterateSelectedMeasureIndexes()) {
                if (indexOfSelectedMeasure < staff.MeasureObjects.Count) {
                    MeasureObject measure = staff.MeasureObjects[indexOfSelectedMeasure];
                    if (measure != null) VisuallyDeselectMeasure(measure);
                }
            }
        }

        Selections.DeselectAll();

        // interrupt the temporary highlights
        if (measureTemporaryHighlightSequence != null) {
            measureTemporaryHighlightSequence.Complete();
            measureTemporaryHighlightSequence = null;
        }
        if (noteTemporaryHighlightSequence != null) {
            noteTemporaryHighlightSequence.Complete();
            noteTemporaryHighlightSequence = null;
        }

        // Puts the highlights back in their pools before clearing the lists, so the pooled objects
        // are not lost.
        foreach (var highlight in notesOnChords.Values) {
            if (highlight != null)
                generalHighlightPool.Add(highlight);
        }
        notesOnChords.Clear();

        foreach (SpriteRenderer highlight in noteHighlights)
            if (highlight != null)
                noteHighlightPool.Add(highlight);
        noteHighlights.Clear();

        selectionCursor.gameObject.SetActive(false);
    }

    // utility method to select a note with a highlight
    public void SelectNoteWithGeneralHighlightWhenAddingConnection(NoteObject noteObj) {
        // Takes one pooled highlight per call. A second call before deselecting drops the
        // reference to the first highlight.
        highlightOfNoteWhenAddingConnection = generalHighlightPool.Get();
        highlightOfNoteWhenAddingConnection.SetupHighlightNoteBody(noteObj);
        highlightOfNoteWhenAddingConnection.bodyRenderer.color = ScoreConsts.HIGHLIGHT_COLOR;
        highlightOfNoteWhenAddingConnection.BodyTransform.rotation = Quaternion.Euler(0, 0, 0);
        highlightOfNoteWhenAddingConnection.transform.SetParent(noteObj.transform, false);
    }
    public void DeselectNoteWithGeneralHighlightWhenAddingConnection() {
        // Restores the selection colour before returning the highlight to the pool, so its next
        // use does not show the connection colour.
        highlightOfNoteWhenAddingConnection.bodyRenderer.color = ScoreConsts.SELECTION_COLOR;
        generalHighlightPool.Add(highlightOfNoteWhenAddingConnection);
        highlightOfNoteWhenAddingConnection = null;
    }

    public void SelectMeasure(MeasureObject measureObj, bool deselectOthers = false) {
        if (deselectOthers) DeselectAllNotes();

        Selections.SelectMeasure(scoreObject.Score, measureObj.StaffIndexInScore, measureObj.MeasureIndex);

        // select the notes
        VisuallySelectNotes();
    }

    public void SelectMeasures(List<List<int>> measureIndexesForEachStaff) {
        for (int staffIndex = 0; staffIndex < measureIndexesForEachStaff.Count; staffIndex++) {
            if (!scoreObject.Score.IsStaffVisible(staffIndex)) continue;
            foreach (var measureIndex in measureIndexesForEachStaff[staffIndex]) {
                Selections.AllStavesSelections[staffIndex].SelectMeasure(
                    scoreObject.Score.AllStaves[staffIndex],
                    measureIndex
                );
                VisuallySelectMeasure(scoreObject[staffIndex, measureIndex]);
            }
        }

        // select the notes
        VisuallySelectNotes();
    }

    public void DeselectMeasure(MeasureObject measureObj) {
        // interrupt temporary highlights
        if (measureTemporaryHighlightSequence != null) {
            measureTemporaryHighlightSequence.Complete();
            measureTemporaryHighlightSequence = null;
        }

        var measureResults = Selections.DeselectMeasure(scoreObject.Score, measureObj.StaffIndexInScore, measureObj.MeasureIndex);
        for (int staffIndex = 0; staffIndex < measureResults.Count; staffIndex++) {
            foreach (MeasureSelectionsChangeInStaff change in measureResults[staffIndex])
                if (change.Result == MeasureSelectionChangeResult.MeasureDeselected)
                    VisuallyDeselectMeasure(scoreObject[staffIndex, change.MeasureIndex]);
        }

        VisuallySelectNotes();
    }

    public void SelectDecorator(DecoratorObject decoratorObj) {
        GeneralHighlightObject newHighlight = generalHighlightPool.Get();
        newHighlight.SetupHighlightDecorator(decoratorObj.gameObject);
        newHighlight.transform.SetParent(decoratorObj.transform, false);

        // Ties and circular slurs keep scale 1 so their highlight hugs the curve. Other decorators
        // use 1.2.
        if (decoratorObj.Type == DecoratorType.Tie || decoratorObj.Type == DecoratorType.Slur)
            // round highlights need to hug the skin - don't scale
            newHighlight.transform.GetChild(3).SetLocalScaleXY(1f, 1f); // child 3 is the Bounds object, extending skin's sprite
        else
            // other normal decorators need a larger decoration
            newHighlight.transform.GetChild(3).SetLocalScaleXY(otherDecoratorsHighlightsScale, otherDecoratorsHighlightsScale);

        // Add throws if the decorator is already selected.
        decorators.Add(decoratorObj, newHighlight);

    }

    public void DeselectDecorator(DecoratorObject decoratorObj) {
        DeselectDecoratorInternal(decoratorObj);
    }

    public bool DeselectDecoratorOfNote(NoteObject noteObj) {
        // Returning straight after removal avoids changing the dictionary while it is being
        // enumerated. Only the first matching decorator is deselected.
        foreach (var decorator in decorators.Keys) {
            if (decorator.NoteObject == noteObj) {
                DeselectDecoratorInternal(decorator);
                return true;
            }
        }
        return false;
    }

    public void DeselectAllDecorators() {
        foreach (var highlight in decorators.Values)
            if (highlight != null) generalHighlightPool.Add(highlight);
        decorators.Clear();
    }


    // are all the notes from the notes list selected
    public bool AreNotesSelected(List<NoteObject> noteObjList) {
        foreach (NoteObject noteObj in noteObjList) {
            if (!Selections.AllStavesSelections[noteObj.NoteIndex.StaffIndexInScore].IsNoteSelected(noteObj.NoteIndex.NoteIndexStruct)) {
                return false;
            }
        }
        return true;
    }

    public bool IsDecoratorSelected(DecoratorObject decoratorObj) {
        return decorators.ContainsKey(decoratorObj);
    }

    public bool AreDecoratorSelected() {
        return decorators.Count > 0;
    }

    // used when exiting selection mode first time or
    // swapping the score clef edit mode
    public void ClearSelections() {
        if (Selections == null)
            return;
        DeselectAllNotes();
        DeselectAllDecorators();
    }

    // does not destroy menu note highlight
    public void ClearMouseAndKeyboardSelections() {
        if (Selections == null)
            return;
        // The pivot and the cursor both start at the first note of the first visible staff.
        selectionPivotNoteIndex = scoreObject[scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0].NoteIndex;
        cursorNoteIndex = selectionPivotNoteIndex;
    }

    public void PlaceTemporaryHighlights(List<List<NoteIndex>> insertedNotesPerStaff) {
        // clear the pool first
        foreach (var highlight in noteHighlights)
            if (highlight != null) noteHighlightPool.AddWithoutDeactivating(highlight);
        noteHighlights.Clear();

        // add note highlights

        // for each staff in score
        for (int i = 0; i < insertedNotesPerStaff.Count; i++) {
            // skip invisible staves
            if (!scoreObject.Score.IsStaffVisible(i)) continue;

            // place a temporary highlight for each note group
            foreach (var measureGroup in ObjectGroupingUtils.IterateNoteGroups_SplitLines(insertedNotesPerStaff[i], scoreObject[i].MeasureObjects)) {
                SpriteRenderer highlight = noteHighlightPool.GetWithoutActivating();
                AdjustHighlight(highlight, scoreObject[i, measureGroup.First], scoreObject[i, measureGroup.Last]);
                temporaryNoteHighlights.Add(highlight);
            }
        }

        noteHighlightPool.DeactivateUnusedObjects();

        // perform the animation
        StartInsertModeHighlights(noteHighlightColor, temporaryNoteHighlights, ref noteTemporaryHighlightSequence, (sprite, state) => {
            if (!state)
                noteHighlightPool.Add(sprite);
        }, () => {
            noteTemporaryHighlightSequence = null;
            temporaryNoteHighlights.Clear();
        });

        // add measure highlights
        List<SpriteRenderer> temporaryMeasureHighlights = new List<SpriteRenderer>();
        // for each staff
        for (int i = 0; i < insertedNotesPerStaff.Count; i++) {
            // if there are no inserted notes, continue
            List<NoteIndex> insertedNotes = insertedNotesPerStaff[i];
            // The measure span runs from the first to the last inserted note's measure, which
            // assumes the notes are in order.
            if (insertedNotes.Count == 0) continue;

            // add highlights to the temporary list
            int first = insertedNotes[0].MeasureIndex;
            int last = insertedNotes.Last().MeasureIndex;
            for (int measureIndex = first; measureIndex <= last; measureIndex++)
                temporaryMeasureHighlights.Add(scoreObject[i, measureIndex].Highlight);
        }

        // perform the animation
        StartInsertModeHighlights(measureHighlightColor, temporaryMeasureHighlights, ref measureTemporaryHighlightSequence, (sprite, state) => {
            // When a measure flash ends, the measure highlight is turned off, even for a measure
            // that was selected before.
            sprite.enabled = state;
        }, () => {
            measureTemporaryHighlightSequence = null;
        });
    }

    #endregion

    #region Actual Selection Logic

    private void DeselectDecoratorInternal(DecoratorObject decoratorObj) {
        generalHighlightPool.Add(decorators[decoratorObj]);
        decorators.Remove(decoratorObj);
    }

    // adds highlights to selected measures which are placed under the nodes
    // this way, one only needs to show or hide a measure's highlight to
    // visually select/alter a selection
    private void VisuallySelectNotes() {
        // clear all object pools

        // note highlights
        foreach (var highlight in noteHighlights)
            if (highlight != null) noteHighlightPool.AddWithoutDeactivating(highlight);
        noteHighlights.Clear();

        // chord pools
        foreach (var highlight in notesOnChords.Values)
            if (highlight != null) generalHighlightPool.AddWithoutDeactivating(highlight);
        notesOnChords.Clear();

        // With no selected measures everything is hidden and returns early.
        if (Selections.NumOfSelectedMeasures() == 0) {
            noteHighlightPool.DeactivateUnusedObjects();
            generalHighlightPool.DeactivateUnusedObjects();
            return;
        }

        // simple case - score isn't a piano
        if (scoreObject.StaffObjects.Count == 1) {

            int visibleStaffIndex = scoreObject.Score.GetFirstVisibleStaffIndex();
            foreach (NoteRange measureGroup in ObjectGroupingUtils.IterateNoteGroups_SplitLines(Selections.AllStavesSelections[visibleStaffIndex].IterateSelectedNoteIndexesIgnoringIncompletelySelectedChords(), scoreObject.StaffObjects[0].MeasureObjects)) {
                // note selections
                NoteObject firstNoteObj = scoreObject.StaffObjects[0].MeasureObjects[measureGroup.First.MeasureIndex].NoteObjects[measureGroup.First.NoteIndexInMeasure];
                NoteObject lastNoteObj = scoreObject.StaffObjects[0].MeasureObjects[measureGroup.Last.MeasureIndex].NoteObjects[measureGroup.Last.NoteIndexInMeasure];

                SpriteRenderer newNoteHighlight = noteHighlightPool.GetWithoutActivating();
                newNoteHighlight.transform.SetParent(scoreObject.StaffObjects[0].MeasureObjects[firstNoteObj.NoteIndex.MeasureIndex].transform, false);
                // select currently selected notes
                float scoreScale = scoreObject.transform.localScale.x;

                float lastXOffsetFromMeasureStart;
                MeasureObject lastMeasureObject = scoreObject.StaffObjects[0].MeasureObjects[lastNoteObj.NoteIndex.MeasureIndex];
                // The highlight ends at the next note's x position, or at the measure's right edge
                // when the last note ends the measure.
                if (lastNoteObj.NoteIndex.NoteIndexInMeasure < lastMeasureObject.NoteObjects.Count - 1)
                    lastXOffsetFromMeasureStart = lastMeasureObject.NoteObjects[lastNoteObj.NoteIndex.NoteIndexInMeasure + 1].transform.position.x;
                else
                    lastXOffsetFromMeasureStart = lastMeasureObject.transform.position.x + lastMeasureObject.Highlight.size.x / 2f * scoreScale;

                float noteHighlightWidth = (firstNoteObj.IsChord ? firstNoteObj.ChordNoteObjects[0] : firstNoteObj).transform.localScale.x;
                float firstXOffsetFromMeasureStart = firstNoteObj.transform.position.x;

                if (firstNoteObj.IsChord) {
                    NoteObject firstChordNoteObj = firstNoteObj.ChordNoteObjects[0];
                    // For a chord, the start moves left in proportion to the chord's scale, so the
                    // highlight covers the wider note heads.
                    firstXOffsetFromMeasureStart -= 0.3f * firstNoteObj.transform.lossyScale.x * noteHighlightWidth * 0.85f * firstChordNoteObj.BodyTransform.localScale.x;
                }

                float highlightLeftRightDistanceInWorld = lastXOffsetFromMeasureStart - firstXOffsetFromMeasureStart;

                // scales down because of the transformation
                newNoteHighlight.size = new Vector2(highlightLeftRightDistanceInWorld / scoreScale, newNoteHighlight.size.y);
                // 6 is the note highlight's offset from cursor
                newNoteHighlight.transform.SetPositionX(firstXOffsetFromMeasureStart + highlightLeftRightDistanceInWorld / 2 - (noteHighlightWidth + 6f) * scoreScale);
                noteHighlights.Add(newNoteHighlight);
            }

            // measure selections
            foreach (int selectedMeasureIndex in Selections.IterateSelectedMeasureIndexes()) {
                VisuallySelectMeasure(scoreObject.StaffObjects[0].MeasureObjects[selectedMeasureIndex]);
            }

        // complex case - score is piano
        } else {

            var selectionRanges = Selections.IterateSelectedNoteIndexes().ToListOfLists();
            var highlightInfoList = new List<NotesHighlightInfo>();

            // get note run sequences as well as the note ranges used to color the highlights before registereing all that info
            foreach (var selectionArea in ScoreSelections.IterateSelectionAreas(scoreObject.Score, selectionRanges)) {

                // get the distance in the world from where the highlight should start to the right walls of the sequence
                int measureIndexOfSelectionStart = selectionArea.StartMeasureIndex;
                float selectionWorldDistance = 0f;

                // calculations to find the last measure where the selection ends
                NoteObject processingNoteObj = scoreObject.StaffObjects[0].MeasureObjects[measureIndexOfSelectionStart].NoteObjects[0];
                var durationOfNoteThatStartsSelection = processingNoteObj.Note.Length.Value;
                var xBeforeSelectionStart = processingNoteObj.transform.localPosition.x;
                float worldXAddDistanceToSelection = 0f;
                // the selection's start time on the current measure line, zero on the following lines
                float selectionStartTimeInLine = selectionArea.StartTime;
                int nMeasuresInLine = 0;

                var selectionEndTime = selectionArea.StartTime + selectionArea.Duration;
                float durationOfAllMeasures = 0f;
                int nMeasuresSelectedAreaEncompasses = 0;
                // Sums whole time-signature lengths from the start measure until they cover
                // StartTime + Duration or the staff runs out, so nMeasuresSelectedAreaEncompasses
                // counts every measure the area touches. Example: start time 1.5 and duration 3 in
                // 4/4 measures of length 1 give an end time of 4.5, so five measures are counted.
                for (; durationOfAllMeasures < selectionEndTime - NoteIndex.COMPARE_EPSILON
                        && measureIndexOfSelectionStart + nMeasuresSelectedAreaEncompasses < scoreObject.Score.AllStaves[0].Measures.Count;
                        nMeasuresSelectedAreaEncompasses++) {
                    durationOfAllMeasures += scoreObject.Score.AllStaves[0].Measures[measureIndexOfSelectionStart + nMeasuresSelectedAreaEncompasses].TimeSignature.Length();
                }

                // calculations to loop through all measures and add up the widths
                float scoreScale = 1f;
                // curMeasureIndex is the last measure the area reaches. The loop walks every
                // measure from the start measure through that one.
                for (int curMeasureIndex = measureIndexOfSelectionStart + nMeasuresSelectedAreaEncompasses - 1,
                            i = measureIndexOfSelectionStart; i <= curMeasureIndex; i++) {
                    var measureObj = scoreObject.StaffObjects[0].MeasureObjects[i];
                    var measureObjDuration = measureObj.Measure.TimeSignature.Length();

                    NoteObject firstNoteObjInMeasure = scoreObject.StaffObjects[0].MeasureObjects[i].NoteObjects[0];
                    float secondX;
                    float curXBox = firstNoteObjInMeasure.transform.localPosition.x;

                    // A measure with a single note has no second note to measure the spacing from,
                    // so its right edge is used instead.
                    if (measureObj.NoteObjects.Count == 1)
                        // incorporate the width of the score/measure in the highlight if a measure only has 1 note
                        secondX = measureObj.transform.position.x + measureObj.Highlight.size.x / 2f;
                    else
                        secondX = measureObj.NoteObjects[1].transform.localPosition.x;

                    float lengthBoxIncrement = secondX - curXBox;

                    if (i == measureIndexOfSelectionStart) {
                        worldXAddDistanceToSelection = lengthBoxIncrement;
                        scoreScale = (firstNoteObjInMeasure.IsChord ? firstNoteObjInMeasure.ChordNoteObjects[0] : firstNoteObjInMeasure).transform.localScale.x;
                    }

                    var timeOfTheNoteLengthBoxThatIsBeingSplit = 0f;
                    if (i == measureIndexOfSelectionStart) {
                        // When the whole area fits inside its first measure, all of its duration
                        // falls there. Otherwise only the part from StartTime to the end of the
                        // measure does.
                        if (selectionArea.StartTime + selectionArea.Duration < measureObjDuration + NoteIndex.COMPARE_EPSILON)
                            timeOfTheNoteLengthBoxThatIsBeingSplit = selectionArea.Duration;
                        else
                            timeOfTheNoteLengthBoxThatIsBeingSplit = measureObjDuration - selectionArea.StartTime;
                    } else if (i != curMeasureIndex) {
                        timeOfTheNoteLengthBoxThatIsBeingSplit = measureObjDuration;
                        // A measure that does not open its line adds the gap between its left edge
                        // and its first note, so the highlight spans the space between measures.
                        if (measureObj.IndexInMeasureLine != 0) {
                            // the sum of distance according to note starts of previous measure
                            // add up to the selection range, all the measures add up, which are
                            // in the highlight's measure line
                            selectionWorldDistance += curXBox - (measureObj.transform.position.x - measureObj.Highlight.size.x / 2);
                        }
                    } else {
                        // in case of the last measure in highlight range
                        // calculate the remaining fraction that is in this
                        // last measure
                        float timeBeforeThis = 0f;
                        for (int locMeasureIndex = measureIndexOfSelectionStart; locMeasureIndex < curMeasureIndex; locMeasureIndex++) {
                            timeBeforeThis += scoreObject.Score.AllStaves[0].Measures[locMeasureIndex].TimeSignature.Length();
                        }
                        // The time of the whole measures before this one, minus StartTime, is what
                        // the area has already used up, so the remainder is the time that falls in
                        // the last measure.
                        timeBeforeThis -= selectionArea.StartTime;

                        timeOfTheNoteLengthBoxThatIsBeingSplit = selectionArea.Duration - timeBeforeThis;
                        if (measureObj.IndexInMeasureLine != 0)
                        {
                            // the sum of distance according to note starts of previous measure
                            // add up to the selection range, all the measures add up, which are
                            // in the highlight's measure line
                            selectionWorldDistance += curXBox - (measureObj.transform.position.x - measureObj.Highlight.size.x / 2);
                        }
                    }

                    // Turns the area's time within this measure into x distance, taking the gap
                    // between the first two notes as the width of one first-note length. Example:
                    // 0.5 of time, a gap of 2 and a first note of 0.25 give 4.
                    selectionWorldDistance += (timeOfTheNoteLengthBoxThatIsBeingSplit) * lengthBoxIncrement / firstNoteObjInMeasure.Note.Length.Value;
                    nMeasuresInLine++;

                    // Ends a highlight at the area's last measure or where the next measure starts
                    // a new measure line, so each line gets its own NotesHighlightInfo. The i + 1
                    // lookup is only reached when i is not the last measure.
                    if (i == curMeasureIndex || scoreObject.StaffObjects[0].MeasureObjects[i + 1].IndexOfMeasureLine != measureObj.IndexOfMeasureLine) {

                        // calculate player's x position
                        float xAfterSelectionStart;
                        // A zero start time means the selection begins exactly at the line's first
                        // note, so no stepping is needed.
                        if (selectionStartTimeInLine > 0f) {
                            float rollingSelectionTime = 0f;
                            xAfterSelectionStart = xBeforeSelectionStart;
                            // Steps whole note lengths of the measure's first note from its x
                            // position until StartTime is reached, which assumes the first note's
                            // length and x spacing hold across the line. Example: StartTime 0.75
                            // with a first note of 0.25 takes three steps.
                            while (rollingSelectionTime < selectionArea.StartTime) {
                                xAfterSelectionStart += worldXAddDistanceToSelection;
                                rollingSelectionTime += durationOfNoteThatStartsSelection;
                            }

                            // This test always holds once the loop has reached StartTime, so the
                            // overshoot is taken back in proportion. Example: a rolling time of
                            // 1.0 against a StartTime of 0.9 and a first note of 0.5 removes a
                            // fifth of one x increment.
                            if (rollingSelectionTime > selectionArea.StartTime - NoteIndex.COMPARE_EPSILON) {
                                // pay attention to how much further it is until the player arrives at the start of the next note
                                // remove this distance from the distance that would result from adding the full lengthboxincrement
                                float durationDiff = rollingSelectionTime - selectionArea.StartTime;
                                xAfterSelectionStart -= durationDiff * worldXAddDistanceToSelection / durationOfNoteThatStartsSelection;
                            }
                        } else
                            xAfterSelectionStart = xBeforeSelectionStart;

                        // add the info
                        var highlightInfo = new NotesHighlightInfo();
                        highlightInfo.HighlightStartMeasureIndex = measureIndexOfSelectionStart;
                        highlightInfo.HighlightsSize = selectionWorldDistance;
                        // Centres the highlight on its span and shifts it left by the note's scale
                        // plus 6, which matches the offset used for single-staff highlights.
                        highlightInfo.HighlightXPosition = xAfterSelectionStart - (scoreScale + 6) + highlightInfo.HighlightsSize / 2;
                        highlightInfo.NMeasuresIncluded = nMeasuresInLine;
                        
                        // find the first measure index which is on the note sequence's 
                        for (int j = measureIndexOfSelectionStart; j <= curMeasureIndex; j++) {
                            if (scoreObject.StaffObjects[0].MeasureObjects[j].IndexOfMeasureLine == measureObj.IndexOfMeasureLine) {
                                highlightInfo.HighlightStartMeasureIndex = j;
                                break;
                            }
                        }

                        // Only the first line starts partway through a measure, so later lines
                        // reset the start time to zero and begin from the first note of the next
                        // measure.
                        if (i < curMeasureIndex) {
                            // prepare all variables for new enumeration
                            NoteObject newFirstNoteObj =
                                scoreObject.StaffObjects[0].MeasureObjects[i + 1].NoteObjects[0];
                            xBeforeSelectionStart = newFirstNoteObj.transform.localPosition.x;
                            scoreScale = (newFirstNoteObj.IsChord ? newFirstNoteObj.ChordNoteObjects[0] : newFirstNoteObj).transform.localScale.x;

                            selectionStartTimeInLine = 0f;
                            nMeasuresInLine = 0;
                            selectionWorldDistance = 0f;

                        }

                        highlightInfoList.Add(highlightInfo);
                    }
                }
            }

            // for each staff, for each selection area:
            // add a highlight for each, to it, and also select measures
            foreach (var ptracker in ScoreSelections.EnumerateStavesWithSelections(scoreObject.Score, selectionRanges)) {
                var staffIndex = ptracker.Item2;

                // skip invisible staves
                if (!scoreObject.Score.IsStaffVisible(staffIndex)) continue;

                // select measures at the same point
                for (int i = 0; i < highlightInfoList.Count; i++) {           
                    SpriteRenderer newNoteHighlight = noteHighlightPool.GetWithoutActivating();

                    var info = highlightInfoList[i];
                    int firstHighlightMeasureIndex = info.HighlightStartMeasureIndex;
                    newNoteHighlight.transform.SetParent(scoreObject[staffIndex, firstHighlightMeasureIndex].transform, false);

                    // scales down because of the transformation
                    newNoteHighlight.size = new Vector2(info.HighlightsSize, newNoteHighlight.size.y);
                    newNoteHighlight.transform.SetLocalPositionX(info.HighlightXPosition);

                    noteHighlights.Add(newNoteHighlight);

                    // select measures that were previously selected
                    for (int j = firstHighlightMeasureIndex; j < firstHighlightMeasureIndex + info.NMeasuresIncluded; j++) {
                        MeasureObject measureObj = scoreObject[staffIndex, j];
                        VisuallySelectMeasure(measureObj);
                    }
                }
            }

        }

        noteHighlightPool.DeactivateUnusedObjects();
        
        // selections on chords - highlight each selected note inside a chord
        for (int i = 0; i < Selections.AllStavesSelections.Count; i++) {
            foreach (NoteIndex chordNoteIndex in Selections.AllStavesSelections[i].IterateSelectedNoteIndexesIncludingNotesInChords()) {
                // Only notes inside chords get their own body highlight, and IndexInChord -1 marks
                // a plain note.
                if (chordNoteIndex.IndexInChord == -1)
                    continue; // not a chord note

                NoteObject chordNote = scoreObject[i, chordNoteIndex];
                GeneralHighlightObject newChordNoteSelHighlight = generalHighlightPool.GetWithoutActivating();
                newChordNoteSelHighlight.SetupHighlightNoteBody(chordNote);
                newChordNoteSelHighlight.transform.SetParent(chordNote.transform, false);

                notesOnChords.Add(chordNote, newChordNoteSelHighlight);
            }
        }

        generalHighlightPool.DeactivateUnusedObjects();
    }

    private void VisuallySelectMeasure(MeasureObject measureObj) {
        measureObj.Highlight.enabled = true;
    }

    private void VisuallyDeselectMeasure(MeasureObject measureObj) {
        measureObj.Highlight.enabled = false;
    }

    // inclusive of stating note and of ending note
    private IEnumerable<NoteObject> IterateNoteObjectsBetween(GlobalNoteIndex noteIndex1, GlobalNoteIndex noteIndex2) {
        // get the first/last note depending on the sorting
        GlobalNoteIndex lastNote, firstNote;
        // Orders the two indexes, so the caller can pass them either way round.
        if (noteIndex2.NoteIndexStruct.ComesBefore(noteIndex1.NoteIndexStruct)) {
            firstNote = noteIndex2;
            lastNote = noteIndex1;
        } else {
            firstNote = noteIndex1;
            lastNote = noteIndex2;
        }

        // we only need to iterate the staff of the original note
        int staffIndex = noteIndex1.StaffIndexInScore;
        for (int measureIndex = firstNote.MeasureIndex; measureIndex <= lastNote.MeasureIndex; measureIndex++) {
            int start = 0;
            int end = scoreObject[staffIndex, measureIndex].NoteObjects.Count;

            // start from the first note in the first measure
            if (measureIndex == firstNote.MeasureIndex)
                start = firstNote.NoteIndexInMeasure;

            // loop to the last note in the last measure
            if (measureIndex == lastNote.MeasureIndex)
                end = lastNote.NoteIndexInMeasure + 1;

            // loop through notes
            for (int noteIndex = start; noteIndex < end; noteIndex++)
                yield return scoreObject[staffIndex, measureIndex, noteIndex];
        }
    }

    #endregion

    #region Animations For Selection-Related Things
    // scale can be different here because a chord's highlight's musn't have the same
    // scale as the chord itself that's applied to its highlight. adjusting the highlight
    // this way preserves the original scaling world output of the prefab
    private void AdjustHighlight(SpriteRenderer highlight, NoteObject firstNoteObj, NoteObject lastNoteObj) {

        int staffIndex = firstNoteObj.NoteIndex.StaffIndexInScore;
        int firstNoteCorrespondingMeasureIndex = firstNoteObj.NoteIndex.MeasureIndex;

        highlight.transform.SetParent(scoreObject[staffIndex, firstNoteCorrespondingMeasureIndex].transform, false);

        // select currently selected notes
        float scoreScale = scoreObject.transform.localScale.x;

        float lastXOffsetFromMeasureStart;
        MeasureObject lastMeasureObject = scoreObject[staffIndex, lastNoteObj.NoteIndex.MeasureIndex];
        if (lastNoteObj.NoteIndex.NoteIndexInMeasure < lastMeasureObject.NoteObjects.Count - 1)
            lastXOffsetFromMeasureStart = lastMeasureObject.NoteObjects[lastNoteObj.NoteIndex.NoteIndexInMeasure + 1].transform.position.x;
        else
            lastXOffsetFromMeasureStart = lastMeasureObject.transform.position.x + lastMeasureObject.Highlight.size.x / 2f * scoreScale;

        float noteHighlightWidth = (firstNoteObj.IsChord ? firstNoteObj.ChordNoteObjects[0] : firstNoteObj).transform.localScale.x;
        float firstXOffsetFromMeasureStart = firstNoteObj.transform.position.x;

        if (firstNoteObj.IsChord) {
            NoteObject firstChordNoteObj = firstNoteObj.ChordNoteObjects[0];
            firstXOffsetFromMeasureStart -= 0.3f * firstNoteObj.transform.lossyScale.x * noteHighlightWidth * 0.85f * firstChordNoteObj.BodyTransform.localScale.x;
        }

        float highlightLeftRightDistanceInWorld = lastXOffsetFromMeasureStart - firstXOffsetFromMeasureStart;

        // scales down because of the transformation
        highlight.size = new Vector2(highlightLeftRightDistanceInWorld / scoreScale, highlight.size.y);
        // 6 is the note highlight's offset from cursor
        highlight.transform.SetPositionX(firstXOffsetFromMeasureStart + highlightLeftRightDistanceInWorld / 2 - (noteHighlightWidth + 6f) * scoreScale);
    }

    private void StartInsertModeHighlights(Color originalColor, List<SpriteRenderer> highlightObjectsList, ref Sequence sequence, Action<SpriteRenderer, bool> setActive, Action nullifySequence) {
        Color transparentColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
        foreach (var highlight in highlightObjectsList)
            highlight.color = transparentColor;

        // Completing the old sequence runs its completion callback, which releases the old
        // highlights before the new ones are shown.
        if (sequence != null) sequence.Complete();

        foreach (var highlight in highlightObjectsList)
            setActive(highlight, true);

        // Every highlight fades in over 0.3s, holds for 0.3s, then fades out starting at 0.6s, so
        // the flash takes 0.9s.
        sequence = DOTween.Sequence();
        for (int i = 0; i < highlightObjectsList.Count; i++) {
            // since the animation is so fast, start queuing animations as soon as the
            // required number of note highlights exists, ahead of time
            sequence.Insert(0f, highlightObjectsList[i].DOColor(originalColor, highlightFadeTime).SetEase(Ease.Linear));
            sequence.Insert(highlightFadeTime + highlightPauseTime, highlightObjectsList[i].DOColor(transparentColor, highlightFadeTime).SetEase(Ease.Linear));
        }
        sequence.OnComplete(() => {
            // leave them unused so they can be reused in future animations
            foreach (var highlight in highlightObjectsList) {
                // The original colour is restored, so the highlight shows normally when it is
                // reused.
                highlight.color = originalColor;
                setActive(highlight, false);
            }
            nullifySequence();
        });
    }

    #endregion
}
