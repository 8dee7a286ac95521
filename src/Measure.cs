/*
 * Keeps a measure's notes so that their lengths add up to the time signature's length, and edits
 * and regroups them for display. ReplaceAtTime splits the note under a time point and hands over
 * to ReplaceAt, which uses CanReplaceAt unless its results are passed in, then shifts and
 * overwrites Notes in place. DivideTimeIntoNotes is the shared splitter: it cuts a time span into
 * beat-aligned pieces, either rests or tied copies of a template. ReplaceAt, FixRests and
 * GenerateEmptyMeasure rely on it. CalculateBeams and CalculateTuplets only read the notes and
 * return index ranges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Measure : IEquatable<Measure>
{
    /// <summary>
    /// Tolerance for every float comparison of note lengths and times here, so sums like
    /// 0.3333+0.3333+0.3333 still match a beat.
    /// </summary>
    public const float Eps = 0.0001f;
    
    public Clef Clef;
    public KeySignature KeySignature;
    public TimeSignature TimeSignature;
    public float Bpm;

    public bool HasRepeatStart;
    public bool HasRepeatEnd;
    public int RepeatEndingNumber;
    
    /// <summary>
    /// Played in list order; each note's Length.Value is its duration in the same units as
    /// TimeSignature.Length(), and the code treats 4 as a whole note.
    /// </summary>
    public List<Note> Notes;
    public Note this[int noteIndexInMeasure] {
        get { return Notes[noteIndexInMeasure]; }
        set { Notes[noteIndexInMeasure] = value; }
    }
    
    public Measure() { }
    
    /// <summary>
    /// Builds new Note, TimeSignature, Clef and KeySignature objects from other's, so edits to the
    /// copy don't touch the source's notes or signatures.
    /// </summary>
    public Measure(Measure other) 
    {
        Notes = Note.CopyNotes(other.Notes);
        TimeSignature = new TimeSignature(other.TimeSignature);
        Bpm = other.Bpm;
        HasRepeatStart = other.HasRepeatStart;
        HasRepeatEnd = other.HasRepeatEnd;
        RepeatEndingNumber = other.RepeatEndingNumber;
        Clef = new Clef(other.Clef);
        KeySignature = new KeySignature(other.KeySignature);
    }
    
    /// <summary>
    /// Repeat flags and the ending number are not carried over. The measure starts as one rest
    /// spanning the full time signature length.
    /// </summary>
    public static Measure GenerateEmptyMeasure(Measure referenceMeasure)
    {
        Measure newMeasure = new Measure
        {
            Notes = new List<Note>(),
            TimeSignature = new TimeSignature(referenceMeasure.TimeSignature),
            Bpm = referenceMeasure.Bpm,
            Clef = new Clef(referenceMeasure.Clef),
            KeySignature = new KeySignature(referenceMeasure.KeySignature)
        };
        Note restNote = new Note {
            Length = new Length(newMeasure.TimeSignature.Length()),
            IsRest = true
        };
        newMeasure.Notes.Add(restNote);
        // Splits the single full-length rest into beat-aligned rests through DivideTimeIntoNotes.
        newMeasure.FixRests();

        return newMeasure;
    }

    /// <summary>
    /// Each measure is copied with the copy constructor, so the new list shares no Note objects
    /// with the old one.
    /// </summary>
    public static List<Measure> CopyMeasures(List<Measure> measures) {
        int nMeasures = measures.Count;
        List<Measure> newMeasures = new List<Measure>(nMeasures);
        for (int i = 0; i < nMeasures; i++)
            newMeasures.Add(new Measure(measures[i]));
        return newMeasures;
    }
    
    /// <summary>
    /// Sums the lengths of notesToAdd, then walks forward from index adding whole existing notes
    /// until that sum is covered. Example: inserting 1.5 over notes 1 and 1 takes both, giving
    /// nNotesToReplace 2 and lengthOfNotesToReplace 2, and ReplaceAt later fills the extra 0.5 with
    /// rests.
    /// </summary>
    public bool CanReplaceAt(int index, IList<Note> notesToAdd, out int nNotesToReplace, out float lengthOfNotesToInsert, out float lengthOfNotesToReplace)
    {
        lengthOfNotesToInsert = 0;
        foreach (Note note in notesToAdd)
            lengthOfNotesToInsert += note.Length.Value;
        lengthOfNotesToReplace = 0;
        int i = index;
        // The Eps margin stops the loop once the covered length equals the insert length. A float
        // sum just under it does not pull in one more note.
        for (; i < Notes.Count && lengthOfNotesToReplace + Eps < lengthOfNotesToInsert; i++)
            lengthOfNotesToReplace += Notes[i].Length.Value;
        
        // The measure ran out of notes before the insert length was covered. The out lengths still
        // hold the partial sums, but the count is 0.
        if (lengthOfNotesToReplace < lengthOfNotesToInsert - Eps)
        {
            nNotesToReplace = 0;
            return false;
        }

        // Snaps a near match to the exact insert length, so ReplaceAt sees a leftover of exactly 0
        // and adds no tiny rest.
        if (lengthOfNotesToReplace > lengthOfNotesToInsert - Eps && lengthOfNotesToReplace < lengthOfNotesToInsert + Eps)
            lengthOfNotesToReplace = lengthOfNotesToInsert;
        
        nNotesToReplace = i - index;
        return true;
    }

    /// <summary>
    /// Fails when notesToAdd would reach past the end of the time signature from timeInMeasure.
    /// Otherwise the note that spans timeInMeasure is cut at that point so that ReplaceAt starts on
    /// a note boundary.
    /// </summary>
    public bool ReplaceAtTime(float timeInMeasure, List<Note> notesToAdd, Action<int> onReplaceNote = null)
    {
        // Calculate total length to be inserted
        float lengthOfNotesToReplace = 0;
        foreach (Note note in notesToAdd) {
            lengthOfNotesToReplace += note.Length.Value;
        }

        if (TimeSignature.Length() - timeInMeasure < lengthOfNotesToReplace - Eps)
            return false;
        
        float currentTime = 0;
        int index = 0;
        // Stops at the first note that starts at or after timeInMeasure. index is that note, and
        // currentTime is its start time, or the end of the note that spans the point.
        while (index < Notes.Count && currentTime + Eps < timeInMeasure) {
            currentTime += Notes[index].Length.Value;
            ++index;
        }

        // Example: one note of length 2 and a time of 1 end the walk at currentTime 2, index 1,
        // overshoot 1.
        float overshoot = currentTime - timeInMeasure;
        if (overshoot > Eps) {
            Note precedingNote = Notes[index - 1];
            var newNotes = new List<Note>();
            // Re-splits the head of the spanned note, from its start to timeInMeasure. A pitched
            // note becomes tied pieces that keep its pitch, and a rest becomes rests.
            DivideTimeIntoNotes(currentTime - precedingNote.Length.Value, timeInMeasure, newNotes, precedingNote.IsRest ? null : precedingNote);
            Notes.RemoveAt(index - 1);
            Notes.InsertRange(index - 1, newNotes);
            index += (newNotes.Count - 1);

            // The cut-off tail becomes a rest of the overshoot length at the split point, and
            // ReplaceAt then overwrites it starting from index.
            Note restNote = new Note {
                Length = new Length(overshoot),
                IsRest = true
            };
            Notes.Insert(index, restNote);
        }

        return ReplaceAt(index, notesToAdd, onReplaceNote);
    }

    // Can only add this amount of notes, a note can't be partialy replaced 
    public bool ReplaceAt(int index, IList<Note> notesToAdd, Action<int> onReplaceNote = null, int nNotesToReplace = -1, float lengthOfNotesToInsert = -1, float lengthOfNotesToReplace = -1) 
    {
        // The -1 defaults mean the three values were not precomputed, so CanReplaceAt is called
        // here. A caller that already called CanReplaceAt can pass its out values to skip the
        // second walk.
        if (nNotesToReplace == -1)
        {
            if (!CanReplaceAt(index, notesToAdd, out nNotesToReplace, out lengthOfNotesToInsert, out lengthOfNotesToReplace))
                return false;
        }

        // The leftover comes from existing notes being covered only whole. nNotesToShift is how
        // many list slots must be removed (positive) or opened (negative) so that exactly
        // notesToAdd.Count slots remain at index.
        float timeToFillWithRests = lengthOfNotesToReplace - lengthOfNotesToInsert;
        int nNotesToShift = nNotesToReplace - notesToAdd.Count;
        if (timeToFillWithRests > 0) // We use the notes to add but still has an overshoot, bring in these notes
        {
            // Computed before any shift, which is safe because notes before index never move. It
            // is the time where the inserted notes end and the filler rests begin.
            float currentTime = CalculateTimeOfNoteAt(index) + lengthOfNotesToInsert;
            var restNotes = new List<Note>();
            DivideTimeIntoNotes(currentTime, currentTime + timeToFillWithRests, restNotes);

            // Example: replacing notes 1 and 1 at index 0 with one note of 1.5 removes one slot,
            // puts beat-aligned rests for time 1.5 to 2 at index 1, and leaves slot 0 to be
            // overwritten below.
            if (nNotesToShift < 0)
                ShiftNotesRight(index, -nNotesToShift);
            else if (nNotesToShift > 0)
                ShiftNotesLeft(index + nNotesToShift, nNotesToShift);
            Notes.InsertRange(index + notesToAdd.Count, restNotes);
        }
        else if (nNotesToShift < 0) {
            ShiftNotesRight(index, -nNotesToShift);
        }
        else if (nNotesToShift > 0) {
            ShiftNotesLeft(index + nNotesToShift, nNotesToShift);
        }
        
        // Each slot gets a new copy of the added note. onReplaceNote receives the measure index it
        // was written to.
        for (int i = 0; i < notesToAdd.Count; ++i) {
            Notes[index + i] = new Note(notesToAdd[i]);
            if (onReplaceNote != null)
                onReplaceNote(index+i);
        }

        return true;
    }

    /// <summary>
    /// Sums the lengths of the notes before noteIndex, so index 0 gives 0. An index past Count
    /// makes the List indexer throw.
    /// </summary>
    public float CalculateTimeOfNoteAt(int noteIndex)
    {
        float currentTime = 0;
        for (int i = 0; i < noteIndex; ++i)
            currentTime += Notes[i].Length.Value;
        return currentTime;
    }

    /// <summary>
    /// Cuts the first note whose running end passes the measure length and drops every note after
    /// it. A copy of that note is kept, shortened to the time left. Then any gap at the end is
    /// padded with a rest.
    /// </summary>
    public void FixOverflowsAndUnderflows()
    {
        float totalDuration = 0;
        float oldTotalDuration = 0;

        for (int i = 0; i < Notes.Count; ++i)
        {
            oldTotalDuration = totalDuration;
            totalDuration += Notes[i].Length.Value;
            // Example: with a measure length of 4 and notes 3 and 2, i = 1 overflows. The second
            // note is replaced by a copy of length 1.
            if (totalDuration > TimeSignature.Length()) // we have an overflow
            {
                Note newNote = new Note(Notes[i]);
                Notes.RemoveRange(i, Notes.Count - i);
                float newLength = TimeSignature.Length() - oldTotalDuration;
                // The overflowing note began exactly at the measure end, so it is dropped with
                // nothing in its place.
                if (Math.Abs(newLength) < Eps)
                    break;
                    
                newLength = (float) Math.Round(newLength, 4);
                    
                newNote.SetLength(newLength);
                Notes.Add(newNote);
                break;
            }
        }
            
        // After an overflow, totalDuration still includes the overflowing note, so this branch
        // only runs when the notes never reached the measure length.
        if (totalDuration + Eps < TimeSignature.Length()) // we have an underflow
        {
            Notes.Add(new Note
            {
                Length = new Length(TimeSignature.Length() - totalDuration),
                IsRest = true
            });
            // Only the new last rest is re-split into beat-aligned rests. Rests before it are left
            // as they are.
            FixRests(Notes.Count - 1);
        }
    }

    /// <summary>
    /// Splits every pitched note, and every rest longer than a whole note, into tied chunks of at
    /// most 4. Example: 6 becomes 4 then 2. A note that fits in one chunk comes back as a
    /// flag-for-flag copy.
    /// </summary>
    public void FixLongNotes()
    {
        var orderedNotes = new List<Note>();
        for (int i = 0; i < Notes.Count; ++i) {
            float noteDuration = Notes[i].Length.Value;
            Length noteLength = new Length(noteDuration);
            
            // Rests up to a whole note keep their original object. Longer rests go through the
            // chunking below like pitched notes.
            if (Notes[i].IsRest && noteLength.Type <= LengthType.Whole)
            {
                orderedNotes.Add(Notes[i]);
                continue;
            }
            
            while (noteDuration > Eps)
            {
                float newDuration = noteDuration;
                
                // If we have a beat that is longer than a whole note, fill only a whole note to avoid creating 2 notes, one for the beat duration, the other for beat - 4.
                noteLength = new Length(newDuration);
                if (noteLength.Type > LengthType.Whole)
                    newDuration = 4;

                // isEndOfTie marks the first chunk and isStartOfTie the last one. The first chunk
                // keeps the original's incoming tie, the last keeps its outgoing tie, and every
                // inner joint is forced to tie.
                bool isEndOfTie = noteDuration == Notes[i].Length.Value;
                bool isStartOfTie = noteDuration - newDuration <= 0;

                var newNote = new Note(Notes[i]);
                newNote.SetLength(newDuration);
                for (int j = 0, length = newNote.GetNoteCount(); j < length; ++j) {
                    Note note = newNote.GetNote(j);
                    note.IsStartOfTie = isStartOfTie ? note.IsStartOfTie : true;
                    note.IsEndOfTie = isEndOfTie ? note.IsEndOfTie : true;
                }

                // A slur start stays only on the first chunk and a slur end only on the last, so
                // the split note is slurred as one unit.
                if (!isEndOfTie)
                    newNote.IsStartOfSlur = false;
                if (!isStartOfTie)
                    newNote.IsEndOfSlur = false;
                
                orderedNotes.Add(newNote);
                noteDuration -= newDuration;
            }
        }

        Notes = orderedNotes;
    }

    /// <summary>
    /// Within [startIndex, endIndex), merges each run of consecutive rests into one span and
    /// re-divides it at its place in the measure with DivideTimeIntoNotes. Notes outside the range
    /// pass through unchanged. Returns whether the note count or any length in the range changed,
    /// and only then replaces Notes.
    /// </summary>
    public bool FixRests(int startIndex = 0, int endIndex = -1)
    {
        float currentTime = 0;
        float restDuration = 0;
        var ordered = new List<Note>(Notes.Count);

        if (endIndex == -1)
            endIndex = Notes.Count;
        
        // Notes before startIndex are copied only to advance currentTime, so the rests rebuilt
        // later are aligned to their true measure time.
        for (int i = 0; i < startIndex; ++i) {
            var curNote = Notes[i];
            ordered.Add(curNote);
            currentTime += curNote.Length.Value;
        }
        
        for (int i = startIndex; i < endIndex; ++i) {
            var curNote = Notes[i];
            if (curNote.IsRest)
            {
                restDuration += curNote.Length.Value;
            }
            else // Divide rest into rest notes
            {
                // A pitched note closes the pending rest run. The run's span ends at currentTime
                // because currentTime has not yet added this note.
                if (restDuration > 0) {
                    DivideTimeIntoNotes(currentTime - restDuration, currentTime, ordered);
                    restDuration = 0;
                }
                ordered.Add(curNote);
            }
            
            currentTime += curNote.Length.Value;
        }

        if (restDuration > 0)
            DivideTimeIntoNotes(currentTime - restDuration, currentTime, ordered);

        for (int i = endIndex; i < Notes.Count; ++i)
            ordered.Add(Notes[i]);

        // Compare Ordered With Notes
        bool hasChanged = false;
        // With equal counts, only lengths are compared. Rebuilt rests with the same lengths are
        // thrown away and the old objects are kept.
        if (Notes.Count != ordered.Count) {
            hasChanged = true;
        }
        else {
            for (int i = startIndex; i < endIndex; ++i) {
                if (Notes[i].Length.Value != ordered[i].Length.Value) {
                    hasChanged = true; 
                    break;
                }
            }
        }

        if (hasChanged) {
            Notes = ordered;
        }

        return hasChanged;
    }
    
    /// <summary>
    /// Appends notes covering noteStartTime to noteEndTime, clamped to the measure length. Each
    /// step picks the largest piece that starts on a boundary and fits, trying strong-beat
    /// multiples, then a beat, then a sub-beat, then smaller halvings. Without a template the
    /// pieces are rests. With one they are tied copies of its pitch or chord whose outer ends take
    /// the template's own tie and slur flags.
    /// </summary>
    private bool DivideTimeIntoNotes(float noteStartTime, float noteEndTime, List<Note> notes, Note noteTemplate = null) 
    {
        float strongBeatInterval = TimeSignature.StrongBeatInterval();
        float beatLength = TimeSignature.BeatUnitLength();
        float beatSubLength = TimeSignature.BeatSubUnitLength();
        noteEndTime = Mathf.Min(noteEndTime, TimeSignature.Length());
        float minLength = LengthTypeExtensions.ShortestSupportedLength();
        // Marks where this call's pieces begin in notes, so the template's outer flags can later
        // be put on the first and last piece.
        int startIndex = notes.Count;

        while (noteStartTime < noteEndTime - Eps)
        {
            float noteDuration = noteEndTime - noteStartTime;

            Length noteLengthFromTimeLeft = LengthTypeExtensions.LengthFromFloatValue(noteDuration);
            // A leftover that already matches a tuplet length within 0.005 is taken whole, so
            // triplet time is not broken onto binary beat boundaries. Otherwise, from a
            // strong-beat boundary, as many whole strong intervals as fit are taken. Example:
            // interval 2, span 0 to 4 gives 4; the added Eps keeps 1.99999 from truncating to 1.
            if (noteLengthFromTimeLeft.TimeModification != null && noteLengthFromTimeLeft.TimeModification.IsTuplet() && Mathf.Abs(noteDuration - noteLengthFromTimeLeft.Value) < 0.005f)
            { // Do nothing
            }
            else if (IsTimeAtIntervalStart(noteStartTime, strongBeatInterval) && noteStartTime + strongBeatInterval <= noteEndTime)
                noteDuration = strongBeatInterval * ((int)((noteEndTime - noteStartTime) / strongBeatInterval + Measure.Eps));
            else if (IsTimeAtIntervalStart(noteStartTime, beatLength) && noteStartTime + beatLength <= noteEndTime)
                noteDuration = beatLength;
            else if (IsTimeAtIntervalStart(noteStartTime, beatSubLength) && noteStartTime + beatSubLength <= noteEndTime)
                noteDuration = beatSubLength;
            else {
                // Off every boundary, the piece runs up to the next sub-beat boundary, or to the
                // end of the span if that comes first.
                if (noteStartTime + beatSubLength <= noteEndTime) {
                    noteDuration = GetTimeToEndOfInterval(noteStartTime, beatSubLength);
                }
                else {
                    noteDuration = noteEndTime - noteStartTime;
                }

                // Halves the division until the duration equals a representable Length within Eps,
                // which is then used exactly. It gives up below the shortest supported length and
                // keeps the current duration.
                float beatDivision = beatSubLength;
                while (true)
                {
                    Length noteLength = LengthTypeExtensions.LengthFromFloatValue(noteDuration);
                    if (noteDuration > noteLength.Value - Measure.Eps && noteDuration < noteLength.Value + Measure.Eps)
                    {
                        noteDuration = noteLength.Value;
                        break;
                    }
                    
                    beatDivision /= 2;
                    if (beatDivision < minLength - Measure.Eps)
                        break;
                    else if (IsTimeAtIntervalStart(noteStartTime, beatDivision))
                    {
                        if (noteStartTime + beatDivision <= noteEndTime)
                            noteDuration = beatDivision;
                    }
                }
            }

            // A piece longer than a whole note is capped at 4. The loop then continues from the
            // new start to cover the remainder.
            if (noteDuration > Eps) {
                if (new Length(noteDuration).Type > LengthType.Whole)
                    noteDuration = 4;

                Note newNote;
                // Only the template's pitch and chord members are copied. Every piece starts fully
                // tied and unslurred, and the outer ends are fixed up after the loop.
                if (noteTemplate == null)
                    newNote = new Note{ Length = new Length(noteDuration), IsRest = true};
                else {
                    newNote = new Note {
                        Pitch = noteTemplate.Pitch != null ? new Pitch(noteTemplate.Pitch) : null,
                        ChordNotes = noteTemplate.ChordNotes != null ? Note.CopyNotes(noteTemplate.ChordNotes) : null,
                    };
                    newNote.SetLength(noteDuration);
                    for (int j = 0, length = newNote.GetNoteCount(); j < length; ++j) {
                        Note note = newNote.GetNote(j);
                        note.IsStartOfTie = true;
                        note.IsEndOfTie = true;
                        note.IsStartOfSlur = false;
                        note.IsEndOfSlur = false;
                    }
                }
                notes.Add(newNote);
            }

            noteStartTime += noteDuration;
        }
        
        // The first piece takes the template's slur start and incoming ties, and the last piece
        // its slur end and outgoing ties. This joins the group to whatever the template was joined
        // to, member by member for chords.
        if (noteTemplate != null) {
            Note startNote = notes[startIndex];
            startNote.IsStartOfSlur = noteTemplate.IsStartOfSlur;

            int chordNotesLength = startNote.GetNoteCount();
            for (int i = 0; i < chordNotesLength; ++i) {
                startNote.GetNote(i).IsEndOfTie = noteTemplate.GetNote(i).IsEndOfTie;
            }

            Note endNote = notes[notes.Count-1];
            endNote.IsEndOfSlur = noteTemplate.IsEndOfSlur;

            chordNotesLength = endNote.GetNoteCount();
            for (int i = 0; i < chordNotesLength; ++i) {
                endNote.GetNote(i).IsStartOfTie = noteTemplate.GetNote(i).IsStartOfTie;
            }
        }

        return true;
    }
    
    public List<BeamGroup> CalculateBeams() {
        return CalculateBeams(Notes, TimeSignature);
    }

    /// <summary>
    /// Walks the notes one beat unit at a time. beamStartsDict maps each open beam level (1 for
    /// eighth, up to 6) to the note index where it opened. Example: with a beat length of 1, four
    /// sixteenths of 0.25 open levels 1 and 2 at index 0, and at index 3 the beat fills, giving
    /// both levels the range 0 to 3 in one group.
    /// </summary>
    public static List<BeamGroup> CalculateBeams(List<Note> notes, TimeSignature timeSignature)
    {
        float beatUnitLength = timeSignature.BeatUnitLength();
        
        float currentTime = 0;
        int currentBeatIndex = -1;
        int previousBeatIndex = -1;
        var beamStartsDict = new Dictionary<int, int>();
        var beamGroups = new List<BeamGroup>();

        BeamGroup beamGroup = null;

        for (int i = 0; i < notes.Count; ++i)
        {
            // Rests and notes of a quarter or longer take no beams, so they close every open level
            // at the previous note.
            if (notes[i].IsRest || notes[i].Length.Type >= LengthType.Quarter)
            {
                if (beamStartsDict.Count > 0)
                {
                    CreateAllCalculatedBeams(beamStartsDict, beamGroup, i-1);
                    ResetBeamCalculation(ref currentBeatIndex, ref previousBeatIndex, beamStartsDict);

                    if (beamGroup.Count > 0)
                        beamGroups.Add(beamGroup);
                }
            }
            else
            {
                currentBeatIndex = GetNBeams(notes[i].Length.Type);
                
                // Levels this note lacks but the previous note had are closed at the previous
                // note. Example: a sixteenth then an eighth closes level 2 at the sixteenth.
                if (previousBeatIndex > currentBeatIndex)
                {
                    for (int quaverIndex = currentBeatIndex+1; quaverIndex < previousBeatIndex + 1; ++quaverIndex)
                    {
                        if (beamStartsDict[quaverIndex] == -1)
                        {
                            Debug.LogError("beamStartDict[" + quaverIndex + "] == -1");
                            break;
                        }

                        CreateBeam(beamStartsDict, beamGroup, quaverIndex, i - 1);
                    }
                }
                
                for (int quaverIndex = 1; quaverIndex < currentBeatIndex + 1; ++quaverIndex)
                {
                    if (!beamStartsDict.ContainsKey(quaverIndex))
                    {
                        beamStartsDict[quaverIndex] = i;
                        // Opening level 1 starts a new group. An empty group left from a beam that
                        // was never drawn is reused.
                        if (quaverIndex == 1)
                        {
                            if (beamGroup == null || beamGroup.Count > 0)
                                beamGroup = new BeamGroup();
                        }
                    }
                }
            }
            
            currentTime += notes[i].Length.Value;
                    // The 0.001 slack lets float sums reach the beat. The last note always closes
                    // what is still open.
                    if (currentTime >= beatUnitLength - 0.001f || i == notes.Count - 1)
                    {
                        if (beamStartsDict.Count > 0)
                        {
                            CreateAllCalculatedBeams(beamStartsDict, beamGroup, i);
                            ResetBeamCalculation(ref currentBeatIndex, ref previousBeatIndex, beamStartsDict);

                            if (beamGroup.Count > 0)
                                beamGroups.Add(beamGroup);
                        }

                        // Time past the beat keeps its remainder, for notes that cross a beat. A
                        // sum that ended just under the beat, or a final note, restarts at 0.
                        if (currentTime >= beatUnitLength) 
                            currentTime %= beatUnitLength;
                        else
                            currentTime = 0;
                    }
                    previousBeatIndex = currentBeatIndex;
        }

        return beamGroups;
    }

    /// <summary>
    /// Closes every open level at endIndex. It loops over a copy because CreateBeam removes keys
    /// from the dictionary it is given.
    /// </summary>
    private static void CreateAllCalculatedBeams(Dictionary<int, int> beamStartDict, BeamGroup beamGroup, int endIndex)
    {
        Dictionary<int, int> beamStartDictCopy = new Dictionary<int, int>(beamStartDict);
        foreach (int beamLevel in beamStartDictCopy.Keys)
        {
            int startIndex = beamStartDictCopy[beamLevel];
            // Skips a level that would span only endIndex unless level 1 opened earlier. A lone
            // note gets no beam, but a short secondary beam at the end of a longer group is still
            // drawn.
            if (startIndex == endIndex &&
                (!beamStartDictCopy.TryGetValue(1, out int eighthNoteStartIndex) || eighthNoteStartIndex >= startIndex))
                continue;

            CreateBeam(beamStartDict, beamGroup, beamLevel, endIndex);
        }
    }

    /// <summary>
    /// Records the closed range for this level in the group, then removes the level so that a later
    /// note can reopen it.
    /// </summary>
    private static void CreateBeam(Dictionary<int, int> beamStartDict, BeamGroup beamGroup, int beamLevel, int beamEndIndex)
    {
        if (!beamGroup.Contains(beamLevel))
            beamGroup[beamLevel] = new List<IndexRange>();
        beamGroup[beamLevel].Add(new IndexRange(beamStartDict[beamLevel], beamEndIndex));
        beamStartDict.Remove(beamLevel);
    }

    private static void ResetBeamCalculation(ref int numBeamsThisNote, ref int numBeamsPreviousNote, Dictionary<int, int> beamStartDict)
    {
        numBeamsThisNote = -1;
        numBeamsPreviousNote = -1;
        beamStartDict.Clear();
    }

    /// <summary>
    /// Number of beams drawn for the length type. Quarter and every other type not listed get 0.
    /// </summary>
    private static int GetNBeams(LengthType lengthType) {
        switch (lengthType)
        {
            case LengthType.TwoHundredFiftySixth:
                return 6;
            case LengthType.HundredTwentyEighth:
                return 5;
            case LengthType.SixtyFourth:
                return 4;
            case LengthType.ThirtySecond:
                return 3;
            case LengthType.Sixteenth:
                return 2;
            case LengthType.Eighth:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Scaling by 256 turns lengths down to 1/256 into integers. A value more than 0.00256 off an
    /// integer is rejected, then the bit test accepts only nonzero powers of two. Example: 0.5
    /// gives 128 and true, while 0.75 gives 192 and false.
    /// </summary>
    private static bool IsApproximatelyPowerOfTwo(float value)
    {
        float scaledValue = value * 256f;
        int roundedToNearestInt = Mathf.RoundToInt(scaledValue);
        if (scaledValue < roundedToNearestInt - 0.00256f || scaledValue > roundedToNearestInt + 0.00256f)
            return false;
        
        return roundedToNearestInt != 0 && (roundedToNearestInt & (roundedToNearestInt - 1)) == 0;
    }
    
    // Assume notes don't overlay between different tuplets. this means that there are no notes with length 1/6 followed by
    // a note of length 1/4
    public List<IndexRange> CalculateTuplets() {
        // Collects runs of consecutive tuplet notes as index ranges. A run closes when its total
        // length reaches a power of two, when a different time modification starts, when a
        // non-tuplet note comes, or at the end. Example: three notes of 1/3 each sum to 1 and
        // close as one range.
        var tripletIndexes = new List<IndexRange>();
        TimeModification timeMod = null;
        float tupletDuration = 0;
        int startTripletRange = 0;

        for (int i = 0; i < Notes.Count; ++i) {
            Note note = Notes[i];
            TimeModification noteTimeMod = note.Length.TimeModification;
            bool isTuplet = noteTimeMod != null && noteTimeMod.IsTuplet();
            if (isTuplet)
            {
                if (timeMod == null) {
                    timeMod = noteTimeMod;
                    startTripletRange = i;
                }

                // A different modification closes the run at the previous note. A new run starts
                // at this note, already holding its length.
                if (!noteTimeMod.Equals(timeMod)) {
                    AddTupletRange(tripletIndexes, ref tupletDuration, ref timeMod, ref startTripletRange, i - 1, note.Length.Value, noteTimeMod, i);
                }
                else {
                    tupletDuration += note.Length.Value;
                    // Sextuplet runs need more than three notes before a power-of-two total can
                    // close them, so half a sextuplet is not taken as a whole group.
                    if (IsApproximatelyPowerOfTwo(tupletDuration) && (noteTimeMod.GetTupletType() != TupletType.Sextuplet || i + 1 - startTripletRange > 3)) {
                        AddTupletRange(tripletIndexes, ref tupletDuration, ref timeMod, ref startTripletRange, i, 0, null, i + 1);
                    }
                }
            }
            else if (tupletDuration > 0) {
                AddTupletRange(tripletIndexes, ref tupletDuration, ref timeMod, ref startTripletRange, i - 1, 0, null, i);
            }
        }

        if (tupletDuration > 0) {
            AddTupletRange(tripletIndexes, ref tupletDuration, ref timeMod, ref startTripletRange, Notes.Count - 1, 0, null, 0);
        }

        return tripletIndexes;
    }

    /// <summary>
    /// Records the range and resets the run state to the given values. A null modification with
    /// duration 0 means no run is open.
    /// </summary>
    private void AddTupletRange(List<IndexRange> ranges, ref float tupletDuration, ref TimeModification timeModification, ref int startTupletRange, int rangeEnd, float tupletDurationNew, TimeModification timeModificationNew, int startTupletRangeNew) {
        ranges.Add(new IndexRange(startTupletRange, rangeEnd));

        tupletDuration = tupletDurationNew;
        timeModification = timeModificationNew;
        startTupletRange = startTupletRangeNew;
    }
    
    /// <summary>
    /// Grows the list by nIndexes and moves every note from startIndex right by that much. The
    /// opened slots still hold their old notes until the caller overwrites them.
    /// </summary>
    private void ShiftNotesRight(int startIndex, int nIndexes)
    {
        Notes.Capacity += nIndexes;
        for (int i = 0; i < nIndexes; ++i)
            Notes.Add(null);

        for (int i = Notes.Count - 1; i >= startIndex + nIndexes; --i)
            Notes[i] = Notes[i - nIndexes];
    }
    
    /// <summary>
    /// Moves the tail starting at startIndex left by nIndexes and trims the end, so the nIndexes
    /// notes just before startIndex are dropped.
    /// </summary>
    private void ShiftNotesLeft(int startIndex, int nIndexes)
    {
        for (int i = startIndex; i < Notes.Count; ++i)
            Notes[i - nIndexes] = Notes[i];

        Notes.RemoveRange(Notes.Count - nIndexes, nIndexes);
    }
    
    /// <summary>
    /// True when time is a whole multiple of interval within Mathf.Approximately. Example: 1.5 over
    /// 0.5 is 3, so true, while 1.25 over 0.5 is 2.5, so false.
    /// </summary>
    private static bool IsTimeAtIntervalStart(float time, float interval)
    {
        float intervals = time / interval;
        return Mathf.Approximately(intervals, (int) intervals);
    }
    
    /// <summary>
    /// Example: time 1.25 with interval 0.5 gives 2.5 intervals, so 0.5 − (1.25 − 1.0) = 0.25 is
    /// left. On a boundary, the full interval is returned.
    /// </summary>
    private static float GetTimeToEndOfInterval(float time, float intervalLength)
    {
        float intervals = time / intervalLength;
        if (Mathf.Approximately(intervals, (int) intervals))
            return intervalLength;
        else
            return intervalLength - (time - (int) intervals * intervalLength);
    }
    
    /// <summary>
    /// Notes are compared element by element with Note.Equals, then the other fields, with Bpm
    /// compared exactly.
    /// </summary>
    public bool Equals(Measure other)
    {
        List<Note> otherNotes = other.Notes;
        if (Notes.Count != otherNotes.Count)
            return false;
        for (int i = 0; i < Notes.Count; ++i) {
            if (!Notes[i].Equals(otherNotes[i]))
                return false;
        }
        return
            TimeSignature.Equals(other.TimeSignature) &&
            Bpm == other.Bpm &&
            HasRepeatStart == other.HasRepeatStart &&
            HasRepeatEnd == other.HasRepeatEnd &&
            RepeatEndingNumber == other.RepeatEndingNumber &&
            Clef.Equals(other.Clef) &&
            KeySignature.Equals(other.KeySignature);
    }

    public override bool Equals(object _other) {
        if (!(_other is Measure other))
            return false;
        return Equals(other);
    }

    /// <summary>
    /// Combines the field hashes with the same multiplier as Note.GetHashCode. Notes is hashed
    /// through the list object itself.
    /// </summary>
    public override int GetHashCode() {
        return
            (((((((92821 + Notes.GetHashCode()) 
                * 92821 + TimeSignature.GetHashCode()) 
                * 92821 + Bpm.GetHashCode()) 
                * 92821 + HasRepeatStart.GetHashCode()) 
                * 92821 + HasRepeatEnd.GetHashCode()) 
                * 92821 + RepeatEndingNumber.GetHashCode()) 
                * 92821 + Clef.GetHashCode()) 
                * 92821 + KeySignature.GetHashCode();
    }

    /// <summary>
    /// Prints a header line, the repeat flags only when set, and then each note on its own lines.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendFormat("Measure [Bpm: {0}, TS: {1}, Clef: {2}, KS: {3}]\n",
            Bpm, TimeSignature != null ? TimeSignature.ToString() : "null", Clef != null ? Clef.ToString() : "null", KeySignature != null ? KeySignature.ToString() : "null");
        if (HasRepeatStart)
            sb.AppendLine("HasRepeatStart");
        if (HasRepeatEnd)
            sb.AppendLine("HasRepeatEnd");
        if (RepeatEndingNumber != 0)
            sb.AppendLine("RepeatEndingNumber = "+RepeatEndingNumber);

        sb.Append("\n");
        sb.Append(Notes.ToStringAllElements("\n"));
        return sb.ToString();
    }
}
