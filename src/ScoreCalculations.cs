using System.Collections.Generic;
using UnityEngine;

public static class ScoreCalculations
{
    /// <summary>
    /// Calculates the widths of the optional elements near the beginning of a vertical column of measures, but doesn't position them
    /// They can be considered the secondary elements to the Notes, of the column of measures.
    /// This method also stores the values it calculated in SecondaryElementsWidths.
    /// (They can be accessed via the lists of MeasureObject arrays.)
    /// </summary>
    public static MeasureSecondaryElementsWidths CalculateSecondaryElementsWidths(List<MeasureObject[]> measureObjectsByMeasureIndex,
        int measureIndex, SheetConfig sheetConfig)
    {
        MeasureSecondaryElementsWidths sew = default;

        // The loop runs over the staves (the length of the first array) and takes each staff's
        // measure at measureIndex. The outer list is per measure index, the inner array per staff.
        for (int i = 0; i < measureObjectsByMeasureIndex[0].Length; i++)
        {
            MeasureObject measure = measureObjectsByMeasureIndex[measureIndex][i];

            if (measure.StartBar != null)
            {
                // Start bar for first measure :: keep in mind RepeatSign is the StartBarType
                if (measure.StartBarType == MeasureBarType.RepeatStart)
                {
                    float newWidth = sheetConfig.ThinVerticalBarXOffset + sheetConfig.ThinVerticalBarXScale +
                                     sheetConfig.RepeatDotXOffset + sheetConfig.RepeatDotScale;
                    if (newWidth > sew.StartBarWidth)
                        sew.StartBarWidth = newWidth;
                }
            }

            if (measure.Clef != null)
            {
                // Clef for first measure
                float newWidth = sheetConfig.SpaceBeforeClef + sheetConfig.SpaceAfterClef;
                if (newWidth > sew.ClefWidth)
                    sew.ClefWidth = newWidth;
            }

            if (measure.KeySignature != null)
            {
                // Sharps/flats for first measure, or if the key signature changes
                float newWidth = sheetConfig.SpaceAfterKeySignatureItem * measure.KeySignature.Accidentals.Count +
                                 sheetConfig.SpaceBeforeKeySignature;
                if (newWidth > sew.KeySignatureWidth)
                    sew.KeySignatureWidth = newWidth;
            }

            if (measure.TimeSignature != null)
            {
                // Time signature for first measure, or if the time signature changes
                float newWidth = sheetConfig.SpaceBeforeTimeSignature + sheetConfig.SpaceAfterTimeSignature;
                if (newWidth > sew.TimeSignatureWidth)
                    sew.TimeSignatureWidth = newWidth;
            }

            if (measure.EndBar != null)
            {
                // End bar for last measure  :: keep in mind RepeatSign is the EndBarType
                if (measure.EndBarType == MeasureBarType.RepeatEnd)
                {
                    float newWidth = sheetConfig.ThinVerticalBarXOffset + sheetConfig.ThinVerticalBarXScale + sheetConfig.RepeatDotXOffset + sheetConfig.RepeatDotScale;
                    if (newWidth > sew.EndBarWidth)
                        sew.EndBarWidth = newWidth;
                }
            }

            // Space before/after notes(needed to calculate the DesiredWidthFromNotes in the next step)
            sew.TotalWidth = sew.StartBarWidth + sew.ClefWidth + sew.KeySignatureWidth + sew.TimeSignatureWidth +
                             sew.EndBarWidth + sheetConfig.SpaceBeforeNotes + sheetConfig.SpaceAfterNotes;
            // Earlier measures get a partial maximum here; the loop below overwrites them all with
            // the final one.
            measure.SecondaryElementsWidths = sew;
        }

        // Every measure in the column gets the same widths, so their note areas line up.
        for (int i = 0; i < measureObjectsByMeasureIndex[0].Length; i++)
        {
            measureObjectsByMeasureIndex[measureIndex][i].SecondaryElementsWidths = sew;
        }

        return sew;
    }

    /// <summary>
    /// Calculates the width a MeasureObject should be to contain its desired number of NoteObjects nicely.
    /// </summary>
    public static void CalculateDesiredWidthFromNotes(SheetConfig sheetConfig, MeasureObject[] measuresColumn)
    {
        // This is the minimum width needed for this MeasureObject to display its associated group of Notes.
        // If one MeasureObject in a system is assigned a higher width than this, it's easier to handle that,
        // than for a MeasureObject to not have enough space to display those notes.
        float desiredNoteWidth = 0;

        // With several staves, spacing is based on the shortest note in the column, so every staff
        // uses the same scale.
        if (measuresColumn.Length > 1)
        {
            // If no measure has any note, this stays at float.MaxValue and the multiplier becomes
            // near zero.
            float minimumNoteLength = float.MaxValue;
            for (int i = 0; i < measuresColumn.Length; i++)
            {
                MeasureObject measureObject = measuresColumn[i];
                float nNotes = measureObject.NoteObjects.Count;
                for (int iNote = 0; iNote < nNotes; iNote++)
                {
                    float noteLength = measureObject.NoteObjects[iNote].Note.Length.Value;
                    if (noteLength < minimumNoteLength)
                    {
                        minimumNoteLength = noteLength;
                    }
                }
            }

            {
                float noteDistanceMultiplier = sheetConfig.NoteDistanceMultiplierForMultipleStaves;
                // Notes shorter than the reference length widen the spacing by their ratio. With a
                // reference of 0.25 and a shortest note of 0.125, the ratio is 2. The small margin
                // means a note equal to the reference does not count as shorter.
                if (minimumNoteLength < sheetConfig.ReferenceNoteLengthForMultipleStaves -Measure.Eps)
                {
                    var ratio = sheetConfig.ReferenceNoteLengthForMultipleStaves / minimumNoteLength;
                    noteDistanceMultiplier *= ratio;
                }
                // Dividing by the shortest length raised to the power scales the spacing to the
                // column's shortest note.
                noteDistanceMultiplier /= Mathf.Pow(minimumNoteLength, sheetConfig.NoteDistancePowerValue);
                
                for (int i = 0; i < measuresColumn.Length; i++)
                {
                    // The largest measure's desired width is kept and then applied to every
                    // measure.
                    desiredNoteWidth = Mathf.Max(desiredNoteWidth, measuresColumn[i].CalculateDesiredWidthFromNotes(sheetConfig, (note, _) => note.Length.Value * noteDistanceMultiplier));
                }
            }
        }
        else
        {
            // With one staff, this assumes measuresColumn is not empty.
            desiredNoteWidth = measuresColumn[0].CalculateDesiredWidthFromNotes(sheetConfig,
                GetNoteVisualLengthForSingleStaff);
        }

        // Offsets are adjusted before DesiredNotesWidth is stored.
        for (int i = 0; i < measuresColumn.Length; i++)
        {
            measuresColumn[i].AdjustOffsetsFromDesiredNotesWidth(desiredNoteWidth);
            measuresColumn[i].DesiredNotesWidth = desiredNoteWidth;
        }
    }

    private static float GetNoteVisualLengthForSingleStaff(Note note, SheetConfig sheetConfig)
    {
        float invertedRatio = note.Length.Value;
        // The power is skipped when it is 1, because that would leave the value unchanged.
        if (sheetConfig.NoteDistancePowerValue != 1)
        {
            invertedRatio = Mathf.Pow(invertedRatio, sheetConfig.NoteDistancePowerValue);
        }
        return invertedRatio * sheetConfig.NoteDistanceMultiplier;
    }
}
