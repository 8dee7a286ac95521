/*
 * The measure's on-sheet object. It works out note spacing from note lengths, builds its pooled
 * visuals, lays them out left to right, answers pointer hover queries, skins its visuals and
 * returns them to pools. The expected order is CalculateDesiredWidthFromNotes, then StretchToFit,
 * which sets ActualNotesWidth. InstantiateMeasureContents stores sheetConfig and
 * dynamicValuesConfig, then PositionMeasure runs, because GetActualWidth and every Position or
 * Skin helper read those values. PositionMeasure treats dynamicValuesConfig.Position as a cursor
 * shared across measures: it converts the cursor into local space, lets each element advance it,
 * then converts it back shifted by the measure's width. DestroyMeasure returns every created piece
 * to its pool and nulls the references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MeasureObject : ClickableSheetElement {
    /// <summary>
    /// The factor NoteOffsets are currently scaled by. StretchToFit divides by it to rescale
    /// offsets, and it is reset to 1 when widths are recomputed or the measure is destroyed.
    /// </summary>
    [NonSerialized] public double CurrentStretchMultiplier = 1;
    [NonSerialized] public Score Score;
    [NonSerialized] public Measure Measure;
    [NonSerialized] public int MeasureIndex;
    [NonSerialized] public int StaffIndexInScore;

    //#Visuals
    [NonSerialized] public new Transform transform;
    [NonSerialized] public SpriteRenderer Highlight;
    [NonSerialized] public Transform MeasureNumber;
    [NonSerialized] public ClefObject Clef;
    [NonSerialized] public TimeSignatureObject TimeSignature;
    [NonSerialized] public KeySignatureObject KeySignature;
    [NonSerialized] public BpmObject Bpm;
    [NonSerialized] public Transform StartBar, EndBar;
    [NonSerialized] public MeasureBarType StartBarType, EndBarType;
    [NonSerialized] public RepeatEndingObject RepeatEndingBracket;

    /// <summary>
    /// Pointer y is clamped to this many note spots above and below the middle line.
    /// </summary>
    public const int MaxNoteSpotIndex = 20;

    //#Note-Related
    [NonSerialized] public List<NoteObject> NoteObjects;
    [NonSerialized] public int IndexOfMeasureLine;
    [NonSerialized] public int IndexInMeasureLine;
    [NonSerialized] public List<BeamGroup> BeamGroups;
    [NonSerialized] public List<IndexRange> TupletGroups;
    /// <summary>
    /// The x of each note relative to the first note, with the first entry 0, scaled by the current
    /// stretch.
    /// </summary>
    [NonSerialized] public List<float> NoteOffsets;
    [NonSerialized] public float DesiredNotesWidth;
    [NonSerialized] public float ActualNotesWidth;

    [NonSerialized] public MeasureSecondaryElementsWidths SecondaryElementsWidths;

    private SheetConfig sheetConfig;
    private DynamicValuesConfig dynamicValuesConfig;

    //#Properties
    public NoteObject this[int noteIndexInMeasure] {
        get => NoteObjects[noteIndexInMeasure];
        set => NoteObjects[noteIndexInMeasure] = value;
    }

    /// <summary>
    /// Example: note lengths 2, 1 and 1 give offsets 0, 2 and 3. DesiredNotesWidth is 3, or 4 when
    /// LastEventConsumesSpace adds the last note's length.
    /// </summary>
    public float CalculateDesiredWidthFromNotes(SheetConfig sheetConfig, Func<Note, SheetConfig, float> getNoteVisualLength) {
        NoteOffsets = GetSimpleOffsetsInX(Measure.Notes, sheetConfig, getNoteVisualLength);
        // A fresh offset list is unstretched, so the multiplier goes back to 1.
        CurrentStretchMultiplier = 1;
        DesiredNotesWidth = NoteOffsets.Last();
        if (sheetConfig.LastEventConsumesSpace)
            DesiredNotesWidth += getNoteVisualLength(Measure.Notes.Last(), sheetConfig);
        return DesiredNotesWidth;
    }

    private static List<float> GetSimpleOffsetsInX(List<Note> notes, SheetConfig sheetConfig, Func<Note, SheetConfig, float> getNoteVisualLength) {
        List<float> offsets = new List<float>();
        if (notes.Count > 0) {
            float currentOffset = 0;
            // Each note's offset is the sum of the lengths before it, so the last note's own
            // length is not included. No notes gives an empty list.
            for (int i = 0; i < notes.Count - 1; i++) {
                offsets.Add(currentOffset);
                currentOffset += getNoteVisualLength(notes[i], sheetConfig);
            }
            offsets.Add(currentOffset);
        }
        return offsets;
    }

    public void AdjustOffsetsFromDesiredNotesWidth(float targetDesiredNotesWidth) {
        // Scales the offsets to the target width but leaves DesiredNotesWidth as it is. Example:
        // desired 4 and target 8 double every offset.
        float ratio = targetDesiredNotesWidth / DesiredNotesWidth;
        for (int i = 0; i < NoteOffsets.Count; i++) {
            NoteOffsets[i] *= ratio;
        }
    }

    public float GetDesiredWidth() {
        return DesiredNotesWidth + SecondaryElementsWidths.TotalWidth;
    }

    /// <summary>
    /// Valid only after StretchToFit; before that ActualNotesWidth is whatever was last set.
    /// </summary>
    public float GetActualWidth() {
        return ActualNotesWidth + SecondaryElementsWidths.TotalWidth;
    }

    public void StretchToFit(double stretchMultiplier) {
        double oldStretch = CurrentStretchMultiplier;
        CurrentStretchMultiplier = stretchMultiplier;
        // An empty-width measure keeps its offsets and only records the new multiplier.
        if (DesiredNotesWidth == 0) {
            ActualNotesWidth = 0;
            return;
        }
        ActualNotesWidth = (float)(DesiredNotesWidth * stretchMultiplier);

        if (stretchMultiplier == oldStretch) return;
        for (int i = 0; i < NoteOffsets.Count; i++) {
            // Offsets are rescaled by the ratio of new to old stretch, so repeated calls do not
            // compound. Example: an offset of 12 at stretch 1.2 becomes 15 at stretch 1.5, which
            // is base 10 times 1.5.
            NoteOffsets[i] = (float)(NoteOffsets[i] * stretchMultiplier / oldStretch);
        }
    }

    //#Raycasting

    public SheetActionsUtils.MeasureHoverData CalculateHoverData_Note(Vector3 worldPos, SheetConfig sheetConfig, NoteObject sourceNote, bool xIsFromSource = false, SheetActionsUtils.MeasureHoverData hoverData = null) {
        // A passed-in hoverData is cleared and reused.
        if (hoverData == null) hoverData = new SheetActionsUtils.MeasureHoverData();
        else hoverData.Clear();

        Vector3 pos = transform.InverseTransformPoint(worldPos);

        //change pos.x to snap to the closest note 
        float noteOffset = NoteObjects[0].transform.localPosition.x;
        int index;
        if (xIsFromSource) {
            index = sourceNote.NoteIndex.NoteIndexInMeasure;
            hoverData.NoteIndexInMeasure = index;
        }
        else {
            // The left-hand note is used for time snapping; the next note becomes the hovered note
            // only when it is closer in x.
            index = BinarySearchClosestNoteToLeftX(pos.x);
            hoverData.NoteIndexInMeasure = index;
            //linear search necessary since the closest note to the left may not be the closest overall
            if (index < NoteOffsets.Count - 1 && Mathf.Abs(pos.x - noteOffset - NoteOffsets[index + 1]) < Mathf.Abs(pos.x - noteOffset - NoteOffsets[index]))
                hoverData.NoteIndexInMeasure++;
        }
        // Snapping uses the left-hand index even when the hovered index was moved up by one.
        CalculateSnappingPositionX(pos.x - noteOffset, Measure, index, NoteOffsets, ActualNotesWidth, out float xSnapPosition, out hoverData.TimeToInsertNote);
        // The snap counts as a gap between notes when the snapped x is more than 0.1 away from the
        // hovered note's offset.
        hoverData.IsOverSnappingSpace = Mathf.Abs(NoteOffsets[hoverData.NoteIndexInMeasure] - xSnapPosition) > 0.1f;

        //snap pos.x to the note's position
        xSnapPosition += noteOffset;

        float y;

        // Rhythmic sheets keep the pointer on the middle line and use the clef's middle pitch.
        // Non-rest source notes snap y to note spots, and rests use the rest height of sourceNote,
        // so sourceNote is needed unless the sheet is rhythmic.
        if (ScoreSettings.Active.UseRhythmicSheet) {
            y = 0;
            hoverData.Pitch = new Pitch(Measure.Clef.OctaveOfMiddleNote(), Measure.Clef.ClefType.ToneOfMiddleNote());
        }
        else if (!sourceNote.Note.IsRest) {
            //change pos.y to snap to the closest note spot
            int tone = Mathf.RoundToInt(pos.y / sheetConfig.HeightOfNoteSpots);

            if (tone > MaxNoteSpotIndex) tone = MaxNoteSpotIndex;
            else if (tone < -MaxNoteSpotIndex) tone = -MaxNoteSpotIndex;

            hoverData.Pitch = new Pitch(Measure.Clef.OctaveOfMiddleNote(), Measure.Clef.ClefType.ToneOfMiddleNote() + tone);
            hoverData.Pitch.NormalizePitch();

            //snap pos.y to the note's position
            y = tone * sheetConfig.HeightOfNoteSpots;

            NoteObject noteObj = this[hoverData.NoteIndexInMeasure];

            if (noteObj.IsChord) {
                // For chords, the hovered chord member is the one nearest the pointer in both
                // axes.
                hoverData.IndexInChord = LinearSearchClosestNoteInChord(pos, noteObj);
            }
        }
        else {
            y = FiguresInstantiator.CalculateRestPosition(sourceNote, sheetConfig.HeightOfNoteSpots, sheetConfig.NoteScale);
        }

        //make world
        hoverData.WorldPosition = transform.TransformPoint(new Vector3(xSnapPosition, y, -1f));
        return hoverData;
    }

    public static void CalculateSnappingPositionX(float xPosition, Measure measure, int noteIndexInMeasure, List<float> noteOffsets, float notesWidth, out float xSnapPosition, out float snapTime) {
        // Pointer x at or left of the first offset always snaps to time 0 at x 0.
        if (xPosition <= noteOffsets[0]) {
            snapTime = 0;
            xSnapPosition = 0;
        }
        else {
            DivideTimeSignatureForSnapping(measure.TimeSignature, out float snappingSpaceLength, out int nSnappingSpaces);

            float selectedNoteLocalPos = noteOffsets[noteIndexInMeasure];
            float selectedNoteWidth;
            if (noteIndexInMeasure == noteOffsets.Count - 1) {
                // The last note has no next offset, so its width is the rest of the notes width
                // after the last offset.
                selectedNoteWidth = notesWidth - (noteOffsets.Last() - noteOffsets[0]);
            }
            else {
                selectedNoteWidth = noteOffsets[noteIndexInMeasure + 1] - selectedNoteLocalPos;
            }
            float selectedNoteTime = measure.CalculateTimeOfNoteAt(noteIndexInMeasure);
            float selectedNoteLength = measure.Notes[noteIndexInMeasure].Length.Value;

            //time that pointer is pointing to
            float exactTime = selectedNoteTime + (xPosition - selectedNoteLocalPos) / selectedNoteWidth * selectedNoteLength;

            float min = float.PositiveInfinity;

            //get an initial distance for comparison
            float fractionDuration = selectedNoteTime;

            // A note that starts off the snap grid first counts its own start as a candidate, then
            // moves to the next grid point.
            if (selectedNoteTime % snappingSpaceLength > Measure.Eps) {
                //if the current note doesn't land exactly on a snap space, check distance to the right
                min = fractionDuration;
                fractionDuration += snappingSpaceLength - selectedNoteTime % snappingSpaceLength;
            }

            //check the rest of the snap spaces
            float endTime = selectedNoteTime + selectedNoteLength;
            // Grid points inside the note are tested, with Eps so the note's end is not counted as
            // inside. Example: snap length 1, note at time 0.5 with length 2, offset 5 and width
            // 8, pointer x 8: exact time 1.25 snaps to 1, which is x 7.
            while (fractionDuration < endTime - Measure.Eps) {
                if (Mathf.Abs(fractionDuration - exactTime) < Mathf.Abs(min - exactTime)) {
                    min = fractionDuration;
                }
                fractionDuration += snappingSpaceLength;
            }

            //if the note in question is not the last note, also check the start of the next note
            if (noteIndexInMeasure < measure.Notes.Count - 1 && Mathf.Abs(endTime - exactTime) < Mathf.Abs(min - exactTime)) {
                min = endTime;
            }

            snapTime = min;
            xSnapPosition = selectedNoteLocalPos + selectedNoteWidth * (snapTime - selectedNoteTime) / selectedNoteLength;
        }
    }

    public static void DivideTimeSignatureForSnapping(TimeSignature ts, out float snappingSpaceLength, out int nSnappingSpaces) {
        nSnappingSpaces = ts.NBeats;
        snappingSpaceLength = ts.BeatValue;
        // The beat count is halved, rounding up, and the beat length doubled until at most 8
        // spaces remain. Example: 12 beats give 6 spaces of twice the beat value; 17 give 9, then
        // 5, with four times the beat value.
        while (nSnappingSpaces > 8) {
            nSnappingSpaces = (int)Mathf.Ceil(nSnappingSpaces / 2f);
            snappingSpaceLength *= 2;
        }
    }

    public SheetActionsUtils.MeasureHoverData CalculateHoverData_Decorator(Vector3 worldPos, bool snapOnRests, SheetActionsUtils.MeasureHoverData hoverData = null) {
        if (hoverData == null) hoverData = new SheetActionsUtils.MeasureHoverData();
        else hoverData.Clear();

        Vector3 pos = transform.InverseTransformPoint(worldPos);

        // Decorators attach to the note whose x is closest to the pointer.
        hoverData.NoteIndexInMeasure = BinarySearchClosestNoteX(pos.x);
        NoteObject noteObj = this[hoverData.NoteIndexInMeasure];

        // The 10-unit x offset is applied to every snapped decorator position. A rest that is not
        // snappable leaves the pointer's world position unchanged.
        if (!noteObj.Note.IsRest || snapOnRests) {
            float noteObjX = noteObj.transform.localPosition.x - 10f;
            float noteObjY = noteObj.transform.localPosition.y;

            if (noteObj.IsChord) {
                hoverData.IndexInChord = LinearSearchClosestNoteInChord(pos, noteObj);

                NoteObject chordNote = noteObj.ChordNoteObjects[hoverData.IndexInChord];

                // A chord member's offset is relative to its chord parent, so it is added to the
                // parent's position.
                noteObjX += chordNote.transform.localPosition.x;
                noteObjY += chordNote.transform.localPosition.y;
            }

            hoverData.WorldPosition = transform.TransformPoint(new Vector3(noteObjX, noteObjY, -1f));
        }
        else {
            hoverData.WorldPosition = worldPos;
        }

        return hoverData;
    }

    public SheetActionsUtils.MeasureHoverData CalculateHoverData_RepeatSign(Vector3 worldPos, RepeatSignType repeatSignType, int repeatSignMeasureIndex, int previousRepeatSignMeasureIndex, int nextRepeatSignMeasureIndex, int repeatEndingStartMeasureIndex,
        out DragRepeatSignState dragRepeatSignState, out int finalDestinationMeasureIndex, SheetActionsUtils.MeasureHoverData hoverData = null) {

        if (hoverData == null) hoverData = new SheetActionsUtils.MeasureHoverData();
        else hoverData.Clear();

        Vector3 pos = transform.InverseTransformPoint(worldPos);

        int indexChange;
        // Pointer x above 0 is the right half of the measure. A start sign over the right half
        // moves to the next measure, and an end sign over the left half moves to the previous one.
        // Example: a start sign over the right of measure 4 targets measure 5.
        if (pos.x > 0) {
            indexChange = repeatSignType == RepeatSignType.Start ? 1 : 0;
        }
        else {
            indexChange = repeatSignType == RepeatSignType.End ? -1 : 0;
        }

        finalDestinationMeasureIndex = MeasureIndex;
        if (finalDestinationMeasureIndex >= 0 && finalDestinationMeasureIndex <= Score.AllStaves[0].Measures.Count - 1) {
            finalDestinationMeasureIndex += indexChange;
        }

        dragRepeatSignState = CalculateFinalValuesForRepeatSignSnapping(repeatSignMeasureIndex, finalDestinationMeasureIndex, repeatSignType, previousRepeatSignMeasureIndex, nextRepeatSignMeasureIndex, repeatEndingStartMeasureIndex);

        float x, y;
        // Drags that are not allowed follow the pointer freely. Other drags snap to the measure's
        // left or right edge on the centre line.
        if (dragRepeatSignState == DragRepeatSignState.OverlappingAnotherSection || dragRepeatSignState == DragRepeatSignState.BeforeOrAfterCorrespondentSign) {
            x = pos.x;
            y = pos.y;
        }
        else {
            x = pos.x > 0 ? GetActualWidth() / 2f : -GetActualWidth() / 2f;
            y = 0;
        }

        hoverData.WorldPosition = transform.TransformPoint(new Vector3(x, y, -1f));
        return hoverData;
    }

    /// <summary>
    /// Classifies a repeat-sign drag. A target of -1, or the sign's own measure, yields
    /// Nothing. A target between the neighbouring repeat signs is Successful. A target at or past
    /// the outer neighbour (at or left of the previous index for a start, at or right of the next
    /// index for an end) is OverlappingAnotherSection; one past the inner neighbour (right of the
    /// next index for a start, left of the previous index for an end) is
    /// BeforeOrAfterCorrespondentSign.
    /// </summary>
    public static DragRepeatSignState CalculateFinalValuesForRepeatSignSnapping(int repeatSignMeasureIndex, int finalDestinationMeasureIndex, RepeatSignType repeatSignType, int previousRepeatSignMeasureIndex, int nextRepeatSignMeasureIndex, int repeatSectionNumberMeasureIndex) {
        // Example for a start sign at 3 with neighbours 1 and 6: target 5 is Successful, 1 is
        // OverlappingAnotherSection and 7 is BeforeOrAfterCorrespondentSign.
        if (finalDestinationMeasureIndex == -1 || finalDestinationMeasureIndex == repeatSignMeasureIndex) return DragRepeatSignState.Nothing;

        if (repeatSignType == RepeatSignType.Start) {
            if (finalDestinationMeasureIndex > previousRepeatSignMeasureIndex && finalDestinationMeasureIndex <= nextRepeatSignMeasureIndex) return DragRepeatSignState.Successful;
            if (finalDestinationMeasureIndex <= previousRepeatSignMeasureIndex) return DragRepeatSignState.OverlappingAnotherSection;
            return DragRepeatSignState.BeforeOrAfterCorrespondentSign;
        }
        else {
            if (finalDestinationMeasureIndex >= nextRepeatSignMeasureIndex || finalDestinationMeasureIndex < previousRepeatSignMeasureIndex) {
                if (finalDestinationMeasureIndex >= nextRepeatSignMeasureIndex) return DragRepeatSignState.OverlappingAnotherSection;
                return DragRepeatSignState.BeforeOrAfterCorrespondentSign;
            }
            return DragRepeatSignState.Successful;
        }
    }

    public SheetActionsUtils.MeasureHoverData CalculateHoverData_RepeatEnding(Vector3 worldPos, SheetConfig sheetConfig, SheetActionsUtils.MeasureHoverData hoverData = null) {
        if (hoverData == null) hoverData = new SheetActionsUtils.MeasureHoverData();
        else hoverData.Clear();

        return hoverData;
    }

    //#Instantiation

    //#Instantiation-Main

    public MeasureObject InstantiateMeasureContents(MeasureObject previousMeasureObj, SheetConfig sheetConfig, DynamicValuesConfig config, int staffObjectIndex) {
        // These stay stored for PositionMeasure and the skin methods.
        this.sheetConfig = sheetConfig;
        this.dynamicValuesConfig = config;

        //measure number
        MeasureNumber = InstantiateText(transform, (MeasureIndex + 1).ToString());

        //highlight
        Highlight = InstantiateMeasureHighlight(transform);

        //repeat endings
        ProcessRepeatEndings(previousMeasureObj);

        //start bar
        ProcessMeasureStartBar();

        //clef
        ProcessClef(previousMeasureObj);

        //key signature
        ProcessKeySignature(previousMeasureObj);

        //time signature
        ProcessTimeSignature(previousMeasureObj);

        //tempo
        if (staffObjectIndex == 0) {
            ProcessTempo(previousMeasureObj);
        }

        //notes
        Transform previousParent = config.Parent;
        config.Parent = transform;
        NoteObjects = FiguresInstantiator.InstantiateNotesInMeasure(this, MeasureIndex, sheetConfig, config);
        config.Parent = previousParent;

        //end bar
        ProcessMeasureEndBar();

        return this;
    }

    public void PositionMeasure(MeasureObject previousMeasureObj) {
        // The measure transform sits at its centre, so child positions run from minus half the
        // width to plus half the width.
        float measureWidth = GetActualWidth();
        Vector3 parentShift = new Vector3(measureWidth / 2f, 0, 0);
        Vector3 initialPos = dynamicValuesConfig.Position + parentShift;
        Vector3 initialHorizontalLinePos = dynamicValuesConfig.Position;
        // Example: width 20 and cursor at x 100 put the measure at 110, and the local cursor
        // starts at -10.
        dynamicValuesConfig.Position = -parentShift;

        // This is the right edge (10 in the example), where the end bar goes after the notes have
        // moved the cursor.
        float oldLeftXPos = dynamicValuesConfig.Position.x + measureWidth;

        //position measure number
        PositionText(MeasureNumber, sheetConfig.MeasureTextScale, dynamicValuesConfig.Position,
            sheetConfig.MeasureTextYOffset);

        //position highlight objects
        PositionMeasureHighlight(Highlight, measureWidth);

        //position repeat endings
        ProcessRepeatEndingsPosition();

        //position start bar
        ProcessMeasureStartBarPosition();

        //position clef
        ProcessClefPosition();

        //position tempo
        ProcessTempoPosition();

        //position key signature
        ProcessKeySignaturePosition(previousMeasureObj);

        //position time signature
        ProcessTimeSignaturePosition();

        //position notes
        dynamicValuesConfig.Position.x += sheetConfig.SpaceBeforeNotes;

        // A mismatch is logged with its indices and positioning still goes ahead.
        if (NoteObjects.Count != Measure.Notes.Count)
            Debug.LogError("staff index in score: " + StaffIndexInScore + "\n" +
                "measure index: " + MeasureIndex + "\n" +
                "measure object notes count: " + NoteObjects.Count + "\n" +
                "measure notes count: " + Measure.Notes.Count);

        List<float> offsetsInY = FiguresVerticalSpacer.GetOffsetsInY(Measure.Notes, Measure.Clef, sheetConfig);
        FiguresInstantiator.PositionNotesInMeasure(this, offsetsInY, sheetConfig, dynamicValuesConfig);

        //position end bar
        dynamicValuesConfig.Position.x = oldLeftXPos;
        ProcessMeasureEndBarPosition();

        ////apply local positioning again to offset the change performed on this.Position
        dynamicValuesConfig.Position = initialHorizontalLinePos + dynamicValuesConfig.Position + parentShift;

        // localPosition is written only when it changed.
        if (initialPos != transform.localPosition) transform.localPosition = initialPos;
    }


    //#Skin management

    public void ApplySkin() {
        //note colors
        foreach (NoteObject noteObj in NoteObjects) {
            ApplySkinToNoteObject(noteObj);
        }

        //clef
        ApplySkinToClef();

        //measure bars
        if (StartBar != null) {
            // Repeat signs are skinned part by part: dots through the skinner and both bars in the
            // separator colour. A simple bar only gets the separator colour.
            if (StartBarType == MeasureBarType.RepeatStart) {
                RepeatSignObject repeatSignObj = StartBar.GetComponent<RepeatSignObject>();
                dynamicValuesConfig.Skinner.LoadDot(repeatSignObj.UpperDot.GetComponent<SpriteRenderer>());
                dynamicValuesConfig.Skinner.LoadDot(repeatSignObj.LowerDot.GetComponent<SpriteRenderer>());
                repeatSignObj.ThinVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
                repeatSignObj.ThickVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
            }
            else {
                StartBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
            }
        }

        ApplySkinToEndBar();

        //key signature
        ApplySkinToKeySignature();
    }

    /// <summary>
    /// Each EndBarType has its own parts to colour, so this must match the type set when EndBar was
    /// created.
    /// </summary>
    public void ApplySkinToEndBar() {
        if (EndBar != null) {
            if (EndBarType == MeasureBarType.RepeatEnd) {
                RepeatSignObject repeatSignObj = EndBar.GetComponent<RepeatSignObject>();
                dynamicValuesConfig.Skinner.LoadDot(repeatSignObj.UpperDot.GetComponent<SpriteRenderer>());
                dynamicValuesConfig.Skinner.LoadDot(repeatSignObj.LowerDot.GetComponent<SpriteRenderer>());
                repeatSignObj.ThinVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
                repeatSignObj.ThickVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
                return;
            }
            if (EndBarType == MeasureBarType.ScoreEnd) {
                ScoreEndSignObject scoreEndSignObj = EndBar.GetComponent<ScoreEndSignObject>();
                scoreEndSignObj.ThinVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
                scoreEndSignObj.ThickVerticalBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
                return;
            }
            EndBar.GetComponent<SpriteRenderer>().color = SheetSprites.Instance.SeparatorsColor;
        }
    }

    public void ApplySkinToKeySignature() {
        if (KeySignature != null) {
            int fifths = Measure.KeySignature.Fifths;
            for (int i = 0; i < KeySignature.Accidentals.Count; i++) {
                SpriteRenderer accidental = KeySignature.Accidentals[i].GetComponent<SpriteRenderer>();
                // The sprite follows this measure's fifths, the same rule that chose naturals,
                // sharps or flats at creation.
                if (fifths == 0) {
                    dynamicValuesConfig.Skinner.LoadNatural(accidental);
                }
                else if (fifths > 0) {
                    dynamicValuesConfig.Skinner.LoadSharp(accidental);
                }
                else {
                    dynamicValuesConfig.Skinner.LoadFlat(accidental);
                }
            }
        }
    }

    public void ApplySkinToClef() {
        if (Clef != null) {
            // Skins the clef sprite for its clef type, and also the octave sprite when one exists.
            dynamicValuesConfig.Skinner.LoadClef(Clef.Clef, Measure.Clef.ClefType);

            if (Clef.OctaveChange != null) {
                dynamicValuesConfig.Skinner.LoadOctaveChange(Clef.OctaveChange);
            }
        }
    }

    public void SetNoteFaces() {
        // Note colour is switched off on the faces when UseNoteColors is off.
        foreach (NoteObject noteObj in NoteObjects)
            noteObj.SetNoteFace(
                ScoreSettings.Active.UseNoteFaces,
                ScoreSettings.Active.UseNoteAnimations,
                !ScoreSettings.Active.UseNoteColors);
    }

    //#Destruction

    public void DestroyMeasure() {
        foreach (NoteObject noteObj in NoteObjects) {
            noteObj.DestroyNote();
        }
        if (Highlight != null) {
            // The highlight renderer is disabled before it goes back to its pool.
            Highlight.enabled = false;
            ScorePools.MeasureHighlights.AddWithoutDeactivating(Highlight);
        }
        if (MeasureNumber != null) ScorePools.Texts.AddWithoutDeactivating(MeasureNumber);

        // The helpers below null each reference after pooling, so a second DestroyMeasure finds
        // them empty.
        DestroyClef();

        if (TimeSignature != null) {
            ScorePools.TimeSignatures.AddWithoutDeactivating(TimeSignature);
            TimeSignature = null;
        }
        DestroyKeySignature();

        if (Bpm != null) {
            ScorePools.Bpms.AddWithoutDeactivating(Bpm);
            Bpm = null;
        }

        if (StartBar != null) {
            // The pool is chosen by StartBarType, because a repeat sign and a simple bar come from
            // different pools.
            if (StartBarType == MeasureBarType.RepeatStart)
                ScorePools.RepeatSigns.AddWithoutDeactivating(StartBar.GetComponent<RepeatSignObject>());
            else
                ScorePools.SimpleMeasureBars.AddWithoutDeactivating(StartBar);
            StartBar = null;
        }

        DestroyEndBar();

        DestroyRepeatEnding();

        CurrentStretchMultiplier = 1;

        // The measure itself goes back to its pool last, after all its parts.
        ScorePools.MeasureObjects.AddWithoutDeactivating(this);
    }

    public void DestroyClef() {
        if (Clef != null) {
            if (Clef.OctaveChange != null) {
                // The octave sprite is a child of the clef and goes back to its own pool first.
                ScorePools.OctaveChanges.AddWithoutDeactivating(Clef.OctaveChange);
                Clef.OctaveChange = null;
            }
            ScorePools.Clefs.AddWithoutDeactivating(Clef);
            Clef = null;
        }
    }

    public void DestroyKeySignature() {
        if (KeySignature != null) {
            // Accidentals are released through the signature before the signature returns to its
            // pool.
            KeySignature.DestroyAccidentals();
            ScorePools.KeySignatures.AddWithoutDeactivating(KeySignature);
            KeySignature = null;
        }
    }

    public void DestroyEndBar() {
        if (EndBar != null) {
            // EndBarType selects the pool, so it must describe the current EndBar.
            if (EndBarType == MeasureBarType.RepeatEnd)
                ScorePools.RepeatSigns.AddWithoutDeactivating(EndBar.GetComponent<RepeatSignObject>());
            else if (EndBarType == MeasureBarType.ScoreEnd)
                ScorePools.ScoreEndSigns.AddWithoutDeactivating(EndBar.GetComponent<ScoreEndSignObject>());
            else
                ScorePools.SimpleMeasureBars.AddWithoutDeactivating(EndBar);
            EndBar = null;
        }
    }

    public void DestroyRepeatEnding() {
        if (RepeatEndingBracket != null) {
            // The bracket, optional number text and holder each return to their own pools.
            ScorePools.Brackets.AddWithoutDeactivating(RepeatEndingBracket.Bracket);
            RepeatEndingBracket.Bracket = null;
            if (RepeatEndingBracket.Text != null) {
                ScorePools.Texts.AddWithoutDeactivating(RepeatEndingBracket.Text.transform);
                RepeatEndingBracket.Text = null;
            }
            ScorePools.RepeatEndings.AddWithoutDeactivating(RepeatEndingBracket);
            RepeatEndingBracket = null;
        }
    }

    //#MeasureBar

    public void InstantiateSimpleBar() {
        // EndBarType is set together with EndBar so DestroyEndBar and ApplySkinToEndBar choose the
        // matching pool and skin path.
        EndBarType = MeasureBarType.Simple;
        EndBar = InstantiateMeasureBar(transform);
    }

    //#ScoreEndSign

    public void InstantiateScoreEndBar() {
        // Same pairing as the simple bar, with the score-end sign and its type.
        EndBarType = MeasureBarType.ScoreEnd;
        EndBar = InstantiateScoreEndSign(transform);
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig) {
        var parentScale = transform.localScale;
        // The inverse of the measure's scale is applied to the highlight so it cancels the parent
        // scale. Its size is the measure highlight's size multiplied by the original scale.
        // Example: x scale 2 gives local scale 0.5 and twice the Highlight width.
        parentScale.x = 1 / parentScale.x;
        parentScale.y = 1 / parentScale.y;

        highlight.transform.localScale = parentScale;
        var highlightSize = Highlight.size;
        highlightSize.x /= parentScale.x;
        highlightSize.y /= parentScale.y;
        highlight.SpriteRenderer.size = highlightSize;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType() {
        // Pointer hits on this element are reported as a sheet measure.
        return SheetActionsUtils.PointerHitType.SheetMeasure;
    }
}
