/*
 * Turns a Score model into pooled, on-screen staff, measure, part-name, tie and slur objects, and
 * keeps them in step with edits. ReloadScore clears everything and marks every measure as added.
 * ReloadMeasures then walks the measure indexes and merges each staff's change list with the
 * existing measure objects. It flows the measures into lines by width, stretches and places each
 * line, and rebuilds all ties and slurs. Two index maps link score staves to visible staff
 * objects, and the indexers and rebuild paths depend on them. DynamicValuesConfig.Position is a
 * shared layout cursor that creation and positioning methods move and reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Functional;
using TMPro;
using UnityEngine;

public class ScoreObject : MonoBehaviour
{
    /// <summary>
    /// Optional. When it is null, no title or author block is made, InfoParent stays unset and the
    /// layout counts its height as zero.
    /// </summary>
    [SerializeField] public RectTransform scoreInfoPrefab;
    [SerializeField] public SheetConfig SheetConfig;
    [SerializeField] public DynamicValuesConfig DynamicValuesConfig;

    #region Public fields

    /// <summary>
    /// The model being drawn. It must be assigned before ReloadScore, because every rebuild reads
    /// its staves, parts and measures.
    /// </summary>
    [NonSerialized] public Score Score;

    /// <summary>
    /// Root of the title and author block. Its sizeDelta.y sets how far below the top the first
    /// staff line starts.
    /// </summary>
    [NonSerialized] public RectTransform InfoParent;

    /// <summary>
    /// Created on demand by SetupSheetBackground and reused after that. Its scale is the sheet
    /// size, which GetSheetBounds reads back.
    /// </summary>
    [NonSerialized] public Transform SheetBackgroundTransform;

    #endregion Public fields

    /// <summary>
    /// Raised at the end of every ReloadMeasures, which includes full reloads.
    /// </summary>
    public Action OnScoreReload;

    #region Private fields

    private RectTransform scoreTitle;
    private RectTransform scoreAuthor;

    private BoxCollider2D infoCollider;

    /// <summary>
    /// Each staff sprite is generated on first use in its mode and then cached. staffSprite is the
    /// one handed to new background lines.
    /// </summary>
    private Sprite normalStaffSprite;
    private Sprite rhythmicStaffSprite;
    private Sprite staffSprite;

    /// <summary>
    /// Maps a staff's index in Score.AllStaves to its staff object index, or to -1 when its part is
    /// hidden. Example: parts A (visible, 2 staves), B (hidden, 1) and C (visible, 1) give [0, 1,
    /// -1, 2].
    /// </summary>
    private readonly List<int> staffIndexToStaffObjectIndexList = new List<int>();
    /// <summary>
    /// The reverse map, which lists visible staves only. For the example above it is [0, 1, 3].
    /// </summary>
    private readonly List<int> staffObjectIndexToStaffIndex = new List<int>();

    /// <summary>
    /// Null means nothing is built. ReloadMeasures uses this to choose between a fresh build and an
    /// incremental update.
    /// </summary>
    private List<StaffObject> staffObjects;
    /// <summary>
    /// Made only when DrawPartName is set. It holds one entry per visible part per measure line, in
    /// line order, so line n's entries start at n times the number of visible parts.
    /// </summary>
    private List<PartObject> partObjects;

    /// <summary>
    /// Notes whose tie has started but has not yet been matched. It is cleared at the start of each
    /// ProcessAllTiesAndSlurs pass.
    /// </summary>
    private readonly List<NoteObject> tieStarters = new List<NoteObject>();

    /// <summary>
    /// True when exactly one part is visible. It is passed to every part object's Setup.
    /// </summary>
    private bool drawOnlyBrackets;

    #endregion Private fields

    #region Comfort accessors

    public List<StaffObject> StaffObjects => staffObjects;

    public List<PartObject> PartObjects => partObjects;

    /// <summary>
    /// A staff of a hidden part maps to -1, so indexing it fails. Callers must pass a visible
    /// staff.
    /// </summary>
    public StaffObject this[int staffIndexInScore] =>
        staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]];

    public MeasureObject this[int staffIndexInScore, int measureIndex] =>
        staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]].MeasureObjects[measureIndex];

    public NoteObject this[int staffIndexInScore, int measureIndex, int noteIndexInMeasure] =>
        staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]].MeasureObjects[measureIndex]
            .NoteObjects[noteIndexInMeasure];

    /// <summary>
    /// IndexInChord of -1 selects the base note. Any other value selects that member of the base
    /// note's chord.
    /// </summary>
    public NoteObject this[int staffIndexInScore, NoteIndex noteIndex] =>
        noteIndex.IndexInChord == -1
            ? staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]].MeasureObjects[noteIndex.MeasureIndex]
                .NoteObjects[noteIndex.NoteIndexInMeasure]
            : staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]].MeasureObjects[noteIndex.MeasureIndex]
                .NoteObjects[noteIndex.NoteIndexInMeasure]
                .ChordNoteObjects[noteIndex.IndexInChord];

    /// <summary>
    /// Like the indexer above, but the staff index travels inside the note index. The tie pass uses
    /// it to reach a chord's base note.
    /// </summary>
    public NoteObject this[GlobalNoteIndex noteIndex] =>
        noteIndex.IndexInChord == -1
            ? staffObjects[staffIndexToStaffObjectIndexList[noteIndex.StaffIndexInScore]]
                .MeasureObjects[noteIndex.MeasureIndex].NoteObjects[noteIndex.NoteIndexInMeasure]
            : staffObjects[staffIndexToStaffObjectIndexList[noteIndex.StaffIndexInScore]]
                .MeasureObjects[noteIndex.MeasureIndex].NoteObjects[noteIndex.NoteIndexInMeasure]
                .ChordNoteObjects[noteIndex.IndexInChord];

    #endregion Comfort accessors

    /// <summary>
    /// Rebuilds both maps by walking every staff in score order and giving visible staves
    /// consecutive object indexes. Within this file it runs only on a fresh build, so the maps
    /// reflect part visibility at the time the staff objects were created.
    /// </summary>
    public void UpdateStaffObjectIndexLists()
    {
        var indexOfStaffObject = 0;
        staffIndexToStaffObjectIndexList.Clear();
        staffObjectIndexToStaffIndex.Clear();
        for (var staffIndexInAllStaves = 0; staffIndexInAllStaves < Score.AllStaves.Count; staffIndexInAllStaves++)
        {
            // Splits the flat staff index into a part index and a staff-within-part index.
            var staffIndex = Score.CreateStaffIndex(staffIndexInAllStaves);
            if (!Score.Parts[staffIndex.PartIndex].IsVisible)
            {
                staffIndexToStaffObjectIndexList.Add(-1);
                continue;
            }

            staffObjectIndexToStaffIndex.Add(staffIndexInAllStaves);
            staffIndexToStaffObjectIndexList.Add(indexOfStaffObject);

            indexOfStaffObject++;
        }
    }

    #region Creation

    /// <summary>
    /// Full rebuild. Existing objects are destroyed first, so ReloadMeasures sees staffObjects as
    /// null and builds from scratch, with every measure marked Add.
    /// </summary>
    public void ReloadScore()
    {
        // Must run first. It sets staffObjects to null, which makes ReloadMeasures build every
        // staff object from scratch.
        DestroyScore();

        SheetConfig.Setup();

        // The cursor's x starts at the left sheet edge, because the sheet is centred on this
        // object's origin.
        DynamicValuesConfig.Parent = transform;
        DynamicValuesConfig.Position.x = -SheetConfig.SheetWidth / 2;

        SheetSprites.Load(DynamicValuesConfig.SkinType);

        // The info block is created and sized before the measures, because ReloadMeasures reads
        // its height to place the first line.
        InstantiateScoreInfo();
        PositionScoreInfo();

        // The staff sprite is chosen before any line is laid out, since each laid-out line creates
        // its background from staffSprite.
        SetStaffBackground();

        // Each staff's change tracking is reset and refilled with an Add for every measure. A
        // matching per-staff list is also built and passed in, so every measure is created anew.
        var measureChanges = new List<List<MeasureChange>>();
        foreach (var staff in Score.AllStaves)
        {
            var changes = new List<MeasureChange>();
            staff.Changes.Clear();
            for (var measureIndex = 0; measureIndex < staff.Measures.Count; measureIndex++)
            {
                staff.Changes.AddMeasureChange(measureIndex, MeasureChangeType.Add);
                changes.Add(new MeasureChange(measureIndex, MeasureChangeType.Add));
            }

            measureChanges.Add(changes);
        }

        ReloadMeasures(measureChanges);
    }

    /// <summary>
    /// Merges per-staff change lists into the existing layout. The rebuild walks two cursors:
    /// indexOfMeasure is the new measure index, and previousMeasureIndex is the next unused old
    /// measure object in each staff. For each index it builds one column of measure objects, one
    /// per staff object, either reused or freshly created. It then fixes bars, numbering and
    /// line-start clefs, breaks lines by width, and finally stores the columns back into the staff
    /// objects.
    /// </summary>
    public void ReloadMeasures(List<List<MeasureChange>> measureChangesPerStaff)
    {
        // Groups the per-staff changes by measure index. Each group is indexed by score staff
        // index, and its first entry carries the measure index. The loop only moves forward
        // through the groups, so they are taken in ascending measure order.
        var measureChangesByMeasureIndex = Score.CreateChangesByMeasureIndex(measureChangesPerStaff);

        SheetSprites.Load(DynamicValuesConfig.SkinType);

        var isNewScore = staffObjects == null;
        if (isNewScore)
        {
            // When part names are off, partObjects stays null, and every later part-object path
            // checks DrawPartName first.
            if (SheetConfig.DrawPartName)
            {
                partObjects = new List<PartObject>();
            }

            staffObjects = new List<StaffObject>();

            UpdateStaffObjectIndexLists();
            // One pooled staff object is created for each visible staff, in the order of the
            // reverse map.
            for (var staffObjectIndex = 0; staffObjectIndex < staffObjectIndexToStaffIndex.Count; staffObjectIndex++)
            {
                var staffObj = ScorePools.StaffObjects.GetWithoutActivating();
                staffObj.transform.SetParent(DynamicValuesConfig.Parent, false);
                staffObj.Setup(SheetConfig, DynamicValuesConfig);

                staffObjects.Add(staffObj);
            }
        }

        // Records the index of the last line before the rebuild, or -1 when the first staff object
        // has no measures. This decides which lines need new part objects and whether backgrounds
        // and the sheet must be resized.
        var indexOfLastMeasureLine = staffObjects[0].MeasureObjects.Count > 0
            ? staffObjects[0].MeasureObjects.Last().IndexOfMeasureLine
            : -1;

        drawOnlyBrackets = GetNumberOfVisibleParts() == 1;

        // Running widths of the line being filled, counted for staff object 0 only. Notes and
        // secondary elements are kept apart because only the note part is stretched.
        double currentLineNotesWidth = 0;
        double currentLineSecondaryElementsWidth = 0;

        var indexOfMeasureLine = 0;
        var indexOfFirstMeasureInLine = 0;

        var widestPartNameLengthForLine = 0f;
        DynamicValuesConfig.Position.x = -SheetConfig.SheetWidth / 2;
        // Moves the cursor down past the sheet padding, the info block and the gap below it, then
        // half a staff height and the staff margin, to reach the first line.
        DynamicValuesConfig.Position.y = -SheetConfig.SheetPadding - SheetConfig.SheetInfoTopPadding -
                                         (InfoParent != null ? InfoParent.sizeDelta.y : 0)
                                         - SheetConfig.SheetInfoBetweenTextScorePadding - SheetConfig.StaffHeight / 2 -
                                         SheetConfig.StaffVerticalMargin;
        // Entry i is the column for new measure index i, with one measure object per staff object.
        // Its Count is therefore also the index of the next column.
        var newMeasureObjectsByMeasureIndex = new List<MeasureObject[]>();
        // The last column placed. New measures receive it as their previous measure for contents,
        // clefs and key signatures.
        var previousMeasureObjectForEachStaff = new MeasureObject[staffObjects.Count];

        var previousMeasureIndex = 0;
        // Set after an Add, Delete or Change. It makes the next unchanged measure be recreated
        // rather than reused.
        var anyStaffMeasureChange = false;
        var currentMeasureChange = 0;

        var sheetWidthForMeasures = SheetConfig.SheetWidth;

        // The loop also keeps going while change groups remain. A Delete of old trailing measures
        // has a group past the new last index, and it must still be handled.
        var loopEndMeasureIndex = Score.AllStaves[0].Measures.Count - 1;
        for (var indexOfMeasure = 0;
            indexOfMeasure <= loopEndMeasureIndex || currentMeasureChange < measureChangesByMeasureIndex.Count;
            indexOfMeasure++)
        {
            var newMeasureObjectForEachStaff = new MeasureObject[staffObjects.Count];
            var hasCreatedNewMeasures = false;

            // No change group applies at this index: either none are left, or the next group is
            // for a later measure.
            if (currentMeasureChange >= measureChangesByMeasureIndex.Count ||
                indexOfMeasure < measureChangesByMeasureIndex[currentMeasureChange][0].MeasureIndex)
            {
                // The measure right after a change is destroyed and recreated. Example: deleting
                // measure 1 of four makes old measure 2 the new measure 1, and it is rebuilt here
                // with its new previous measure.
                if (anyStaffMeasureChange)
                {
                    for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
                    {
                        staffObjects[indexOfStaffObject].MeasureObjects[previousMeasureIndex].DestroyMeasure();
                        newMeasureObjectForEachStaff[indexOfStaffObject] = CreateReloadedMeasure(
                            newMeasureObjectsByMeasureIndex.Count, previousMeasureObjectForEachStaff[indexOfStaffObject],
                            indexOfStaffObject);
                    }

                    hasCreatedNewMeasures = true;
                    anyStaffMeasureChange = false;
                }
                else
                {
                    // The old object is reused as it is. Its index, bars and line-start clef are
                    // corrected further down.
                    for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
                    {
                        newMeasureObjectForEachStaff[indexOfStaffObject] =
                            staffObjects[indexOfStaffObject].MeasureObjects[previousMeasureIndex];
                    }
                }

                previousMeasureIndex++;
            }
            else
            {
                // A measure index has one entry per staff. The first entry that is not Nothing
                // decides how the whole index is handled. Per-staff entries are then checked again
                // inside the Change and ChangePitchOnly branches.
                var measureChangeType = MeasureChangeType.Nothing;
                foreach (var measureChange in measureChangesByMeasureIndex[currentMeasureChange])
                {
                    if (measureChange.ChangeType != MeasureChangeType.Nothing)
                    {
                        measureChangeType = measureChange.ChangeType;
                        break;
                    }
                }

                // Advanced now, so the branches below refer to this group as currentMeasureChange
                // - 1.
                currentMeasureChange++;

                switch (measureChangeType)
                {
                    // Consumes one old measure and places nothing. The decrement makes the loop
                    // revisit the same new index, and the empty column is skipped below.
                    case MeasureChangeType.Delete:
                        foreach (var staffObj in staffObjects)
                        {
                            staffObj.MeasureObjects[previousMeasureIndex].DestroyMeasure();
                        }

                        previousMeasureIndex++;

                        anyStaffMeasureChange = true;
                        indexOfMeasure--;

                        break;
                    // Add leaves previousMeasureIndex unchanged, since no old measure is
                    // consumed.
                    case MeasureChangeType.Add:
                        // Each new measure takes the next column index as its measure index.
                        for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
                        {
                            newMeasureObjectForEachStaff[indexOfStaffObject] = CreateReloadedMeasure(
                                newMeasureObjectsByMeasureIndex.Count, previousMeasureObjectForEachStaff[indexOfStaffObject],
                                indexOfStaffObject);
                        }

                        hasCreatedNewMeasures = true;
                        anyStaffMeasureChange = true;

                        break;
                    // Walks staves in score order, so the group can be read by score staff index.
                    // Hidden staves have no object and are skipped.
                    case MeasureChangeType.Change:
                        for (var staffIndex = 0; staffIndex < Score.AllStaves.Count; staffIndex++)
                        {
                            var indexOfStaffObject = staffIndexToStaffObjectIndexList[staffIndex];
                            if (indexOfStaffObject == -1)
                            {
                                continue;
                            }

                            MeasureObject newMeasureObj = newMeasureObjectForEachStaff[indexOfStaffObject];

                            // Only staves whose own entry is Change are rebuilt. The other staves
                            // at this index keep their existing object.
                            if (measureChangesByMeasureIndex[currentMeasureChange - 1][staffIndex].ChangeType ==
                                MeasureChangeType.Change)
                            {
                                staffObjects[indexOfStaffObject].MeasureObjects[previousMeasureIndex].DestroyMeasure();
                                newMeasureObj = CreateReloadedMeasure(newMeasureObjectsByMeasureIndex.Count,
                                    previousMeasureObjectForEachStaff[indexOfStaffObject], indexOfStaffObject);
                            }
                            else
                            {
                                newMeasureObj = staffObjects[indexOfStaffObject].MeasureObjects[previousMeasureIndex];
                            }

                            newMeasureObjectForEachStaff[indexOfStaffObject] = newMeasureObj;
                        }

                        hasCreatedNewMeasures = true;
                        previousMeasureIndex++;

                        anyStaffMeasureChange = true;

                        break;
                    // Keeps every object in place. On staves marked pitch-only, it removes the
                    // alteration objects of each note's tie notes, then reloads the accidentals
                    // and reapplies the skin. It leaves anyStaffMeasureChange and
                    // hasCreatedNewMeasures untouched, so the next measure is reused and this
                    // measure's widths are not recalculated.
                    case MeasureChangeType.ChangePitchOnly:
                        for (var staffIndex = 0; staffIndex < Score.AllStaves.Count; staffIndex++)
                        {
                            var indexOfStaffObject = staffIndexToStaffObjectIndexList[staffIndex];
                            if (indexOfStaffObject == -1)
                            {
                                continue;
                            }

                            var measureObj = staffObjects[indexOfStaffObject].MeasureObjects[previousMeasureIndex];
                            if (measureChangesByMeasureIndex[currentMeasureChange - 1][staffIndex].ChangeType ==
                                MeasureChangeType.ChangePitchOnly)
                            {
                                foreach (var noteObj in measureObj.NoteObjects)
                                {
                                    var countNotesInTie = noteObj.GetNoteObjectCount();
                                    for (var tieNoteIndex = 0; tieNoteIndex < countNotesInTie; tieNoteIndex++)
                                    {
                                        noteObj.GetNoteObject(tieNoteIndex).DestroyAlter();
                                    }
                                }

                                FiguresInstantiator.ReloadAccidentalsInMeasure(measureObj);
                                measureObj.ApplySkin();
                            }

                            newMeasureObjectForEachStaff[indexOfStaffObject] = measureObj;
                        }

                        previousMeasureIndex++;

                        break;
                    // Any change type that none of the cases above handle stops the rebuild with
                    // an exception.
                    default:
                        throw new Exception("Unknown " + measureChangeType.GetType()
                                                       + " " + measureChangeType);
                }
            }

            // A Delete leaves the column empty. Skipping here keeps deleted indexes out of the new
            // list.
            if (newMeasureObjectForEachStaff[0] == null)
            {
                continue;
            }

            // The column count should equal the new measure index. A mismatch is only logged, and
            // the rebuild carries on.
            if (newMeasureObjectsByMeasureIndex.Count != indexOfMeasure)
            {
                Debug.LogError(
                    string.Format("{0} is different from {1}", newMeasureObjectsByMeasureIndex.Count, indexOfMeasure));
            }

            for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
            {
                var newMeasureObj = newMeasureObjectForEachStaff[indexOfStaffObject];
                var previousMeasureObj = previousMeasureObjectForEachStaff[indexOfStaffObject];

                // The score's last measure gets a score-end bar unless it ends with a repeat. Any
                // other measure still carrying a score-end bar gets a simple bar. Example: after
                // appending a measure, the old last measure is reused and swaps its end bar here.
                if (indexOfMeasure == Score.AllStaves[0].Measures.Count - 1)
                {
                    if (newMeasureObj.EndBarType != MeasureBarType.RepeatEnd)
                    {
                        newMeasureObj.DestroyEndBar();
                        newMeasureObj.InstantiateScoreEndBar();
                        newMeasureObj.ApplySkinToEndBar();
                    }
                }
                else
                {
                    if (newMeasureObj.EndBarType == MeasureBarType.ScoreEnd)
                    {
                        newMeasureObj.DestroyEndBar();
                        newMeasureObj.InstantiateSimpleBar();
                        newMeasureObj.ApplySkinToEndBar();
                    }
                }

                // A reused object that moved after inserts or deletes ahead of it is renumbered.
                // This updates its number text, its index, its model measure and the measure index
                // of every note, including chord members.
                if (newMeasureObj.MeasureIndex != indexOfMeasure)
                {
                    newMeasureObj.MeasureNumber.GetComponent<TextMeshPro>().text = (indexOfMeasure + 1).ToString();
                    newMeasureObj.MeasureIndex = indexOfMeasure;
                    newMeasureObj.Measure = Score.AllStaves[staffObjectIndexToStaffIndex[indexOfStaffObject]].Measures[
                        indexOfMeasure];

                    for (var indexInMeasure = 0; indexInMeasure < newMeasureObj.NoteObjects.Count; indexInMeasure++)
                    {
                        var noteObj = newMeasureObj.NoteObjects[indexInMeasure];
                        noteObj.NoteIndex.MeasureIndex = indexOfMeasure;
                        if (noteObj.IsChord)
                        {
                            var countChordNotes = noteObj.ChordNoteObjects.Count;
                            for (var chordNoteIndex = 0; chordNoteIndex < countChordNotes; chordNoteIndex++)
                            {
                                noteObj.ChordNoteObjects[chordNoteIndex].NoteIndex.MeasureIndex = indexOfMeasure;
                            }
                        }
                    }
                }

                // New measures have IndexInMeasureLine of -1, so this applies only to reused
                // measures that began a line in the last layout. A clef or key signature that
                // merely repeats the previous measure's is removed. The line-break step adds it
                // back if the measure still begins a line, and the flag forces the widths to be
                // recalculated.
                if (newMeasureObj.IndexInMeasureLine == 0 && previousMeasureObj != null)
                {
                    if (newMeasureObj.Clef != null && newMeasureObj.Measure.Clef.Equals(previousMeasureObj.Measure.Clef))
                    {
                        newMeasureObj.DestroyClef();
                        hasCreatedNewMeasures = true;
                    }

                    if (newMeasureObj.KeySignature != null && newMeasureObj.Measure.KeySignature.Equals(previousMeasureObj.Measure.KeySignature))
                    {
                        newMeasureObj.DestroyKeySignature();
                        hasCreatedNewMeasures = true;
                    }
                }

                if (indexOfMeasure == 0)
                {
                    if (SheetConfig.DrawPartName)
                    {
                        var staffIndex = Score.CreateStaffIndex(staffObjectIndexToStaffIndex[indexOfStaffObject]);
                        // Both operands are bools, so the non-short-circuit & gives the same
                        // result as &&.
                        if (staffIndex.StaffIndexInPart == 0 & isNewScore)
                        {
                            var part = Score.Parts[staffIndex.PartIndex];
                            var partObj = ScorePools.PartObjects.GetWithoutActivating();
                            partObj.Setup(transform, part, false, drawOnlyBrackets);

                            partObjects.Add(partObj);
                        }

                        if (indexOfStaffObject == staffObjects.Count - 1)
                        {
                            widestPartNameLengthForLine =
                                Mathf.Min(CalculateWidestPartName(indexOfMeasureLine), SheetConfig.PartNameMaxWidth);
                            sheetWidthForMeasures = SheetConfig.SheetWidth - (SheetConfig.PartNameSpacePaddingX +
                                                                              widestPartNameLengthForLine +
                                                                              SheetConfig.PartNameBracketWidth);
                        }
                    }

                    if (newMeasureObj.Clef == null)
                    {
                        newMeasureObj.ProcessClef(previousMeasureObj, false);
                        if (newMeasureObj.Clef != null)
                        {
                            hasCreatedNewMeasures = true;
                            newMeasureObj.ApplySkinToClef();
                        }
                    }

                    if (newMeasureObj.KeySignature == null)
                    {
                        newMeasureObj.ProcessKeySignature(previousMeasureObj, false);
                        if (newMeasureObj.KeySignature != null)
                        {
                            hasCreatedNewMeasures = true;
                            newMeasureObj.ApplySkinToKeySignature();
                        }
                    }
                }
            }

            newMeasureObjectsByMeasureIndex.Add(newMeasureObjectForEachStaff);

            // Widths are recalculated only when something was created or removed. A reused measure
            // keeps the widths it had before.
            if (hasCreatedNewMeasures)
            {
                ScoreCalculations.CalculateDesiredWidthFromNotes(SheetConfig, newMeasureObjectForEachStaff);
                ScoreCalculations.CalculateSecondaryElementsWidths(newMeasureObjectsByMeasureIndex, indexOfMeasure,
                    SheetConfig);
            }

            // Line breaking reads widths from staff object 0 only, so every staff in the column
            // breaks at the same place.
            currentLineNotesWidth += newMeasureObjectForEachStaff[0].DesiredNotesWidth;
            currentLineSecondaryElementsWidth += newMeasureObjectForEachStaff[0].SecondaryElementsWidths.TotalWidth;

            if (currentLineNotesWidth + currentLineSecondaryElementsWidth -
                (newMeasureObjectForEachStaff[0].DesiredNotesWidth +
                 newMeasureObjectForEachStaff[0].SecondaryElementsWidths.TotalWidth) *
                SheetConfig.AllowedWidthPercentOutsideForLastMeasureInLine > sheetWidthForMeasures)
            {
                var currentMeasureObj = newMeasureObjectForEachStaff[0];
                // The line holds only this measure, so there is nothing earlier to break before.
                // It stays, the next measure then overflows, and this measure gets a line of its
                // own, squeezed to fit.
                if (currentLineNotesWidth < currentMeasureObj.DesiredNotesWidth + 0.001f)
                {
                    previousMeasureObjectForEachStaff = newMeasureObjectForEachStaff;
                    continue;
                }

                double stretchMultiplier = 0;

                // The newest measure moves to the next line, so the finished line ends at the
                // index before it.
                var indexOfLastMeasureInLine = indexOfMeasure - 1;
                var tmpWidestPartNameLengthForLine = -1f;
                var tmpSheetWidthForMeasures = -1f;

                var splittedNotesWidth = currentLineSecondaryElementsWidth -
                                         currentMeasureObj.SecondaryElementsWidths.TotalWidth;
                var lineNotesWidth = currentLineNotesWidth - currentMeasureObj.DesiredNotesWidth;
                // Scales only the note widths so that notes plus secondary elements fill the width
                // exactly. Example: available 900, secondary 100 and notes 640 give 1.25. A line
                // wider than the space gets a multiplier below 1.
                stretchMultiplier = (sheetWidthForMeasures - splittedNotesWidth) / lineNotesWidth;

                // Gives the measure that starts the next line its clef, key signature and, if
                // needed, new part objects. The width values for the next line come back through
                // the temporaries, so the finished line is still placed with the current ones.
                CreateMissingObjectsForMeasureLine(indexOfLastMeasureLine, indexOfMeasureLine,
                    newMeasureObjectsByMeasureIndex, previousMeasureObjectForEachStaff, indexOfMeasure,
                    newMeasureObjectForEachStaff, ref tmpWidestPartNameLengthForLine, ref tmpSheetWidthForMeasures);

                StretchAndPositionReloadedMeasuresInLine(indexOfMeasureLine, indexOfFirstMeasureInLine,
                    indexOfLastMeasureInLine, newMeasureObjectsByMeasureIndex, stretchMultiplier,
                    sheetWidthForMeasures, widestPartNameLengthForLine);

                // The next line's running widths start from the moved measure. They are read after
                // its secondary widths may have been recalculated for the clef and key added
                // above.
                var mObjCopy = newMeasureObjectForEachStaff[0];
                currentLineNotesWidth = mObjCopy.DesiredNotesWidth;
                currentLineSecondaryElementsWidth = mObjCopy.SecondaryElementsWidths.TotalWidth;

                // -1 means the call did not compute new values, which happens when part names are
                // off. The previous values are then kept.
                if (tmpWidestPartNameLengthForLine != -1f)
                {
                    widestPartNameLengthForLine = tmpWidestPartNameLengthForLine;
                }

                if (tmpSheetWidthForMeasures != -1f)
                {
                    sheetWidthForMeasures = tmpSheetWidthForMeasures;
                }

                // The cursor's x returns to the left edge for the next line. The positioning call
                // has already moved y down past the finished line.
                DynamicValuesConfig.Position.x = -SheetConfig.SheetWidth / 2;

                indexOfMeasureLine++;
                indexOfFirstMeasureInLine = indexOfLastMeasureInLine + 1;
            }

            previousMeasureObjectForEachStaff = newMeasureObjectForEachStaff;
        }

        // The last line is only shrunk when it is too wide, and is otherwise left at its natural
        // width. The staff background width passed below is capped at the real line width, so a
        // short last line ends at its last measure.
        double stretchMultiplierForLastLine;
        if (currentLineNotesWidth + currentLineSecondaryElementsWidth > sheetWidthForMeasures)
        {
            stretchMultiplierForLastLine =
                (sheetWidthForMeasures - currentLineSecondaryElementsWidth) / currentLineNotesWidth;
        }
        else
        {
            stretchMultiplierForLastLine = 1;
        }

        var width = Mathf.Min(sheetWidthForMeasures,
            (float)(currentLineNotesWidth + currentLineSecondaryElementsWidth));

        StretchAndPositionReloadedMeasuresInLine(indexOfMeasureLine, indexOfFirstMeasureInLine,
            newMeasureObjectsByMeasureIndex.Count - 1, newMeasureObjectsByMeasureIndex,
            stretchMultiplierForLastLine, width, widestPartNameLengthForLine);

        // Each staff object gets a fresh list built from the new columns, up to the score's
        // measure count. Destroyed old objects drop out here.
        for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
        {
            var staffObj = staffObjects[indexOfStaffObject];
            staffObj.MeasureObjects = new List<MeasureObject>();

            for (var measureIndex = 0; measureIndex < Score.AllStaves[0].Measures.Count; measureIndex++)
            {
                staffObj.MeasureObjects.Add(newMeasureObjectsByMeasureIndex[measureIndex][indexOfStaffObject]);
            }
        }

        // The number of lines changed. Backgrounds past the last line are trimmed, surplus part
        // objects are removed, and the sheet background is resized. On a first build the old value
        // is -1, so this always runs.
        if (newMeasureObjectsByMeasureIndex.Last()[0].IndexOfMeasureLine != indexOfLastMeasureLine)
        {
            for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
            {
                staffObjects[indexOfStaffObject].DeleteExcessStaffBackgrounds(
                    newMeasureObjectsByMeasureIndex.Last()[0].IndexOfMeasureLine + 1);
            }

            if (SheetConfig.DrawPartName)
            {
                DeleteExcessPartObjects(indexOfMeasureLine);
            }

            SetupSheetBackground();
        }

        // Tie and slur pools are left out here, because ProcessAllTiesAndSlurs destroys and
        // recreates them right after.
        ScorePools.DisableUnusedObjectsExceptTiesAndSlurs();
        ProcessAllTiesAndSlurs();

        OnScoreReload?.Invoke();
    }

    private void CreateMissingObjectsForMeasureLine(
        int oldIndexOfLastMeasureLine, int indexOfMeasureLine, List<MeasureObject[]> newMeasureObjectsByMeasureIndex,
        MeasureObject[] previousMeasureObjectForEachStaff, int m, MeasureObject[] newMeasureObjectForEachStaff,
        ref float widestPartNameLengthForNextLine, ref float sheetWidthForMeasuresForNextLine)
    {
        var needsRecalculation = false;
        for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
        {
            MeasureObject newMeasureObj = newMeasureObjectForEachStaff[indexOfStaffObject];
            MeasureObject previousMeasureObj = previousMeasureObjectForEachStaff[indexOfStaffObject];

            if (SheetConfig.DrawPartName)
            {
                var staffIndex = Score.CreateStaffIndex(staffObjectIndexToStaffIndex[indexOfStaffObject]);
                // Part objects are appended in staff order. This keeps each line's slice in the
                // order that StretchAndPositionReloadedMeasuresInLine reads them.
                if (staffIndex.StaffIndexInPart == 0 && indexOfMeasureLine + 1 > oldIndexOfLastMeasureLine)
                {
                    var part = Score.Parts[staffIndex.PartIndex];
                    var partObj = ScorePools.PartObjects.GetWithoutActivating();
                    partObj.Setup(transform, part, true, drawOnlyBrackets);

                    partObjects.Add(partObj);
                }

                if (indexOfStaffObject == staffObjects.Count - 1)
                {
                    widestPartNameLengthForNextLine =
                        Mathf.Min(CalculateWidestPartName(indexOfMeasureLine + 1), SheetConfig.PartNameMaxWidth);
                    sheetWidthForMeasuresForNextLine = SheetConfig.SheetWidth - (SheetConfig.PartNameSpacePaddingX +
                                                                                 widestPartNameLengthForNextLine +
                                                                                 SheetConfig.PartNameBracketWidth);
                }
            }

            if (newMeasureObj.Clef == null)
            {
                // Passing true marks the measure as starting a line, so it gets a clef even when
                // the previous measure has the same one.
                newMeasureObj.ProcessClef(previousMeasureObj, true);
                if (newMeasureObj.Clef != null)
                {
                    needsRecalculation = true;
                    newMeasureObj.ApplySkinToClef();
                }
            }

            if (newMeasureObj.KeySignature == null)
            {
                newMeasureObj.ProcessKeySignature(previousMeasureObj, true);
                if (newMeasureObj.KeySignature != null)
                {
                    needsRecalculation = true;
                    newMeasureObj.ApplySkinToKeySignature();
                }
            }
        }

        // Only this measure's secondary widths change, because of the added clef or key signature.
        if (needsRecalculation)
        {
            ScoreCalculations.CalculateSecondaryElementsWidths(newMeasureObjectsByMeasureIndex, m, SheetConfig);
        }
    }

    /// <summary>
    /// Keeps one part object per visible part for each line up to indexOfMeasureLine and destroys
    /// the rest from the end. Example: with 3 visible parts and a last line index of 1, 6 are kept,
    /// so 9 entries lose their last 3.
    /// </summary>
    private void DeleteExcessPartObjects(int indexOfMeasureLine)
    {
        var numberOfPartsVisible = GetNumberOfVisibleParts();
        var amountToRemove = partObjects.Count - (indexOfMeasureLine + 1) * numberOfPartsVisible;
        for (var i = partObjects.Count - amountToRemove; i < partObjects.Count; i++)
        {
            partObjects[i].DestroyPart();
        }

        partObjects.RemoveRange(partObjects.Count - amountToRemove, amountToRemove);
    }

    /// <summary>
    /// Places one line, one staff object at a time. For each staff it puts the part name at the
    /// cursor, moves x past the name area, then stretches, indexes and positions each measure of
    /// the line, and creates or reuses that line's staff background. After each staff the cursor
    /// moves down, and x returns to where it started.
    /// </summary>
    private void StretchAndPositionReloadedMeasuresInLine(int indexOfMeasureLine, int indexOfFirstMeasureInLine,
        int indexOfLastMeasureInLine, List<MeasureObject[]> newMeasureObjectsForEachStaff, double stretchMultiplier,
        float staffWidth, float widestPartNameLength)
    {
        var numberOfPartsVisible = GetNumberOfVisibleParts();
        // This line's part objects start at the same slice that CalculateWidestPartName reads.
        var indexOfPartObj = indexOfMeasureLine * numberOfPartsVisible;

        var originalX = DynamicValuesConfig.Position.x;
        for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
        {
            var staffIndex = Score.CreateStaffIndex(staffObjectIndexToStaffIndex[indexOfStaffObject]);
            if (SheetConfig.DrawPartName && staffIndex.StaffIndexInPart == 0)
            {
                partObjects[indexOfPartObj].PositionPartObject(DynamicValuesConfig.Position.x,
                    DynamicValuesConfig.Position.y, Score.Parts[staffIndex.PartIndex], widestPartNameLength,
                    SheetConfig);
                indexOfPartObj++;
            }

            DynamicValuesConfig.Position.x += widestPartNameLength + SheetConfig.PartNameSpacePaddingX +
                                              SheetConfig.PartNameBracketWidth;
            StaffObject staffObj = staffObjects[indexOfStaffObject];

            for (var indexOfMeasure = indexOfFirstMeasureInLine; indexOfMeasure <= indexOfLastMeasureInLine; indexOfMeasure++)
            {
                MeasureObject measureObj = newMeasureObjectsForEachStaff[indexOfMeasure][indexOfStaffObject];
                measureObj.StretchToFit(stretchMultiplier);

                measureObj.IndexInMeasureLine = indexOfMeasure - indexOfFirstMeasureInLine;
                measureObj.IndexOfMeasureLine = indexOfMeasureLine;

                // The previous measure is the previous column even across a line break. Only
                // measure 0 has none, and PositionMeasure chains each measure's position off it.
                MeasureObject previousMeasureObj = indexOfMeasure == 0
                    ? null
                    : newMeasureObjectsForEachStaff[indexOfMeasure - 1][indexOfStaffObject];
                measureObj.PositionMeasure(previousMeasureObj);
            }

            staffObj.CreateOrReuseStaffBackgroundLine(staffSprite, indexOfMeasureLine, staffWidth, widestPartNameLength);
            // With several staves, the gap after a staff depends on whether it is the last staff
            // of its part. Then comes half a staff height and the margin for the next staff's
            // centre.
            if (staffObjects.Count > 1)
            {
                if (staffIndex.StaffIndexInPart == Score.Parts[staffIndex.PartIndex].Staves.Count - 1)
                {
                    DynamicValuesConfig.Position.y -= SheetConfig.MultipleStavesYSpaceBetweenParts;
                }
                else
                {
                    DynamicValuesConfig.Position.y -= SheetConfig.MultipleStavesYSpaceBetweenStaves;
                }

                DynamicValuesConfig.Position.y -= SheetConfig.StaffHeight / 2 + SheetConfig.StaffVerticalMargin;
            }

            DynamicValuesConfig.Position.x = originalX;
        }

        // The part gap was already applied after the last staff, so only the rest of the line gap
        // is added. Example: a line gap of 60 and a part gap of 40 add 20 more. A single staff
        // adds the line gap plus half a staff and its margin.
        if (staffObjects.Count > 1)
        {
            DynamicValuesConfig.Position.y -= SheetConfig.MultipleStavesYSpaceBetweenMeasureLines -
                                              SheetConfig.MultipleStavesYSpaceBetweenParts;
        }
        else
        {
            DynamicValuesConfig.Position.y -= SheetConfig.SingleStaffYSpaceBetweenMeasureLines;
            DynamicValuesConfig.Position.y -= SheetConfig.StaffHeight / 2 + SheetConfig.StaffVerticalMargin;
        }
    }

    /// <summary>
    /// Reads this line's slice of partObjects, so that slice must already exist. The widest
    /// preferred width is scaled by PartNameTextScale. An empty slice gives 0.
    /// </summary>
    private float CalculateWidestPartName(int indexOfMeasureLine)
    {
        var widestPartName = 0f;
        var numberOfPartsVisible = GetNumberOfVisibleParts();
        for (var indexOfPartObj = indexOfMeasureLine * numberOfPartsVisible;
            indexOfPartObj < indexOfMeasureLine * numberOfPartsVisible + numberOfPartsVisible;
            indexOfPartObj++)
        {
            var partNameLength = partObjects[indexOfPartObj].GetPreferredWidth();
            if (partNameLength > widestPartName)
            {
                widestPartName = partNameLength;
            }
        }

        return widestPartName * SheetConfig.PartNameTextScale;
    }

    private MeasureObject CreateReloadedMeasure(int measureIndex, MeasureObject previousMeasureObj,
        int staffObjectIndex)
    {
        var staffObj = staffObjects[staffObjectIndex];

        // InstantiateMeasure parents the pooled measure under DynamicValuesConfig.Parent, so that
        // value must point at the staff first.
        DynamicValuesConfig.Parent = staffObj.transform;
        var measureObj =
            InstantiateMeasure(staffObjectIndexToStaffIndex[staffObjectIndex], measureIndex);
        // -1 marks the measure as not yet placed on a line. This also keeps the line-start clef
        // check in ReloadMeasures away from new measures.
        measureObj.IndexOfMeasureLine = -1;
        measureObj.IndexInMeasureLine = -1;

        measureObj.InstantiateMeasureContents(previousMeasureObj, SheetConfig, DynamicValuesConfig, staffObjectIndex);
        measureObj.ApplySkin();

        return measureObj;
    }

    #endregion Creation

    /// <summary>
    /// Updates accidentals in place for the given measures in every staff, without any new layout.
    /// The indexes are read twice, so they must be re-enumerable. The first pass removes every
    /// alteration object before any accidentals are reloaded.
    /// </summary>
    public void ReloadMeasurePitches(IEnumerable<int> measureIndexes)
    {
        foreach (var measureIndex in measureIndexes)
        {
            for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
            {
                foreach (var noteObj in staffObjects[indexOfStaffObject].MeasureObjects[measureIndex].NoteObjects)
                {
                    var countNotesInTie = noteObj.GetNoteObjectCount();
                    for (var tieNoteIndex = 0; tieNoteIndex < countNotesInTie; tieNoteIndex++)
                    {
                        noteObj.GetNoteObject(tieNoteIndex).DestroyAlter();
                    }
                }
            }
        }

        foreach (var measureIndex in measureIndexes)
        {
            for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
            {
                var measureObj = staffObjects[indexOfStaffObject].MeasureObjects[measureIndex];
                var previousMeasureObj =
                    measureIndex == 0 ? null : staffObjects[indexOfStaffObject].MeasureObjects[measureIndex - 1];

                measureObj.Measure = Score.AllStaves[staffObjectIndexToStaffIndex[indexOfStaffObject]].Measures[measureIndex];
                // The cursor is set to the measure's left edge and vertical position, so the
                // reloaded accidentals are placed relative to where the measure already is.
                DynamicValuesConfig.Position.x = measureObj.transform.localPosition.x - measureObj.GetActualWidth() / 2;
                DynamicValuesConfig.Position.y = measureObj.transform.localPosition.y;

                FiguresInstantiator.ReloadAccidentalsInMeasure(measureObj);
                measureObj.PositionMeasure(previousMeasureObj);

                measureObj.ApplySkin();
            }
        }

        // Pooled line and alteration objects that are no longer used are deactivated once all
        // measures are done.
        ScorePools.LinesBehind.DeactivateUnusedObjects();
        ScorePools.DisableUnusedAlterObjects();
    }

    /// <summary>
    /// Rebinds existing measure and note objects to the model's current measures and notes, with no
    /// new layout. Only the measures reported as changed are touched, per staff. If no staff
    /// reports changes, it returns at once.
    /// </summary>
    public void RestoreNoteReferences()
    {
        if (!Score.AllStaves.Any(staff => staff.Changes.HasChanges()))
        {
            return;
        }

        var measureIndexesChangedInAllStaves = Score.CalculateChangedMeasureIndexes();
        for (var indexOfStaffObject = 0; indexOfStaffObject < staffObjects.Count; indexOfStaffObject++)
        {
            var staffIndexInScore = staffObjectIndexToStaffIndex[indexOfStaffObject];
            var staff = Score.AllStaves[staffIndexInScore];
            // The changed-index lists are indexed by score staff index, not by staff object index.
            var measureIndexesChanged = measureIndexesChangedInAllStaves[staffIndexInScore];
            foreach (var indexOfMeasure in measureIndexesChanged)
            {
                var measureObj = staffObjects[indexOfStaffObject].MeasureObjects[indexOfMeasure];
                measureObj.Measure = staff.Measures[indexOfMeasure];

                foreach (var noteObj in measureObj.NoteObjects)
                {
                    // Each note and every note reached through its tie notes looks up its model
                    // note again by its stored index.
                    noteObj.Note = staff[noteObj.NoteIndex.NoteIndexStruct];
                    var countNotesInTie = noteObj.GetNoteObjectCount();
                    for (var tieNoteIndex = 0; tieNoteIndex < countNotesInTie; tieNoteIndex++)
                    {
                        var tieNoteObj = noteObj.GetNoteObject(tieNoteIndex);
                        tieNoteObj.Note = staff[tieNoteObj.NoteIndex.NoteIndexStruct];
                    }
                }
            }
        }
    }

    #region User configuration changes

    /// <summary>
    /// Does nothing when the setting is unchanged. Otherwise it reskins all measures and recolours
    /// ties separately.
    /// </summary>
    public void SetEnabledNoteColors(bool isEnabled)
    {
        if (ScoreSettings.Active.UseNoteColors == isEnabled)
        {
            return;
        }

        ScoreSettings.Active.UseNoteColors = isEnabled;

        ReSkinSheet();
        UpdateColorOfAllTies();
    }

    public void SetEnabledNoteFaces(bool isEnabled)
    {
        if (ScoreSettings.Active.UseNoteFaces == isEnabled)
        {
            return;
        }

        ScoreSettings.Active.UseNoteFaces = isEnabled;

        // Tilting depends on the note-face setting, so it is recalculated before the notes are
        // tilted again.
        DynamicValuesConfig.DoTiltNotes = ShouldTiltNotes();

        ReTiltNotes();
        ResetNoteFaces();
    }

    public void SetEnabledNoteAnimations(bool isEnabled)
    {
        if (ScoreSettings.Active.UseNoteAnimations == isEnabled)
        {
            return;
        }

        ScoreSettings.Active.UseNoteAnimations = isEnabled;

        ResetNoteFaces();
    }

    /// <summary>
    /// Switching sheet type rebuilds everything, because it changes the staff sprite and the rules
    /// for ties and slurs.
    /// </summary>
    public void SetEnabledRhythmicSheet(bool isEnabled)
    {
        if (ScoreSettings.Active.UseRhythmicSheet == isEnabled)
        {
            return;
        }

        ScoreSettings.Active.UseRhythmicSheet = isEnabled;
        ReloadScore();
    }

    /// <summary>
    /// Notes tilt unless the Large skin is shown with note faces.
    /// </summary>
    public bool ShouldTiltNotes()
    {
        return DynamicValuesConfig.SkinType != SheetSkinType.Large || !ScoreSettings.Active.UseNoteFaces;
    }

    public void ReTiltNotes()
    {
        // The same rotation, identity when tilting is off, is passed to every note.
        var rotation = DynamicValuesConfig.DoTiltNotes ? SheetConfig.NoteTiltRotation : Quaternion.identity;
        foreach (var staffObj in staffObjects)
        {
            foreach (var measureObj in staffObj.MeasureObjects)
            {
                foreach (var noteObj in measureObj.NoteObjects)
                {
                    noteObj.TiltNote(ref rotation);
                }
            }
        }
    }

    #endregion User configuration changes

    /// <summary>
    /// Gives a world-space rectangle centred on the sheet background, using its world scale as its
    /// size. It needs a background created by an earlier reload.
    /// </summary>
    public Rect GetSheetBounds()
    {
        float width = SheetBackgroundTransform.lossyScale.x;
        float height = SheetBackgroundTransform.lossyScale.y;
        return new Rect(
            SheetBackgroundTransform.position.x - width / 2,
            SheetBackgroundTransform.position.y - height / 2,
            width,
            height);
    }

    public void ReSkinSheet()
    {
        foreach (var staffObj in staffObjects)
        {
            foreach (var measureObj in staffObj.MeasureObjects)
            {
                measureObj.ApplySkin();
            }
        }
    }

    public void ResetNoteFaces()
    {
        foreach (var staffObj in staffObjects)
        {
            foreach (var measureObj in staffObj.MeasureObjects)
            {
                measureObj.SetNoteFaces();
            }
        }

        ScorePools.AnimatedNotesBodies.DeactivateUnusedObjects();
    }

    #region Info

    /// <summary>
    /// Trims both texts and stores them in the model and on screen. The collider is resized a frame
    /// later, once the text has rendered.
    /// </summary>
    public void UpdateScoreInfo(string scoreTitleText, string scoreAuthorText, string hexcolor)
    {
        Score.Title = scoreTitleText.Trim();
        scoreTitle.GetComponent<TextMeshPro>().text = Score.Title;

        Score.Author = scoreAuthorText.Trim();
        scoreAuthor.GetComponent<TextMeshPro>().text = Score.Author;

        Score.HexColor = hexcolor;

        StartCoroutine(SetColliderSize());
    }

    /// <summary>
    /// Title and author are read from the displayed text, and the colour from the model.
    /// </summary>
    public void GetScoreInfo(out string scoreTitle, out string scoreAuthor, out string hexColor)
    {
        scoreTitle = this.scoreTitle.GetComponent<TextMeshPro>().text;
        scoreAuthor = this.scoreAuthor.GetComponent<TextMeshPro>().text;
        hexColor = Score.HexColor;
    }

    #endregion Info

    /// <summary>
    /// Picks the staff sprite for the current sheet type. Each type's sprite is generated from
    /// SheetConfig on first use and cached for this object.
    /// </summary>
    private void SetStaffBackground()
    {
        var rhythmic = ScoreSettings.Active.UseRhythmicSheet;
        Sprite newStaffSprite;
        if (rhythmic)
        {
            if (rhythmicStaffSprite == null)
            {
                rhythmicStaffSprite = StaffTextureGenerator.GenerateSprite(SheetConfig, rhythmic);
            }

            newStaffSprite = rhythmicStaffSprite;
        }
        else
        {
            if (normalStaffSprite == null)
            {
                normalStaffSprite = StaffTextureGenerator.GenerateSprite(SheetConfig, rhythmic);
            }

            newStaffSprite = normalStaffSprite;
        }

        if (staffSprite != newStaffSprite)
        {
            staffSprite = newStaffSprite;
        }
    }

    private IEnumerator SetColliderSize()
    {
        // Waits until the end of the frame so GetRenderedValues reflects the text that was just
        // set.
        yield return Yielders.EndOfFrame;

        Vector2 titleValues = scoreTitle.GetComponent<TextMeshPro>().GetRenderedValues();
        Vector2 authorValues = scoreAuthor.GetComponent<TextMeshPro>().GetRenderedValues();

        var maxWidth = titleValues.x > authorValues.x ? titleValues.x : authorValues.x;

        float offset;

        var colliderHeightMargin = 60f;
        var colliderWidthMargin = 80f;
        // With no author shown, the collider covers only the title, and the offset moves its
        // centre toward it. Otherwise it covers title, gap and author. Example: widths 300 and
        // 200, title rect 50, author 20 and padding 10 give a collider of 380 by 140.
        if (authorValues.y <= 0)
        {
            authorValues.y = 0;

            offset = (scoreAuthor.rect.height - authorValues.y) / 2 + (scoreTitle.rect.height - titleValues.y) / 2;

            colliderHeightMargin += titleValues.y;
        }
        else
        {
            offset = (scoreAuthor.rect.height - authorValues.y) / 2;
            colliderHeightMargin += scoreTitle.rect.height + authorValues.y + SheetConfig.SheetInfoBetweenPadding;
        }

        infoCollider.offset = new Vector2(0, offset);
        infoCollider.size = new Vector2(maxWidth + colliderWidthMargin, colliderHeightMargin);

        if (!infoCollider.enabled)
        {
            infoCollider.enabled = true;
        }
    }

    /// <summary>
    /// Needs the prefab's first child to be the title, its second the author, and a BoxCollider2D
    /// on its root.
    /// </summary>
    private void InstantiateScoreInfo()
    {
        if (scoreInfoPrefab == null)
        {
            return;
        }

        InfoParent = Instantiate(scoreInfoPrefab, transform);

        scoreTitle = (RectTransform) InfoParent.GetChild(0);
        scoreAuthor = (RectTransform) InfoParent.GetChild(1);
        infoCollider = InfoParent.GetComponent<BoxCollider2D>();

        scoreTitle.GetComponent<TextMeshPro>().text = Score.Title;

        scoreAuthor.GetComponent<TextMeshPro>().text = Score.Author;
    }

    private void PositionScoreInfo()
    {
        if (InfoParent == null)
        {
            return;
        }

        Rect titleRect = scoreTitle.rect;
        Rect authorRect = scoreAuthor.rect;
        var y = -SheetConfig.SheetPadding - SheetConfig.SheetInfoTopPadding;
        // Places the block below the top padding with z set to 5. Its height, title plus gap plus
        // author, is what ReloadMeasures reads to start the first line.
        InfoParent.localPosition = new Vector3(0, y - titleRect.height - SheetConfig.SheetInfoBetweenPadding / 2, 5);
        InfoParent.sizeDelta = new Vector3(0, titleRect.height + SheetConfig.SheetInfoBetweenPadding + authorRect.height, 0);

        // The title is centred above the block's middle and the author below it, half a gap apart.
        scoreTitle.localPosition = new Vector3(0, titleRect.height / 2 + SheetConfig.SheetInfoBetweenPadding / 2, 0);
        scoreAuthor.localPosition = new Vector3(0, -SheetConfig.SheetInfoBetweenPadding / 2 - authorRect.height / 2, 0);

        StartCoroutine(SetColliderSize());
    }

    /// <summary>
    /// The background's scale is its size. Height runs from the top down to the last staff's last
    /// measure, plus half a staff and the padding. Example: measure y of -800, staff 40 and padding
    /// 30 give 850. With an extra bottom padding of 50, the scale is 900 high and the centre is at
    /// y -450.
    /// </summary>
    private void SetupSheetBackground()
    {
        if (SheetBackgroundTransform == null)
        {
            SheetBackgroundTransform = ScorePools.SheetBackgrounds.GetWithoutActivating();
            SheetBackgroundTransform.SetParent(transform, false);
        }

        var sheetPadding = SheetConfig.SheetPadding;
        var width = SheetConfig.SheetWidth + 2 * sheetPadding;
        var height = -staffObjects.Last().MeasureObjects.Last().transform.localPosition.y
                     + SheetConfig.StaffHeight / 2 + sheetPadding;

        SheetBackgroundTransform.localScale =
            new Vector3(width, height + SheetConfig.SheetBottomExtraPadding, 1);
        SheetBackgroundTransform.SetLocalPositionY(-height / 2 - SheetConfig.SheetBottomExtraPadding / 2);
    }

    #region Destroy

    /// <summary>
    /// Hands the staff and part objects back through their destroy methods and sets the lists to
    /// null, so the next ReloadMeasures builds from scratch.
    /// </summary>
    private void DestroyScore()
    {
        if (staffObjects != null)
        {
            foreach (var staffObj in staffObjects)
            {
                staffObj.DestroyStaff();
            }

            staffObjects = null;
        }

        if (partObjects != null)
        {
            foreach (var partObj in partObjects)
            {
                partObj.DestroyPart();
            }

            partObjects = null;
        }

        if (InfoParent != null)
        {
            Destroy(InfoParent.gameObject);
        }
    }

    #endregion Destroy

    /// <summary>
    /// The caller must set DynamicValuesConfig.Parent first, because the pooled measure is parented
    /// to it.
    /// </summary>
    private MeasureObject InstantiateMeasure(int staffIndexInScore, int measureIndex)
    {
        var measureObj = ScorePools.MeasureObjects.GetWithoutActivating();
        measureObj.transform.SetParent(DynamicValuesConfig.Parent, false);
        measureObj.Score = Score;
        measureObj.Measure = Score.AllStaves[staffIndexInScore].Measures[measureIndex];
        measureObj.MeasureIndex = measureIndex;
        measureObj.StaffIndexInScore = staffIndexInScore;

        return measureObj;
    }

    /// <summary>
    /// First removes every tie and slur from all base and chord notes. Then it makes one pass in
    /// staff order and then measure order, so the open tie starters and the open slur starter carry
    /// across measures and staves. Pooled objects left unused are disabled at the end.
    /// </summary>
    public void ProcessAllTiesAndSlurs()
    {
        foreach (var staffObj in staffObjects)
        {
            foreach (var measureObj in staffObj.MeasureObjects)
            {
                foreach (var noteObj in measureObj.NoteObjects)
                {
                    noteObj.DestroyTiesAndSlurs();
                    if (noteObj.IsChord)
                    {
                        for (var chordNoteIndex = 0; chordNoteIndex < noteObj.ChordNoteObjects.Count; chordNoteIndex++)
                        {
                            noteObj.ChordNoteObjects[chordNoteIndex].DestroyTiesAndSlurs();
                        }
                    }
                }
            }
        }

        tieStarters.Clear();
        NoteObject slurStarter = null;

        foreach (var staffObj in staffObjects)
        {
            foreach (var measureObj in staffObj.MeasureObjects)
            {
                ProcessNoteTiesAndSlurs(measureObj, ref slurStarter, tieStarters);
            }
        }

        ScorePools.DisableUnusedTieAndSlurObjects();
    }

    /// <summary>
    /// Recolours only the tie pieces owned by notes that start a tie. Each uses the starting note's
    /// pitch step when note colours are on, and white otherwise.
    /// </summary>
    public void UpdateColorOfAllTies()
    {
        foreach (var staffObj in staffObjects)
        foreach (var measureObj in staffObj.MeasureObjects)
        {
            foreach (var noteObj in measureObj.NoteObjects)
            {
                var countNotesInTie = noteObj.GetNoteObjectCount();
                for (var tieNoteIndex = 0; tieNoteIndex < countNotesInTie; tieNoteIndex++)
                {
                    var tieNoteObj = noteObj.GetNoteObject(tieNoteIndex);
                    if (tieNoteObj.Ties == null)
                    {
                        continue;
                    }

                    var tieColor = ScoreSettings.Active.UseNoteColors
                        ? NoteUtils.ToneToColor(tieNoteObj.Note.Pitch.Step)
                        : Color.white;
                    foreach (var tie in tieNoteObj.Ties)
                    {
                        tie.GetComponent<SpriteRenderer>().color = tieColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each tie note, an end of tie searches the open starters from newest to oldest for the
    /// same pitch on a different base note, ties the two, and drops that starter. The start-of-tie
    /// check comes after the end check, so a note that both ends and starts a tie first closes the
    /// earlier one and then opens its own. Slurs are handled after the ties, and only outside the
    /// rhythmic sheet.
    /// </summary>
    private void ProcessNoteTiesAndSlurs(MeasureObject measureObj, ref NoteObject slurStarter, List<NoteObject> tieStarters)
    {
        var staffIndexInScore = measureObj.StaffIndexInScore;
        foreach (var noteObj in measureObj.NoteObjects)
        {
            var countNotesInTie = noteObj.GetNoteObjectCount();
            for (var tieNoteIndex = 0; tieNoteIndex < countNotesInTie; tieNoteIndex++)
            {
                var secondNote = noteObj.GetNoteObject(tieNoteIndex);
                if (secondNote.Note.IsEndOfTie)
                {
                    if (ScoreSettings.Active.UseRhythmicSheet && noteObj.IsChord)
                    {
                        // In the rhythmic sheet a chord is handled through its last tie note.
                        // Moving the index to the end also makes this note's loop finish after
                        // this pass.
                        tieNoteIndex = countNotesInTie - 1;
                        secondNote = noteObj.GetNoteObject(tieNoteIndex);
                    }

                    if (secondNote.Note.IsEndOfTie)
                    {
                        for (var i = tieStarters.Count - 1; i >= 0; i--)
                        {
                            NoteObject firstNote = tieStarters[i];
                            if (secondNote.Note.Pitch.Equals(firstNote.Note.Pitch) &&
                                !secondNote.NoteIndex.IsSameBaseNote(firstNote.NoteIndex))
                            {
                                if (ScoreSettings.Active.UseRhythmicSheet)
                                {
                                    var areNotesConsecutiveInOrder = Score.AllStaves[staffIndexInScore]
                                        .AreNotesConsecutiveInOrder(firstNote.NoteIndex.NoteIndexStruct,
                                            secondNote.NoteIndex.NoteIndexStruct);
                                    // In the rhythmic sheet, a starter that does not come directly
                                    // before this note is dropped for good, and the search goes on
                                    // to older starters.
                                    if (!areNotesConsecutiveInOrder)
                                    {
                                        tieStarters.RemoveAt(i);
                                        continue;
                                    }

                                    var parentFirstNoteIndex = firstNote.NoteIndex;
                                    parentFirstNoteIndex.IndexInChord = -1;

                                    var parentFirstNote = this[parentFirstNoteIndex];
                                    // Two chords that are not fully tied get no tie at all. The
                                    // chord's pitches are removed from the open starters instead.
                                    if (parentFirstNote.IsChord && noteObj.IsChord &&
                                        !parentFirstNote.Note.IsChordFullyTiedTo(noteObj.Note))
                                    {
                                        RemoveChordsPitchesFromTieStarters(noteObj, tieStarters);
                                        break;
                                    }
                                }

                                var tieColor = ScoreSettings.Active.UseNoteColors && !ScoreSettings.Active.UseRhythmicSheet
                                    ? NoteUtils.ToneToColor(firstNote.Note.Pitch.Step)
                                    : Color.white;
                                firstNote.Ties = CreateTieOrSlurBetween(staffIndexInScore, firstNote, secondNote,
                                    ScorePools.Ties, tieColor);
                                // Each piece records the note that owns it, which is the first
                                // note of the tie.
                                foreach (var obj in firstNote.Ties)
                                {
                                    obj.NoteObject = firstNote;
                                }

                                tieStarters.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }

                if (secondNote.Note.IsStartOfTie)
                {
                    tieStarters.Add(secondNote);
                }
            }

            if (ScoreSettings.Active.UseRhythmicSheet)
            {
                continue;
            }

            // The end of a slur is handled before its start, so one note can close a slur and open
            // the next. An end with no open slur is logged and skipped.
            if (noteObj.Note.IsEndOfSlur)
            {
                if (slurStarter == null)
                {
                    Debug.LogError($"End of slur ({noteObj.NoteIndex}) but no starter!");
                }
                else
                {
                    slurStarter.Slurs = CreateTieOrSlurBetween(staffIndexInScore, slurStarter, noteObj,
                        ScorePools.Slurs);
                    foreach (var obj in slurStarter.Slurs)
                    {
                        obj.NoteObject = slurStarter;
                    }

                    slurStarter = null;
                }
            }

            if (noteObj.Note.IsStartOfSlur)
            {
                // A second start while a slur is open is logged, and the new note replaces the
                // open starter.
                if (slurStarter != null)
                {
                    Debug.LogError($"Slur within a slur at ({noteObj.NoteIndex})!");
                }

                slurStarter = noteObj;
            }
        }
    }

    /// <summary>
    /// For each chord member, removes the newest open starter with the same pitch, so at most one
    /// starter goes per member.
    /// </summary>
    private void RemoveChordsPitchesFromTieStarters(NoteObject noteObj, List<NoteObject> tieStarters)
    {
        for (var i = 0; i < noteObj.ChordNoteObjects.Count; i++)
        {
            NoteObject chordNoteObj = noteObj.ChordNoteObjects[i];
            for (var j = tieStarters.Count - 1; j >= 0; j--)
            {
                NoteObject firstNote = tieStarters[j];
                if (chordNoteObj.Note.Pitch.Equals(firstNote.Note.Pitch))
                {
                    tieStarters.RemoveAt(j);
                    break;
                }
            }
        }
    }

    public List<DecoratorObject> CreateTieOrSlurBetween(int staffIndexInScore, NoteObject noteObj1, NoteObject noteObj2,
        ObjectPool<DecoratorObject> pool, Color? color = null)
    {
        bool isInvertedChord;
        if (noteObj1.IsChord)
        {
            isInvertedChord = noteObj1.IsInverted;
            if (isInvertedChord)
            {
                noteObj1 = noteObj1.ChordNoteObjects[0];
                if (noteObj2.IsChord)
                {
                    noteObj2 = noteObj2.ChordNoteObjects[0];
                }
            }
            else
            {
                noteObj1 = noteObj1.ChordNoteObjects.Last();
                if (noteObj2.IsChord)
                {
                    noteObj2 = noteObj2.ChordNoteObjects.Last();
                }
            }
        }
        else if (noteObj2.IsChord)
        {
            isInvertedChord = noteObj2.IsInverted;
            if (isInvertedChord)
            {
                noteObj2 = noteObj2.ChordNoteObjects[0];
            }
            else
            {
                noteObj2 = noteObj2.ChordNoteObjects.Last();
            }
        }
        else
        {
            // For two single notes, the first note decides whether the arc is flipped.
            isInvertedChord = noteObj1.IsInverted;
        }

        var firstNoteSpotPosition = noteObj1.transform.position;
        var secondNoteSpotPosition = noteObj2.transform.position;

        var staffObjectIndex = staffIndexToStaffObjectIndexList[staffIndexInScore];

        var measureIndex1 = noteObj1.NoteIndex.MeasureIndex;
        var measureIndex2 = noteObj2.NoteIndex.MeasureIndex;
        var lineDistance = staffObjects[staffObjectIndex].MeasureObjects[measureIndex2].IndexOfMeasureLine -
                           staffObjects[staffObjectIndex].MeasureObjects[measureIndex1].IndexOfMeasureLine;

        var tieOrSlurColor = color ?? Color.white;

        if (lineDistance == 0)
        {
            var delta = secondNoteSpotPosition - firstNoteSpotPosition;
            var xDistance = delta.magnitude;
            // The angle comes from the slope between the two notes, converted from radians to
            // degrees.
            var zRot = 180 / Mathf.PI * Mathf.Atan((delta.y) / (delta.x));

            DecoratorObject tieOrSlurObject = GetSkinnedTieOrSlur(pool, tieOrSlurColor);
            PositionTie(tieOrSlurObject.transform, noteObj1.transform, firstNoteSpotPosition, xDistance,
                zRot, isInvertedChord, true);

            return new List<DecoratorObject>() {tieOrSlurObject};
        }

        const int tieSpotsOnEachSide = 2;

        // The sheet edges are computed from this object's local scale so they can be compared with
        // the notes' world x positions.
        Vector2 scale = transform.localScale;

        // Space for part names is subtracted only when some part has a non-empty name and names
        // are drawn. The width used is that of the second note's line.
        var showsPartNames = false;
        for (var i = 0; i < Score.Parts.Count; i++)
        {
            if (!String.IsNullOrEmpty(Score.Parts[i].Name))
            {
                showsPartNames = true;
                break;
            }
        }

        var partNameLength = 0f;
        if (showsPartNames && SheetConfig.DrawPartName)
        {
            var staffObjectIndex2 = staffIndexToStaffObjectIndexList[staffIndexInScore];
            var indexOfMeasureLine2 =
                staffObjects[staffObjectIndex2].MeasureObjects[measureIndex2].IndexOfMeasureLine;

            partNameLength = Mathf.Min(CalculateWidestPartName(indexOfMeasureLine2), SheetConfig.PartNameMaxWidth);
        }

        var sheetStartPosition = -SheetConfig.SheetWidth * scale.x / 2;
        var sheetEndPosition = SheetConfig.SheetWidth * scale.x / 2;

        // From here on this counts only the full lines between the two notes.
        lineDistance -= 1;

        var newTieSlurObjs = new List<DecoratorObject>(tieSpotsOnEachSide + lineDistance);

        DecoratorObject endTie = GetSkinnedTieOrSlur(pool, tieOrSlurColor);
        // The first piece runs from the first note to the right sheet edge, plus the configured
        // extra space.
        float endTieXDistance = sheetEndPosition - firstNoteSpotPosition.x
                                                 + SheetConfig.SpaceAfterMeasuresWhenTieIsInTwoStaffLinesTopStaff *
                                                 scale.x;
        PositionTie(endTie.transform, noteObj1.transform, firstNoteSpotPosition, endTieXDistance, 0, isInvertedChord,
            true);
        newTieSlurObjs.Add(endTie);

        DecoratorObject endTie2 = GetSkinnedTieOrSlur(pool, tieOrSlurColor);
        // The second piece ends at the second note and is right-aligned. Its start is the left
        // edge, moved by the configured space minus the part-name width.
        float endTie2XDistance = secondNoteSpotPosition.x - sheetStartPosition +
                                 (SheetConfig.SpaceAfterMeasuresWhenTieIsInTwoStaffLinesBottomStaff -
                                  partNameLength) * scale.x;
        PositionTie(endTie2.transform, noteObj2.transform, secondNoteSpotPosition, endTie2XDistance, 0,
            isInvertedChord, false);
        newTieSlurObjs.Add(endTie2);

        float initialY =
            staffObjects[staffIndexToStaffObjectIndexList[staffIndexInScore]].MeasureObjects[measureIndex1].transform
                .position.y;
        // Each middle piece moves down one staff height plus the between-staves gap, and sits a
        // third of a staff below that line's reference y.
        for (var i = 0; i < lineDistance; i++)
        {
            initialY -= (SheetConfig.StaffHeight +
                         SheetConfig.MultipleStavesYSpaceBetweenStaves) * scale.y;
            DecoratorObject fullTieSlur = GetSkinnedTieOrSlur(pool, tieOrSlurColor);
            float xDistance = sheetEndPosition - sheetStartPosition;
            Vector3 tieSpot = new Vector3(sheetStartPosition,
                initialY - SheetConfig.StaffHeight / 3 * scale.y,
                0);
            PositionTie(fullTieSlur.transform, noteObj1.transform, tieSpot, xDistance, 0, isInvertedChord, true);

            newTieSlurObjs.Add(fullTieSlur);
        }

        return newTieSlurObjs;
    }

    /// <summary>
    /// A pooled piece gets its sprite only the first time it is used, chosen by its type. Its
    /// colour is set every time.
    /// </summary>
    private DecoratorObject GetSkinnedTieOrSlur(ObjectPool<DecoratorObject> pool, Color tieOrSlurColor)
    {
        DecoratorObject obj = pool.GetWithoutActivating();
        var sr = obj.GetComponent<SpriteRenderer>();
        if (sr.sprite == null)
        {
            if (obj.Type == DecoratorType.Tie)
            {
                DynamicValuesConfig.Skinner.LoadTie(sr);
            }
            else
            {
                DynamicValuesConfig.Skinner.LoadSlur(sr);
            }
        }

        sr.color = tieOrSlurColor;

        return obj;
    }

    /// <summary>
    /// The collider is off while the piece is reparented to the note and moved, and is turned back
    /// on afterwards. With alignLeft false, pos marks the right end, so the start moves left by the
    /// length. The piece sits 1.5 note-spot heights above the note when inverted and below it
    /// otherwise. The x scale is the wanted length divided by the note's and the score's local x
    /// scales, and the y scale's sign flips the arc.
    /// </summary>
    private void PositionTie(Transform t, Transform parent, Vector3 pos, float xScale, float zRotation,
        bool isInverted, bool alignLeft)
    {
        var col = t.GetComponent<Collider2D>();
        col.enabled = false;

        t.SetParent(parent, false);
        pos.x += alignLeft ? 0 : -xScale;
        pos.y += (isInverted ? 1.5f : -1.5f) * SheetConfig.HeightOfNoteSpots * transform.localScale.y;
        t.position = pos;
        t.localScale = new Vector3(xScale / (parent.localScale.x * transform.localScale.x),
            (isInverted ? -8 : 8),
            1);
        t.localRotation = Quaternion.Euler(0, 0, zRotation);

        col.enabled = true;
    }

    /// <summary>
    /// Counts the visible parts. Part-object slices, line maps and the bracket setting all depend
    /// on this number.
    /// </summary>
    private int GetNumberOfVisibleParts()
    {
        var numberOfPartsVisible = 0;
        for (var i = 0; i < Score.Parts.Count; i++)
        {
            if (Score.Parts[i].IsVisible)
            {
                numberOfPartsVisible++;
            }
        }

        return numberOfPartsVisible;
    }
}
