/*
 * Keeps one clipboard per staff in a static list, and SetSize, AddStaff, RemoveStaff and
 * SwapStaves keep it lined up with the score's staves. Copy clears the clipboards of every staff
 * in the score. It then stores whole measures for the flagged staves and the selected notes, group
 * by group, for each selection area. Each note group records a start time offset and its stored
 * note count, so CalculateNoteTimes can give one offset per stored note. The list starts with one
 * clipboard, so it needs at least as many clipboards as the score has staves before Copy runs.
 */
using System.Collections.Generic;
using System.Linq;
using Functional;

/** Stores a single copy of all of the selected staffs
 */
public static class ClipboardManager
{
	///
	///	Functions for acquiring the staffs
	/// 

	public static List<List<Measure>> AcquireStavesMeasures()
	{
		return staffClipboards.Map(clipboard => clipboard.Measures).ToList();
	}

	public static List<List<Note>> AcquireStavesNotes()
	{
		return staffClipboards.Map(clipboard => clipboard.Notes).ToList();
	}

	public static List<List<float>> AcquireStavesNoteGroupTimes()
	{
		return staffClipboards.Map(clipboard => clipboard.NoteGroupTimes).ToList();
	}
	public static List<List<int>> AcquireStavesMeasureGroupSizes()
	{
		return staffClipboards.Map(clipboard => clipboard.MeasureGroupSizes).ToList();
	}
	public static List<List<int>> AcquireStavesNoteGroupSizes()
	{
		return staffClipboards.Map(clipboard => clipboard.NoteGroupSizes).ToList();
	}

	///
	/// Functions for updating the staffs
	/// 

	public static void SetSize(int nElements)
	{
		// Growing appends empty clipboards at the end and shrinking drops them from the end: going
		// from 3 to 5 adds two, and going from 5 to 2 removes indexes 2 to 4.
		int currentSize = staffClipboards.Count;
		if(currentSize == nElements) return;
		if(currentSize < nElements) {
			for(int i=0;i<nElements-currentSize;i++) {
				staffClipboards.Add(new StaffClipboard());
			}
		} else {
			staffClipboards.RemoveRange(nElements, currentSize-nElements);
		}
	}

	public static void AddStaff(int index)
	{
		staffClipboards.Insert(index, new StaffClipboard());
	}

	public static void RemoveStaff(int index)
	{
		staffClipboards.RemoveAt(index);
	}

	public static void SwapStaves(int index1, int index2)
	{
		StaffClipboard tmp = staffClipboards[index1];
		staffClipboards[index1] = staffClipboards[index2];
		staffClipboards[index2] = tmp;
	}

	public static bool HasContents()
	{
		// A staff clipboard counts as filled only when it holds measures, so one that holds only
		// notes is treated as empty here.
		return staffClipboards.Any(staffClipboard => staffClipboard.HasContents());
	}

	public static void Copy(Score score, List<int> selectedMeasureIndexes, List<bool> shouldCopyFromStaff, List<List<NoteIndex>> selectedNoteIndexes)
	{
		// When no staff is flagged, nothing is cleared, so the earlier contents stay in place.
		if(shouldCopyFromStaff.All(e => !e)) return;
		for(int i = 0, staffCount = score.AllStaves.Count; i < staffCount; ++i)
			staffClipboards[i].Clear();
		
		// Measures are copied only for flagged staves, while CopyNotes works on every staff that
		// has a note selection.
		CopyMeasures(score, selectedMeasureIndexes, shouldCopyFromStaff);
		CopyNotes(score, selectedNoteIndexes);
	}

	/// <summary>
	/// Calculates the time offset for each note, taking into account chords
	/// </summary>
	/// <returns>The note times.</returns>
	public static List<List<float>> CalculateNoteTimes()
	{
		List<List<float>> times = new List<List<float>>();
		foreach(var staffClippboard in staffClipboards)
			times.Add(staffClippboard.CalculateNoteTimes());
		return times;
	} 

	public static void Clear()
	{
		foreach(var clipboard in staffClipboards)
			clipboard.Clear();
	}

	private static void CopyMeasures(Score score, List<int> selectedMeasureIndexes, List<bool> shouldCopyFromStaff)
	{
		for(int i = 0, staffCount = score.AllStaves.Count; i < staffCount; ++i)
			if(shouldCopyFromStaff[i]) staffClipboards[i].CopyMeasures(score.AllStaves[i], selectedMeasureIndexes);
	}

