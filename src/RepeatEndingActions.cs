using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deleting a repeat ending and dragging where a first ending begins. The first ending runs from
/// its first measure to the measure that closes the repeat section; a drag moves its first measure
/// inside that section, previewing the bracket on the sheet, and the drop applies it to the score.
/// </summary>
public static class RepeatEndingActions
{
    // Measures of the first ending when the drag started, and the earliest measure it may begin at.
    private static int draggedEndingFirstMeasureIndex = -1;
    private static int draggedEndingLastMeasureIndex = -1;
    private static int earliestFirstMeasureIndex = -1;
    // The first measure shown by the preview, and every measure whose bracket the preview redrew.
    private static int previewFirstMeasureIndex = -1;
    private static readonly SortedSet<int> previewedMeasureIndexes = new SortedSet<int>();

    /// <summary>
    /// Added to a pointer that hits no measure: the ending's bracket is drawn
    /// RepeatEndingLineYOffset above the middle of its measure, so the measure under it is found
    /// there. Set when a drag starts, in world units of that sheet.
    /// </summary>
    public static Vector3 OffsetDragRepeatEnding { get; private set; }

    public static void Delete(int measureIndex, ScoreObject scoreObject, SelectionsController selections)
    {
        scoreObject.Score.ClearChanges();
        scoreObject.Score.DeleteRepeatEnding(new int[] { measureIndex });

        ReloadAndRestoreSelections(scoreObject, selections);
    }

    public static void OnStartDrag(int measureIndex, ScoreObject scoreObject)
    {
        var measures = scoreObject.Score.AllStaves[0].Measures;

        draggedEndingFirstMeasureIndex = measureIndex;
        draggedEndingLastMeasureIndex = measureIndex;
        while (draggedEndingLastMeasureIndex + 1 < measures.Count && measures[draggedEndingLastMeasureIndex + 1].RepeatEndingNumber == 1)
            draggedEndingLastMeasureIndex++;

        // The ending may grow back to the measure after the section's start, and never over
        // another section's end or the first measure of the score.
        earliestFirstMeasureIndex = measureIndex;
        while (earliestFirstMeasureIndex - 1 >= 1)
        {
            int candidate = earliestFirstMeasureIndex - 1;
            if (measures[candidate].HasRepeatStart || measures[candidate].HasRepeatEnd || measures[candidate - 1].HasRepeatEnd)
                break;
            earliestFirstMeasureIndex = candidate;
        }

        previewFirstMeasureIndex = measureIndex;
        previewedMeasureIndexes.Clear();

        OffsetDragRepeatEnding = new Vector3(0f,
            -scoreObject.SheetConfig.RepeatEndingLineYOffset * scoreObject.transform.lossyScale.y, 0f);
    }

    public static void OnDrag(int measureIndex, ScoreObject scoreObject)
    {
        int firstMeasureIndex = ClampToSection(measureIndex);
        if (firstMeasureIndex == previewFirstMeasureIndex) return;
        previewFirstMeasureIndex = firstMeasureIndex;

        int from = Mathf.Min(firstMeasureIndex, draggedEndingFirstMeasureIndex);
        foreach (StaffObject staffObj in scoreObject.StaffObjects)
        {
            for (int m = from; m <= draggedEndingLastMeasureIndex; m++)
            {
                MeasureObject measureObj = staffObj.MeasureObjects[m];
                measureObj.DestroyRepeatEnding();
                if (m >= firstMeasureIndex)
                    measureObj.FakeRepeatEndings(m == firstMeasureIndex, m == draggedEndingLastMeasureIndex, ScoreConsts.HIGHLIGHT_COLOR);
                previewedMeasureIndexes.Add(m);
            }
        }
    }

    /// <summary>
    /// The ending begins at the last hovered measure, kept inside its section.
    /// </summary>
    public static void OnEndDrag(int measureIndex, ScoreObject scoreObject, SelectionsController selections)
    {
        int firstMeasureIndex = ClampToSection(measureIndex);

        scoreObject.Score.ClearChanges();
        if (firstMeasureIndex != draggedEndingFirstMeasureIndex)
        {
            var measureIndexes = new List<int>();
            for (int m = firstMeasureIndex; m <= draggedEndingLastMeasureIndex; m++)
                measureIndexes.Add(m);
            scoreObject.Score.AddRepeatEnding(measureIndexes);
        }

        var changes = scoreObject.Score.CalculateMeasureChanges();
        bool anyChanges = changes.Exists(staffChanges => staffChanges.Count > 0);

        if (anyChanges)
        {
            // The previewed brackets are redrawn with the changed measures.
            foreach (var staff in scoreObject.Score.AllStaves)
                foreach (int m in previewedMeasureIndexes)
                    staff.Changes.AddMeasureChange(m, MeasureChangeType.Change);

            ReloadAndRestoreSelections(scoreObject, selections);
        }
        else if (previewedMeasureIndexes.Count > 0)
        {
            // Nothing changed in the score: only the preview is put back as the score draws it.
            var redraw = new List<List<MeasureChange>>();
            for (int s = 0; s < scoreObject.Score.AllStaves.Count; s++)
            {
                var staffRedraw = new List<MeasureChange>();
                foreach (int m in previewedMeasureIndexes)
                    staffRedraw.Add(new MeasureChange(m, MeasureChangeType.Change));
                redraw.Add(staffRedraw);
            }
            scoreObject.ReloadMeasures(redraw);
        }

        draggedEndingFirstMeasureIndex = -1;
        previewFirstMeasureIndex = -1;
        previewedMeasureIndexes.Clear();
    }

    // The first ending keeps at least its last measure.
    private static int ClampToSection(int measureIndex)
    {
        return Mathf.Clamp(measureIndex, earliestFirstMeasureIndex, draggedEndingLastMeasureIndex);
    }

    // As after a repeat sign is deleted or moved: the selection and the cursor stay where they were.
    private static void ReloadAndRestoreSelections(ScoreObject scoreObject, SelectionsController selections)
    {
        List<List<NoteIndex>> notesToSelect = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
        GlobalNoteIndex cursorNoteIndex = selections.GetCursorNoteIndex();
        SheetStaticMethods.Cleanup(
            scoreObject, selections,
            CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select,
            notesToSelect, cursorNoteIndex, null, null);
        selections.ChangeCursorNoteIndex(cursorNoteIndex);
    }
}
