/*
 * Builds and places the per-measure furniture: repeat-ending brackets, start and end bars, clef,
 * key and time signatures, and tempo text. Each element has a Process method that decides from the
 * Measure data, and often from the previous measure, whether to instantiate it. A matching
 * Process…Position method places it. The Position methods run in PositionMeasure and move the
 * shared cursor dynamicValuesConfig.Position.x left to right. Several of them always add the
 * element's reserved width from SecondaryElementsWidths, even when nothing was created. Clef and
 * key signature creation can be forced so a measure shows them even when the previous measure has
 * the same ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MeasureObject {
    /// <summary>
    /// Builds a repeat-ending bracket numbered 1 and positions it at once, with both colours set to
    /// the given colour. It does not need Measure.RepeatEndingNumber to be set.
    /// </summary>
    public void FakeRepeatEndings(bool doCreateBracketBegin, bool doCreateBracketEnd, Color color) {
        ProcessRepeatEndings(doCreateBracketBegin, doCreateBracketEnd, 1);

        ProcessRepeatEndingsPosition();

        RepeatEndingBracket.SetColor(color, color);
    }

    private void ProcessRepeatEndings(MeasureObject previousMeasureObj) {
        if (Measure.RepeatEndingNumber > 0) {
            // A new bracket start (with number text) is drawn for the first measure, after a
            // repeat start, or when the ending number changes. Otherwise the bracket continues
            // from the previous measure.
            bool doCreateBracketBegin = previousMeasureObj == null || Measure.HasRepeatStart || Measure.RepeatEndingNumber != previousMeasureObj.Measure.RepeatEndingNumber;
            bool doCreateBracketEnd = Measure.HasRepeatEnd;

            ProcessRepeatEndings(doCreateBracketBegin, doCreateBracketEnd, Measure.RepeatEndingNumber);
        }
    }

    private void ProcessRepeatEndings(bool doCreateBracketBegin, bool doCreateBracketEnd, int repeatEndingNumber) {
        RepeatEndingBracket = ScorePools.RepeatEndings.GetWithoutActivating();
        RepeatEndingBracket.transform.SetParent(transform, false);

        // Only a bracket that begins in this measure gets an active box collider, so only the
        // numbered start can be hit by the pointer.
        RepeatEndingBracket.BoxCollider.enabled = doCreateBracketBegin;

        if (doCreateBracketBegin) {
            RepeatEndingBracket.Text = InstantiateText(RepeatEndingBracket.transform, repeatEndingNumber.ToString());
            // The number text is moved to the first child of the bracket object.
            RepeatEndingBracket.Text.SetAsFirstSibling();
        }

        RepeatEndingBracket.Bracket = ScorePools.Brackets.GetWithoutActivating();
        // Setup decides from the two flags whether the bracket draws its left hook, its right
        // hook, both or neither.
        RepeatEndingBracket.Bracket.Setup(RepeatEndingBracket.transform, doCreateBracketBegin, doCreateBracketEnd);
    }

    private void ProcessRepeatEndingsPosition() {
        if (RepeatEndingBracket == null) return;

        // Bracket coordinates are in the measure's local space, where x 0 is the measure centre,
        // so the left edge is minus half the width.
        Vector3 leftEdgePos = new Vector3(-GetActualWidth() / 2f, 0);
        if (RepeatEndingBracket.Text != null) {
            PositionText(RepeatEndingBracket.Text, sheetConfig.RepeatEndingTextScale, leftEdgePos,
                sheetConfig.RepeatEndingTextYOffset, sheetConfig.RepeatEndingTextXOffset);
        }

        float width = GetActualWidth();
        // Each condition shortens the bracket by 3%. Example: width 10 with a right hook gives
        // 9.7; if this is also ending 2 and the next measure has an ending, it gives 9.409.
        if (RepeatEndingBracket.Bracket.HasRight) {
            width *= .97f;
        }
        if (Measure.RepeatEndingNumber == 2 && MeasureIndex < Score.AllStaves[0].Measures.Count - 1 && Score.AllStaves[0].Measures[MeasureIndex + 1].RepeatEndingNumber > 0) {
            width *= .97f;
        }

        // The bracket is placed by its centre, so adding half the shortened width keeps its left
        // end on the measure's left edge.
        Vector3 ringPosition = new Vector3(leftEdgePos.x + width / 2f, sheetConfig.RepeatEndingLineYOffset);

        RepeatEndingBracket.Bracket.Position(ringPosition, width, sheetConfig.RepeatEndingBracketHeight,
            sheetConfig.RepeatEndingLineYScale, 0f);

        // SetupCollider runs after the bracket is placed.
        RepeatEndingBracket.SetupCollider();
    }

    private void ProcessMeasureStartBar() {
        if (Measure.HasRepeatStart) {
            StartBarType = MeasureBarType.RepeatStart;
            StartBar = InstantiateRepeatSign(transform, RepeatSignType.Start);
        }
        else {
            StartBarType = MeasureBarType.Simple;
            StartBar = InstantiateSimpleMeasureBar(transform);
        }
    }

    private void ProcessMeasureStartBarPosition() {
        if (StartBar == null) return;

        if (StartBarType == MeasureBarType.RepeatStart) {
            PositionRepeatSign(StartBar);

            // Only a repeat start can take horizontal space, and only when the config allows it. A
            // simple bar adds nothing to the cursor.
            if (sheetConfig.RepeatSignsConsumeSpace) {
                dynamicValuesConfig.Position.x += SecondaryElementsWidths.StartBarWidth;
            }
        }
        else {
            PositionSimpleMeasureBar(StartBar);
        }
    }

    public void ProcessClef(MeasureObject previousMeasureObj, bool forceCreate = false) {
        // Rhythmic sheets draw no clef, so Clef stays null and ProcessClefPosition only adds
        // ClefWidth.
        if (ScoreSettings.Active.UseRhythmicSheet) return;

        Clef clef = Measure.Clef;

        // Without forceCreate, a clef equal to the previous measure's clef is not drawn again.
        if (!forceCreate && previousMeasureObj != null && clef.Equals(previousMeasureObj.Measure.Clef))
            return;

        Clef = InstantiateClef(transform);
        // The octave-change sprite is created only for a non-zero octave change and is hung on the
        // clef.
        if (Measure.Clef.OctaveChange != 0) Clef.OctaveChange = InstantiateOctaveChange(Clef);
    }

    private void ProcessClefPosition() {
        if (Clef != null) {
            // SpaceBeforeClef is added only while the clef is placed, then taken off again. The
            // cursor then advances by ClefWidth alone, which is added even when no clef exists.
            dynamicValuesConfig.Position.x += sheetConfig.SpaceBeforeClef;
            positionClef(Clef, Measure.Clef.ClefType);
            int octaveChange = 0;
            if (Measure.Clef.OctaveChange != 0) {
                PositionOctaveChange(Clef, Measure.Clef.OctaveChange);
                octaveChange = Measure.Clef.OctaveChange;
            }
            // The renderer and collider size depend on the octave change, which is 0 when there is
            // none.
            Clef.SetRendererAndColliderSize(octaveChange, sheetConfig, Measure.Clef.ClefType);
            dynamicValuesConfig.Position.x -= sheetConfig.SpaceBeforeClef;
        }

        dynamicValuesConfig.Position.x += SecondaryElementsWidths.ClefWidth;
    }

    private void ProcessTempo(MeasureObject previousMeasureObj) {
        var bpm = Measure.Bpm;

        // No label is drawn for a bpm of zero or below, or for the same bpm as the previous
        // measure. Example: 120 after 100 gives the text "120bpm".
        if (bpm <= 0 || previousMeasureObj != null && bpm == previousMeasureObj.Measure.Bpm)
            return;
        Bpm = InstantiateBpm(transform, bpm + "bpm");
    }

    private void ProcessTempoPosition() {
        if (Bpm != null) {
            // The tempo text sits at the current cursor plus its y offset and does not move the
            // cursor.
            Bpm.Setup();
            PositionText(Bpm.transform, sheetConfig.TempoTextScale, dynamicValuesConfig.Position,
                sheetConfig.TempoTextYOffset);
        }
    }

    private void ProcessTimeSignature(MeasureObject previousMeasureObj) {
        TimeSignature ts = Measure.TimeSignature;

        // Without a previous measure the time signature is always drawn; otherwise only when it
        // differs.
        if (previousMeasureObj != null && ts.Equals(previousMeasureObj.Measure.TimeSignature))
            return;

        TimeSignature = InstantiateTimeSignature(transform, ts.NBeats, ts.Beat);
    }

    private void ProcessTimeSignaturePosition() {
        if (TimeSignature != null) {
            // Same pattern as the clef: a temporary lead-in while placing, then a fixed
            // TimeSignatureWidth step.
            dynamicValuesConfig.Position.x += sheetConfig.SpaceBeforeTimeSignature;
            PositionTimeSignature(TimeSignature);
            dynamicValuesConfig.Position.x -= sheetConfig.SpaceBeforeTimeSignature;
        }

        dynamicValuesConfig.Position.x += SecondaryElementsWidths.TimeSignatureWidth;
    }

    public void ProcessKeySignature(MeasureObject previousMeasureObj, bool forceCreate = false) {
        if (ScoreSettings.Active.UseRhythmicSheet) return;

        KeySignature keySignature = Measure.KeySignature;

        // Forced creation still skips the case where this and the previous key both have no
        // fifths. In that case there would be nothing to show or cancel.
        if (!forceCreate) {
            //don't instantiate if it's the same as in the previous measure or if it has no signature at all
            if (previousMeasureObj == null && keySignature.Fifths == 0) return;
            if (previousMeasureObj != null && keySignature.Fifths == previousMeasureObj.Measure.KeySignature.Fifths) return;
        }
        else {
            if (previousMeasureObj != null && keySignature.Fifths == 0 && previousMeasureObj.Measure.KeySignature.Fifths == 0) return;
        }

        // The previous fifths give the natural count when this key has 0 fifths. Example: 0 after
        // 3 sharps draws 3 naturals.
        int previousFifths = previousMeasureObj == null ? 0 : previousMeasureObj.Measure.KeySignature.Fifths;
        KeySignature = InstantiateKeySignature(transform, Measure.KeySignature.Fifths, previousFifths);
    }

    private void ProcessKeySignaturePosition(MeasureObject previousMeasureObj) {
        if (KeySignature != null) {
            float oldPositionX = dynamicValuesConfig.Position.x;
            dynamicValuesConfig.Position.x += sheetConfig.SpaceBeforeKeySignature;

            MeasureObject positionedKeySigMO;
            // Naturals that cancel a key go on the lines of the previous key's accidentals, so the
            // order is taken from the previous measure.
            if (previousMeasureObj != null && Measure.KeySignature.Fifths == 0 && previousMeasureObj.Measure.KeySignature.Fifths != 0) {
                positionedKeySigMO = previousMeasureObj;
            }
            else {
                positionedKeySigMO = this;
            }
            // A signature with no accidentals skips positioning.
            if (positionedKeySigMO.Measure.KeySignature.Fifths != 0) {
                // The y offsets come from the accidental order together with this measure's clef.
                List<float> offsetsInY = FiguresVerticalSpacer.GetOffsetsInY_KeySignature(positionedKeySigMO.Measure.KeySignature.GetAccidentalsOrder(), Measure.Clef, sheetConfig);
                PositionKeySignature(KeySignature, offsetsInY, Measure.KeySignature);
            }

            // The cursor is restored from the saved value instead of subtracting, then it advances
            // by the reserved KeySignatureWidth.
            dynamicValuesConfig.Position.x = oldPositionX;
        }

        dynamicValuesConfig.Position.x += SecondaryElementsWidths.KeySignatureWidth;
    }

    private void ProcessMeasureEndBar() {
        // A repeat end takes priority. Otherwise the last measure of staff 0 gets the score-end
        // sign, and all other measures get a simple bar.
        if (Measure.HasRepeatEnd) {
            EndBarType = MeasureBarType.RepeatEnd;
            EndBar = InstantiateRepeatSign(transform, RepeatSignType.End);
        }
        else {
            if (MeasureIndex == Score.AllStaves[0].Measures.Count - 1) {
                EndBarType = MeasureBarType.ScoreEnd;
                EndBar = InstantiateScoreEndSign(transform);
            }
            else {
                EndBarType = MeasureBarType.Simple;
                EndBar = InstantiateSimpleMeasureBar(transform);
            }
        }
    }

    private void ProcessMeasureEndBarPosition() {
        // EndBarType picks which placement method runs.
        if (EndBar == null) return;

        if (EndBarType == MeasureBarType.RepeatEnd) {
            PositionRepeatSign(EndBar);
        }
        else if (EndBarType == MeasureBarType.ScoreEnd) {
            PositionScoreEndSign(EndBar);
        }
        else {
            PositionSimpleMeasureBar(EndBar);
        }
    }
}