	private static void CopyNotes(Score score, List<List<NoteIndex>> selectedNoteIndexes)
	{
		// Holds, per staff, the end offset of the last group copied for that staff, which is
		// carried into that staff's next group.
		float[] lastEndTimes = new float[score.AllStaves.Count];
		float previousStartTime = 0;
		int previousMeasureIndex = 0;
		foreach(var area in ScoreSelections.IterateSelectionAreas(score, selectedNoteIndexes)) {
			// go down one staff and copy the notes to the clipboard
			foreach(var (staff, staffIndex, indexesOfSelectedNotes) in ScoreSelections.EnumerateStavesWithSelections(score, selectedNoteIndexes)) {
				int groupSize = area.NoteGroupSizesForEachStaff[staffIndex][area.GroupIndex];
				if(groupSize == 0) continue;
				int groupStartIndex = area.GroupStartIndexesForEachStaff[staffIndex];
				int groupEndIndex = groupStartIndex + groupSize;
				// The start offset is how far this staff's group begins after the start of the
				// area, and the end offset is its duration minus the area's duration.
				float groupStartTimeOffset = area.GroupStartTimeForEachStaff[staffIndex] - area.StartTime;
				float groupEndTimeOffset = area.GroupDurationForEachStaff[staffIndex] - area.Duration;
				float finalStartTimeOffset = groupStartTimeOffset;
				// For every group after the first, the gap since the previous group is added. If
				// this staff had an earlier selected note, the gap runs from that note plus its
				// stored end offset. Otherwise it runs from the previous area's start time in its
				// start measure.
				if(area.GroupIndex > 0) {
					NoteIndex noteIndex = indexesOfSelectedNotes[groupStartIndex];
					if(groupStartIndex > 0) {
						float time = CalculateTimeBetweenNoteIndexes(
							indexesOfSelectedNotes[groupStartIndex-1],
							noteIndex,
							staff.Measures,
							false);
						finalStartTimeOffset += time + lastEndTimes[staffIndex];
					} else {
						finalStartTimeOffset += CalculateTimeSinceTimeInMeasure(previousStartTime, previousMeasureIndex, noteIndex, staff.Measures);
					}
				}
				staffClipboards[staffIndex].CopyGroupNotes(staff, indexesOfSelectedNotes, groupStartIndex, groupEndIndex, finalStartTimeOffset, groupEndTimeOffset);
				lastEndTimes[staffIndex] = area.GroupDurationForEachStaff[staffIndex] - area.Duration;
			}
			// These are read by the next area when a staff's first group is not in the first area.
			previousStartTime = area.StartTime;
			previousMeasureIndex = area.StartMeasureIndex;
		}
	}

	private class StaffClipboard
	{
		public readonly List<Measure> Measures = new List<Measure>();
		public readonly List<Note> Notes = new List<Note>();
		public readonly List<float> NoteGroupTimes = new List<float>();
		public readonly List<int> MeasureGroupSizes = new List<int>();
		public readonly List<int> NoteGroupSizes = new List<int>();
		
		public bool HasContents()
		{
			return Measures.Count > 0;
		}

		public void CopyGroupNotes(Staff staff, List<NoteIndex> indexesOfSelectedNotes, int startIndex, int endIndex, float startTimeOffset, float endTimeOffset)
		{
			// The group size is measured in stored notes, so a chord of several selected members
			// counts once.
			int prevSize = Notes.Count;
			NoteGroupTimes.Add(startTimeOffset);
			
			Note chord = null;
			for(int i = startIndex; i < endIndex; ++i)
			{
				NoteIndex index = indexesOfSelectedNotes[i];
				Note note = staff[index];
				// if the note we are looking at is part of a different base note than last time, save the chord and start a new one
				if(chord != null && !index.IsSameBaseNote(indexesOfSelectedNotes[i-1])) {
					// A chord with a single selected member is stored as a copy of that note, and
					// a chord with several members is stored as a chorded note.
					Notes.Add(chord.IsChord ? chord : new Note(chord));
					chord = null;
				}
				if(index.IndexInChord != -1) {
					if(chord == null)
						chord = note; // a shallow copy, no need to add
					else {
						if(!chord.IsChord)
							chord = Note.CreateChordedNote(chord);
						chord.AddToChord(note);
					}
				} else {
					// copy the note
					Notes.Add(new Note(note));
				}
			}
			if(chord != null) {
				Notes.Add(chord.IsChord ? chord : new Note(chord));
			}

			NoteGroupSizes.Add(Notes.Count - prevSize);
			var lastIndex = indexesOfSelectedNotes[endIndex-1];
			var lastNote = staff.Measures[lastIndex.MeasureIndex][lastIndex.NoteIndexInMeasure];
			// When the group runs past the area's end by more than Eps, the last stored note is
			// cut to the base note's length minus that overrun.
			if(endTimeOffset > Measure.Eps) {
				Notes[Notes.Count-1].SetLength(lastNote.Length.Value - endTimeOffset);
			}
		}

