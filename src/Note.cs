/*
 * Models one note, rest or chord. A chord is a container Note whose ChordNotes hold the pitched
 * members: the container carries length and slurs, and the members carry pitch and ties.
 * GetNoteCount and GetNote let callers treat a single note as a one-member chord, so Measure can
 * loop over ties the same way for both. Chord members are kept ordered from greatest to least by
 * Pitch.CompareTo.
 */
using System;
using System.Collections.Generic;

public class Note : IEquatable<Note> {
    public Length Length;
    public Pitch Pitch;
    public bool IsRest;
    public bool IsEndOfTie;
    public bool IsStartOfTie;
    public bool IsEndOfSlur;
    public bool IsStartOfSlur;

    /// <summary>
    /// Null and empty both mean "not a chord" for IsChord, Equals and the copy constructor.
    /// </summary>
    public List<Note> ChordNotes;

    public bool IsChord => ChordNotes != null && ChordNotes.Count > 0;

    public Note() { }

    public Note(Note other)
    {
        Length = new Length(other.Length);
        Pitch = other.Pitch != null ? new Pitch(other.Pitch) : null;
        IsRest = other.IsRest;
        IsStartOfTie = other.IsStartOfTie;
        IsEndOfTie = other.IsEndOfTie;
        IsStartOfSlur = other.IsStartOfSlur;
        IsEndOfSlur = other.IsEndOfSlur;

        // An empty but non-null ChordNotes list is copied as null.
        if (other.IsChord)
            ChordNotes = CopyNotes(other.ChordNotes);
    }

    /// <summary>
    /// Length is kept, so the rest fills the same time. Every pitch, tie, slur and chord member is
    /// cleared.
    /// </summary>
    public void TransformToRest()
    {
        IsRest = true;
        Pitch = null;
        IsStartOfTie = false;
        IsEndOfTie = false;
        IsStartOfSlur = false;
        IsEndOfSlur = false;
        ChordNotes = null;
    }
    
    public static List<Note> CopyNotes(List<Note> notes) {
        int nNotes = notes.Count;
        List<Note> newNotes = new List<Note>(nNotes);
        for (int i = 0; i < nNotes; i++)
            newNotes.Add(new Note(notes[i]));
        return newNotes;
    }

    /// <summary>
    /// The existing note object itself becomes the first member. Its slur flags move to the new
    /// pitchless container, so slurs live only on the chord.
    /// </summary>
    public static Note CreateChordedNote(Note existingNote) {
        var chordedNote = new Note {
            Length = new Length(existingNote.Length),
            IsRest = false,
            Pitch = null,
            IsStartOfSlur = existingNote.IsStartOfSlur,
            IsEndOfSlur = existingNote.IsEndOfSlur,
            ChordNotes = new List<Note> {
                existingNote
            }
        };
        
        existingNote.IsStartOfSlur = false;
        existingNote.IsEndOfSlur = false;
        return chordedNote;
    }
    
    /// <summary>
    /// Inserts before the first member that compares lower, which keeps the order descending. A
    /// pitch equal to existing ones goes after them.
    /// </summary>
    public void AddToChord(Note note) {
        for (int i = 0; i < ChordNotes.Count; ++i) {
            if (note.Pitch.CompareTo(ChordNotes[i].Pitch) > 0) {
                ChordNotes.Insert(i, note);
                return;
            }
        }
        
        ChordNotes.Add(note);
    }
    
    /// <summary>
    /// Comparing b to a sorts descending. Equal pitches keep their relative order because the sort
    /// is stable.
    /// </summary>
    public void SortChord() {
        ChordNotes.StableInsertionSort((a, b) => b.Pitch.CompareTo(a.Pitch));
    }
    
    public void RemoveFromChord(int indexInChord)
    {
        ChordNotes.RemoveAt(indexInChord);
    }
    
    /// <summary>
    /// Members get their own new Length objects so that chord lengths stay in step with the
    /// container.
    /// </summary>
    public void SetLength(float value) {
        Length = new Length(value);
        if (IsChord) {
            for (int i = 0; i < ChordNotes.Count; ++i) {
                ChordNotes[i].Length = new Length(value);
            }
        }
    }
    
    /// <summary>
    /// Returns the member, or this note, whose pitch equals the given one, or null. A chord
    /// container's own null Pitch is never checked.
    /// </summary>
    public Note NoteWithPitch(Pitch pitch)
    {
        if (IsChord) {
            for (int i = 0; i < ChordNotes.Count; ++i) {
                if (ChordNotes[i].Pitch.Equals(pitch)) {
                    return ChordNotes[i];
                }
            }
        } else if (Pitch != null && Pitch.Equals(pitch))
            return this;
        return null;
    }
    
    /// <summary>
    /// Returns the first member, or this note for a non-chord, that passes the filter, or null if
    /// none does.
    /// </summary>
    public Note FindNote(Func<Note, bool> filter)
    {
        if (IsChord) {
            for (int i = 0, cnt = ChordNotes.Count; i < cnt; ++i) {
                var note = ChordNotes[i];
                if (filter(note))
                    return note;
            }
        } else if (filter(this))
            return this;
        return null;
    }

