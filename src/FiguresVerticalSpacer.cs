using System.Collections.Generic;

/// <summary>
/// Turns pitches into vertical offsets from the staff's middle line for the given clef.
/// </summary>
public static class FiguresVerticalSpacer
{
    public static List<float> GetOffsetsInY(
        List<Note> notes, Clef clef, SheetConfig sheetConfig)
    {
        // The list holds one entry per rest and one per chord note, so it can be longer than notes
        // and is not indexed like notes.
        var resultList = new List<float>(notes.Count); // Included for each rest and each chord note
        int toneOfMiddleNote = clef.ClefType.ToneOfMiddleNote();
        int octaveOfMiddleNote = clef.OctaveOfMiddleNote();

        for (int i = 0; i < notes.Count; ++i)
        {
            if (notes[i].IsRest)
            {
                // Every rest gets offset 0, the middle line, whatever its pitch.
                resultList.Add(0);
            } else
            {
                Note noteOrChord = notes[i];
                int c = noteOrChord.GetNoteCount();
                for (int j = 0; j < c; ++j)
                {
                    float yOffset = getYForPitch(
                        noteOrChord.GetNote(j).Pitch, toneOfMiddleNote,
                        octaveOfMiddleNote, sheetConfig);
                    resultList.Add(yOffset);
                }
            }
        }
        return resultList;
    }

    public static float GetYForPitch(Pitch pitch, Clef clef, SheetConfig sheetConfig)
    {
        return getYForPitch(pitch, clef.ClefType.ToneOfMiddleNote(),
            clef.OctaveOfMiddleNote(), sheetConfig);
    }

    /// <summary>
    /// Each step is one note spot and each octave seven. For example, a pitch two steps and one
    /// octave above the middle note gives (2 + 7) * HeightOfNoteSpots.
    /// </summary>
    private static float getYForPitch(Pitch pitch, int toneOfMiddleNote, 
        int octaveOfMiddleNote, SheetConfig sheetConfig)
    {
        return (pitch.Step - toneOfMiddleNote) * 
            sheetConfig.HeightOfNoteSpots +
            (pitch.Octave - octaveOfMiddleNote) * 7 * 
            sheetConfig.HeightOfNoteSpots;
    }

    /// <summary>
    /// Returns one offset per accidental, keeping the staff position of each one next to the one
    /// before it.
    /// </summary>
    public static List<float> GetOffsetsInY_KeySignature(
        List<int> noteSteps, Clef clef, SheetConfig sheetConfig)
    {
        // noteSteps here must be listed in the order the accidentals are written.
        // A first step of 6 selects the flat order, any other the sharp order.
        var resultList = new List<float>(noteSteps.Count);
        int toneOfMiddleNote = clef.ClefType.ToneOfMiddleNote();
        float octaveHeight = 7 * sheetConfig.HeightOfNoteSpots;
        int octaveOffset = 0;

        for (int i = 0; i < noteSteps.Count; ++i)
        {
            float offsetInY = float.MaxValue;
            float distanceOfCentralC = (noteSteps[i] - toneOfMiddleNote) * sheetConfig.HeightOfNoteSpots;
            // The overflow directions from the clef are read at i - 1, so the order needs at least
            // noteSteps.Count - 1 entries.
            int[] offsetOverflowDirections = noteSteps[0] == 6 ?
                clef.ClefType.KeySignatureFlatOrder() : clef.ClefType.KeySignatureSharpOrder();

            // The first accidental takes the first of up, none or down octave shifts that puts it
            // within four spots of the middle line. If none fits, it is placed at the last one
            // tried, an octave below, with octaveOffset left at 0.
            if (i == 0)
            {
                // Special handling for first note: if the note is in another
                // octave than the one closest to the center of the staff, 
                // we need to either shift up or down.
                for (int offsetFactor = 1; offsetFactor >= -1; --offsetFactor)
                {
                    offsetInY = distanceOfCentralC + offsetFactor * octaveHeight;
                    if (offsetInY <= 
                        4 * sheetConfig.HeightOfNoteSpots + 0.00001f &&
                        offsetInY >=
                        -4 * sheetConfig.HeightOfNoteSpots - 0.00001f)
                    {
                        octaveOffset = offsetFactor;
                        break;
                    }
                }
            } else
            {
                // If the order expects a rise but the step number drops, the note has wrapped into
                // the next octave, so it moves up one. The octaveOffset check stops it climbing
                // more than one octave above the start.
                if (offsetOverflowDirections[i - 1] > 0 && octaveOffset <= 0 &&
                    noteSteps[i] < noteSteps[i - 1])
                {
                    ++octaveOffset;
                }
                else if (offsetOverflowDirections[i - 1] < 0 && octaveOffset >= 0 &&
                         noteSteps[i] > noteSteps[i - 1])
                {
                    --octaveOffset;
                }

                // Otherwise, the note stays in the same octave as the preceding one.
                offsetInY = distanceOfCentralC + octaveOffset * octaveHeight;
            }
            resultList.Add(offsetInY);
        }

        return resultList;
    }
}