		public void CopyMeasures(Staff staff, List<int> indexesOfSelectedMeasures)
		{
			foreach(var range in GroupingUtils.IterateMeasureGroups(indexesOfSelectedMeasures)) {
				// The range is inclusive: First 3 and Last 5 gives a group of 3 measures.
				MeasureGroupSizes.Add(range.Last - range.First + 1);
				for(int j = range.First; j <= range.Last; ++j) {
					Measures.Add(new Measure(staff[j])); // making a copy automatically
				}
			}
		}

		public List<float> CalculateNoteTimes()
		{
			List<float> times = new List<float>();
			// Each group's offset is followed by zeros for its other notes. Times [0.5, 2] with
			// sizes [3, 1] give [0.5, 0, 0, 2].
			for(int i=0; i<NoteGroupTimes.Count; i++) {
				float time = NoteGroupTimes[i];
				times.Add(time);
				int groupSize = NoteGroupSizes[i];
				--groupSize;
				while(groupSize-->0) {
					times.Add(0);
				}
			}
			return times;
		}

		public void Clear()
		{
			Measures.Clear();
			MeasureGroupSizes.Clear();
			Notes.Clear();
			NoteGroupSizes.Clear();
			NoteGroupTimes.Clear();
		}
	}

	/// <summary>
	/// from timeInMeasure to the end of the measure
	/// </summary>
	private static float CalculateTimeSinceTimeInMeasure(float timeInMeasure, int measureIndex, NoteIndex endNoteIndex, List<Measure> measures)
	{
		float time = 0;
		var measure = measures[measureIndex];
		// Finds the note whose end first reaches timeInMeasure, within Eps. With lengths 1, 1, 2
		// and a time of 1.5, this stops at i=1 with a total of 2. The result is then 0.5 plus the
		// time after note 1 and before the end note. If no note reaches it, i equals the note
		// count.
		int i=0;
		for(; i<measure.Notes.Count; ++i)
		{
			time += measure.Notes[i].Length.Value;
			if(time > timeInMeasure-Measure.Eps) break;
		}
		return time - timeInMeasure + CalculateTimeBetweenNoteIndexes(new NoteIndex(measureIndex, i, -1), endNoteIndex, measures, false);
	}

	/// <summary>
	/// Sums the lengths strictly between the two notes and never counts the last one. Measures
	/// lying fully between the two use their time signature length instead of their notes. In one
	/// measure, indexes 1 and 4 sum notes 2 and 3.
	/// </summary>
	private static float CalculateTimeBetweenNoteIndexes(NoteIndex firstNoteIndex, NoteIndex lastNoteIndex, List<Measure> measures, bool includeFirstNote)
	{
		float time = 0;
		if(includeFirstNote)
			time += measures[firstNoteIndex.MeasureIndex].Notes[firstNoteIndex.NoteIndexInMeasure].Length.Value;
		if(firstNoteIndex.MeasureIndex != lastNoteIndex.MeasureIndex)
		{
			// time until end of measure
			for(int i=firstNoteIndex.NoteIndexInMeasure+1; i<measures[firstNoteIndex.MeasureIndex].Notes.Count; ++i)
				time += measures[firstNoteIndex.MeasureIndex].Notes[i].Length.Value;
			// time of intermediary measures
			for(int i=firstNoteIndex.MeasureIndex+1; i<lastNoteIndex.MeasureIndex; ++i)
				time += measures[i].TimeSignature.Length();
			// time until last note
			for(int i=0; i<lastNoteIndex.NoteIndexInMeasure; ++i)
				time += measures[lastNoteIndex.MeasureIndex].Notes[i].Length.Value;
		} else {
			// just the sum of the time in between
			for(int i=firstNoteIndex.NoteIndexInMeasure+1; i<lastNoteIndex.NoteIndexInMeasure; ++i)
				time += measures[firstNoteIndex.MeasureIndex].Notes[i].Length.Value;
		}
		return time;
	}

	/// <summary>
	/// The list starts with one empty clipboard for a single-staff score.
	/// </summary>
	private static readonly List<StaffClipboard> staffClipboards = new List<StaffClipboard> { new StaffClipboard() };
}
