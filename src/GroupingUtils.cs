/*
 * Splits ascending index lists into runs of adjacent items. Measure numbers become inclusive
 * ranges, and note positions become group sizes, where a run may carry across a full measure
 * boundary.
 */
using System.Collections.Generic;

public static class GroupingUtils
{
	/// <summary>
	/// Expects a non-empty ascending list; an empty list throws once enumeration starts. For
	/// example, 2,3,4,7,8 yields [2,4] and then [7,8].
	/// </summary>
	public static IEnumerable<IndexRange> IterateMeasureGroups(IList<int> measureIndexes)
	{
		var start = measureIndexes[0];

		for (var i = 1; i < measureIndexes.Count; ++i)
		{
			if (measureIndexes[i] > (measureIndexes[i - 1] + 1))
			{
				yield return new IndexRange(start, measureIndexes[i - 1]);
				start = measureIndexes[i];
			}
		}

		yield return new IndexRange(start, measureIndexes[measureIndexes.Count - 1]);
	}

	/// <summary>
	/// Yields one size per run, and the sizes sum to the list count. A repeated in-measure position
	/// also extends a run. For example, (0,0),(0,1),(0,3) yields 2, then 1.
	/// </summary>
	public static IEnumerable<int> IterateNoteGroupSizes(IList<NoteIndex> noteIndexes, Staff staff, bool doSplitMeasures = false)
	{
		int groupSize = 1;

		for (var i = 1; i < noteIndexes.Count; ++i)
		{
			var curNoteIndex = noteIndexes[i];
			var prevNoteIndex = noteIndexes[i - 1];

			// Check if two subsequent notes are on the same measure by their
			// measureIndex or in conscutive measures of which the first is full.
			var sameMeasure = (curNoteIndex.MeasureIndex == prevNoteIndex.MeasureIndex);

			if (sameMeasure)
			{
				var consecutive = ((curNoteIndex.NoteIndexInMeasure == (prevNoteIndex.NoteIndexInMeasure + 1)) ||
								   (curNoteIndex.NoteIndexInMeasure == prevNoteIndex.NoteIndexInMeasure));

				if (!consecutive)
				{
					yield return groupSize;
					groupSize = 1;
				}
				else
				{
					++groupSize;
				}
			}
			else
			{
				// The run continues only from the last note of one measure to note 0 of the next;
				// doSplitMeasures forces a break there.
				var firstInConsecutiveMeasures = ((curNoteIndex.MeasureIndex == (prevNoteIndex.MeasureIndex + 1)) &&
												  (curNoteIndex.NoteIndexInMeasure == 0) &&
												  (prevNoteIndex.NoteIndexInMeasure == (staff[prevNoteIndex.MeasureIndex].Notes.Count - 1)));

				if (!doSplitMeasures && firstInConsecutiveMeasures)
				{
					++groupSize;
				}
				else
				{
					yield return groupSize;
					groupSize = 1;
				}
			}
		}

		yield return groupSize;
	}
}
