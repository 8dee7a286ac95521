/*
 * Records measure changes as (measure index, change type) pairs, keeping a list for ordered output
 * and a set for duplicate checks. AddMeasureChange filters new entries and records them. Modify
 * and Remove keep the list and the set in step, and CalculateMeasureChanges sorts lazily through a
 * dirty flag. Separate public legacy lists of note and measure indexes are only appended to,
 * sorted on request and emptied by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Functional;

/// <summary>
/// Caches measures that need to be changed in a lightweight way
/// This protects against multiple operations like add/delete/change to the same measure
/// and protects against unlimited growth of data size
/// </summary>
public class MeasuresChanges
{
	public readonly List<NoteIndex> LegacyChangedNoteIndexes = new List<NoteIndex>();
	public readonly List<int> LegacyChangedMeasureIndexes = new List<int>();
	private readonly List<MeasureChange> measureChanges = new List<MeasureChange>();
	/// <summary>
	/// Holds the same non-Delete entries as measureChanges. Delete entries from AddMeasureChange
	/// live only in the list, so repeated deletes of one measure are all kept.
	/// </summary>
	private readonly HashSet<MeasureChange> measureChangesSet = new HashSet<MeasureChange>();
	/// <summary>
	/// Once set, a measure already recorded with this type rejects further changes of any other
	/// type.
	/// </summary>
	private MeasureChangeType changeTypeThatBlocksMeasureChanges = MeasureChangeType.Nothing;

	private bool isDirty;

	public void AddMeasureChange(int measureIndex, MeasureChangeType changeType)
	{
		// With blocking type A and (3, A) recorded, adding (3, B) is dropped, while (3, A) and (4,
		// B) pass this filter.
		if (
			changeTypeThatBlocksMeasureChanges == MeasureChangeType.Nothing
			||
			changeTypeThatBlocksMeasureChanges == changeType
			||
			!measureChangesSet.Contains(new MeasureChange(measureIndex, changeTypeThatBlocksMeasureChanges))
		)
		{
			MeasureChange change = new MeasureChange(measureIndex, changeType);
			switch (changeType)
			{
				// Delete skips the set check and is appended even when the same delete is already
				// listed.
				case MeasureChangeType.Delete:
				{
					measureChanges.Add(change);
					isDirty = true;
				} break;
				default:
				{
					bool isNewEntry = measureChangesSet.Add(change);
					if (isNewEntry)
					{
						measureChanges.Add(change);
						isDirty = true;
					}
				} break;
			}
		}
	}

	public bool ModifyMeasureChange(MeasureChange oldChange, int newMeasureIndex, MeasureChangeType newChangeType)
	{
		MeasureChange newChange = new MeasureChange(newMeasureIndex, newChangeType);
		// Returns false, changing nothing, when oldChange is not in the set, as with Delete
		// entries added by AddMeasureChange.
		bool hadChange = measureChangesSet.Remove(oldChange);
		if (hadChange)
		{
			measureChangesSet.Add(newChange);
			// Replacing in place keeps the entry's position until the next sort.
			int measureChangeIndex = measureChanges.IndexOf(oldChange);
			measureChanges[measureChangeIndex] = newChange;
			isDirty = true;
			return true;
		}
		return false;
	}

	public bool RemoveMeasureChange(MeasureChange change)
	{
		bool hadChange = measureChangesSet.Remove(change);
		if (hadChange)
		{
			bool retVal = measureChanges.Remove(change);
			isDirty = true;
			return retVal;
		}
		return false;
	}

	public bool HasChanges()
	{
		bool retVal = measureChanges.Count > 0;
		return retVal;
	}

	public void BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType changeType)
	{
		changeTypeThatBlocksMeasureChanges = changeType;
	}

	public List<MeasureChange> CalculateMeasureChanges()
	{
		// Sorts only after a mutation. The internal list itself is returned, so callers see and
		// can alter live data.
		if (isDirty)
		{
			measureChanges.Sort();
			isDirty = false;
		}
		return measureChanges;
	}

	public List<int> CalculateChangedMeasureIndexes()
	{
		// Indexes follow the sorted change order and repeat when a measure has several changes.
		List<int> changedMeasureIndexes = new List<int>(CalculateMeasureChanges().Map(change => change.MeasureIndex));
		return changedMeasureIndexes;
	}

	public void AddLegacyNoteIndex(NoteIndex noteIndex)
	{
		LegacyChangedNoteIndexes.Add(noteIndex);
	}

	public void AddLegacyMeasureIndex(int measureIndex)
	{
		LegacyChangedMeasureIndexes.Add(measureIndex);
	}

	public void SortLegacyNoteIndexes()
	{
		LegacyChangedNoteIndexes.Sort();
	}

	public void SortLegacyMeasureIndexes()
	{
		LegacyChangedMeasureIndexes.Sort();
	}

	public void Clear()
	{
		LegacyChangedNoteIndexes.Clear();
		LegacyChangedMeasureIndexes.Clear();
		measureChanges.Clear();
		measureChangesSet.Clear();
		changeTypeThatBlocksMeasureChanges = MeasureChangeType.Nothing;
		isDirty = true;
	}
}