    public int GetNoteCount() {
        return IsChord ? ChordNotes.Count : 1;
    }

    /// <summary>
    /// For a non-chord, any index returns this note, matching a count of 1.
    /// </summary>
    public Note GetNote(int index) {
        return IsChord ? ChordNotes[index] : this;
    }

    /// <summary>
    /// Chord members are matched by position, so this relies on both chords keeping the same
    /// ordering.
    /// </summary>
    public bool HaveSamePitches(Note otherNote) {
        if (IsChord) {
            if (!otherNote.IsChord)
                return false;
            for (int i = 0; i < ChordNotes.Count; ++i) {
                if (!ChordNotes[i].Pitch.Equals(otherNote.ChordNotes[i].Pitch))
                    return false;
            }
            return true;
        }
        else {
            if (otherNote.IsChord)
                return false;
            return Pitch == null ? otherNote.Pitch == null : Pitch.Equals(otherNote.Pitch);
        }
    }

    /// <summary>
    /// True only when each member at the same position starts a tie, its counterpart ends one, and
    /// both have the same pitch.
    /// </summary>
    public bool IsChordFullyTiedTo(Note otherChord) {
        if (ChordNotes.Count != otherChord.ChordNotes.Count)
            return false;

        for (int i = 0; i < ChordNotes.Count; ++i) {
            Note note = ChordNotes[i];
            Note otherNote = otherChord.ChordNotes[i];
            if (!note.IsStartOfTie || !otherNote.IsEndOfTie || !note.Pitch.Equals(otherNote.Pitch)) {
                return false;
            }
        }
        
        return true;
    }

    public bool Equals(Note other)
    {
        // Chord members are compared first, in order. Null and empty member lists count as the
        // same.
        bool chordNull = ChordNotes == null || ChordNotes.Count == 0;
        bool otherChordNull = other.ChordNotes == null || other.ChordNotes.Count == 0;
        if (chordNull != otherChordNull)
            return false;
        if (!chordNull)
        {
            if (ChordNotes.Count != other.ChordNotes.Count)
                return false;
            for (int i = 0; i < ChordNotes.Count; ++i)
            {
                if (!ChordNotes[i].Equals(other.ChordNotes[i]))
                    return false;
            }
        }
        return
            Length.Equals(other.Length) &&
            (Pitch == null ? other.Pitch == null : other.Pitch != null && Pitch.Equals(other.Pitch)) &&
            IsRest == other.IsRest &&
            IsEndOfTie == other.IsEndOfTie &&
            IsStartOfTie == other.IsStartOfTie &&
            IsEndOfSlur == other.IsEndOfSlur &&
            IsStartOfSlur == other.IsStartOfSlur;
    }

    public override bool Equals(object _other) {
        if (!(_other is Note other))
            return false;
        return Equals(other);
    }
    
    /// <summary>
    /// Chord members are hashed in order, so the hash follows Equals for chords.
    /// </summary>
    public override int GetHashCode() {
        // An empty or null member list adds 0, as Equals treats them the same.
        int chordHash = 0;
        if (IsChord) {
            for (int i = 0; i < ChordNotes.Count; ++i)
                chordHash = chordHash * 92821 + ChordNotes[i].GetHashCode();
        }
        return
            (((((((92821 + Length.GetHashCode()) 
                * 92821 + (Pitch != null ? Pitch.GetHashCode() : 0)) 
                * 92821 + IsRest.GetHashCode()) 
                * 92821 + IsEndOfTie.GetHashCode()) 
                * 92821 + IsStartOfTie.GetHashCode()) 
                * 92821 + IsEndOfSlur.GetHashCode()) 
                * 92821 + IsStartOfSlur.GetHashCode()) 
                * 92821 + chordHash;
    }

    public override string ToString() {
        return ToStringIndented();
    }
    
    /// <summary>
    /// Recurses into chord members with a deeper indent so the nesting shows.
    /// </summary>
    private string ToStringIndented(string indent = "") {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(indent + "Note: Length: " + (Length != null ? Length.ToString() : "null"));
        if (Pitch != null)
            sb.AppendLine(indent + "      " + Pitch.ToString());
        if (IsRest)
            sb.AppendLine(indent + "      IsRest");
        if (IsEndOfTie)
            sb.AppendLine(indent + "      IsEndOfTie");
        if (IsStartOfTie)
            sb.AppendLine(indent + "      IsStartOfTie");
        if (IsEndOfSlur)
            sb.AppendLine(indent + "      IsEndOfSlur");
        if (IsStartOfSlur)
            sb.AppendLine(indent + "      IsStartOfSlur");
        if (IsChord) {
            sb.AppendLine(indent + "      Chord [");
            foreach (Note child in ChordNotes)
                sb.AppendLine(child.ToStringIndented(indent + "            "));
            sb.AppendLine(indent + "      ]");
        }
        return sb.ToString();
    }
}
