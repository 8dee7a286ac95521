using System.Collections.Generic;
using Functional;
using DG.Tweening;

public class SelectionArea
{
    // index of selection area in a specific staff (one selection area is one note for non-chord notes or all selected notes in a chord)
    public int GroupIndex;

    /// <summary>
    /// Start time and duration of the area shared by all staves, measured from the start of
    /// StartMeasureIndex; a note in a later measure gets that measure's time-signature length
    /// added.
    /// </summary>
    public float StartTime;
    public float Duration;
    /// <summary>
    /// Indexed by staff index in the score; entries for staves with nothing selected in this area
    /// are left at zero.
    /// </summary>
    public float[] GroupStartTimeForEachStaff;
    public float[] GroupDurationForEachStaff;

    public int StartMeasureIndex;
    public int[] GroupStartIndexesForEachStaff;
    // these are chords and non-chord-notes, each element is a list of selected notes in one chord 
    // (in a given staff; can be null for staves which do not have selected notes), or a single element if a non-chord note is selected
    public List<int>[] NoteGroupSizesForEachStaff;
}
