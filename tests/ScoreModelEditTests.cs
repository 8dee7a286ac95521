using System.Collections.Generic;
using Xunit;
using static ScoreBuild;

public class ScoreModelEditTests
{
	[Fact]
	public void NotesAndChordsAreEnteredRepitchedAndGetAccidentals()
	{
		var score = New(2, fifths: 1);
		score.AddStaff(new StaffInfo { Clef = new Clef(ClefType.Bass), KeySignature = new KeySignature(KeySignatureMode.Major, 1) }, 0);
		var staff = score.AllStaves[0];

		// A half note on beat 4 is split at the bar line into two tied quarters.
		Enter(score, 0, 3f, N(2f, 0, 5));
		Assert.Equal(new List<float> { 2f, 1f, 1f }, Lengths(staff[0]));
		Assert.True(staff[0, 2].IsStartOfTie && staff[1, 0].IsEndOfTie);

		// Overflow past the last measure appends a measure to every staff.
		Enter(score, 1, 3f, N(2f, 4));
		Assert.Equal(3, staff.Measures.Count);
		Assert.Equal(3, score.AllStaves[1].Measures.Count);
		Assert.False(staff[2].ReplaceAtTime(3.5f, new List<Note> { N(1f, 0) })); // past the bar line

		// Keyboard entry: the half rest becomes two quarter Fs, sharp in G major, below the middle line.
		score.ReplaceNoteWithNotesAtPitchStep(0, new NoteIndex(0, 0), new List<Note> { Rest(1f), Rest(1f) }, 3, false);
		Assert.Equal(new Pitch(4, 3, 1), staff[0, 1].Pitch);
		Assert.False(staff[0, 1].IsRest);

		// A letter key on a chord keeps its first note and moves it to the step.
		var chord = Note.CreateChordedNote(N(1f, 0));
		chord.AddToChord(N(1f, 2));
		Assert.Equal(new Pitch(4, 2), chord.ChordNotes[0].Pitch);
		Assert.True(staff[0].ReplaceAt(0, new List<Note> { chord }));
		Assert.True(score.ChangePitchToStep(Sel(score, new NoteIndex(0, 0)), 1, true));
		Assert.False(staff[0, 0].IsChord);
		Assert.Equal(new Pitch(5, 1), staff[0, 0].Pitch);

		// An accidental on a tied note goes along the whole tie.
		var affected = staff.AddAccidentalToNote(new NoteIndex(0, 3), -1);
		Assert.Equal(2, affected.Count);
		Assert.Equal(new Pitch(5, 0, -1), staff[1, 0].Pitch);
		Assert.True(staff[0, 3].IsStartOfTie && staff[1, 0].IsEndOfTie);

		// A tie start with no note of its pitch after it takes the accidental alone.
		staff[0, 1].IsStartOfTie = true;
		Assert.Single(staff.AddAccidentalToNote(new NoteIndex(0, 1), 0));
		Assert.Equal(new Pitch(4, 3), staff[0, 1].Pitch);
	}

	[Fact]
	public void NotesAndDecoratorsAreDeleted()
	{
		var score = New(2);
		Enter(score, 0, 0f, N(1f, 0, 5, 1), N(1f, 2), N(1f, 2), N(1f, 4));
		var staff = score.AllStaves[0];
		staff.PlaceTie(new NoteIndex(0, 1), new NoteIndex(0, 2));
		staff.PlaceSlur(new NoteIndex(0, 2), new NoteIndex(0, 3));

		staff.DeleteDecorator_Accidental(new NoteIndex(0, 0));
		Assert.Equal(0, staff[0, 0].Pitch.Alter);
		Assert.True(staff.DeleteDecorator_Tie(new NoteIndex(0, 1)));
		Assert.False(staff[0, 1].IsStartOfTie || staff[0, 2].IsEndOfTie);
		Assert.False(staff.DeleteDecorator_Tie(new NoteIndex(0, 1)));
		Assert.True(staff.DeleteDecorator_Slur(new NoteIndex(0, 2)));
		Assert.False(staff[0, 2].IsStartOfSlur || staff[0, 3].IsEndOfSlur);

		// Two neighbouring notes become one half rest; a rest can't be deleted again.
		Assert.True(score.DeleteNotes(Sel(score, new NoteIndex(0, 2), new NoteIndex(0, 3))));
		Assert.Equal(new List<float> { 1f, 1f, 2f }, Lengths(staff[0]));
		Assert.True(staff[0, 2].IsRest);
		Assert.False(score.DeleteNotes(Sel(score, new NoteIndex(0, 2))));
	}

	[Fact]
	public void NotesAreTransposedBySemitonesStepsAndKeySignature()
	{
		var score = New(2);
		Enter(score, 0, 0f, N(1f, 0), N(1f, 2), N(2f, 6));
		var staff = score.AllStaves[0];
		var all = Sel(score, new NoteIndex(0, 0), new NoteIndex(0, 1), new NoteIndex(0, 2));

		score.Transpose(all, 1);
		Assert.Equal(new[] { new Pitch(4, 0, 1), new Pitch(4, 3), new Pitch(5, 0) },
			new[] { staff[0, 0].Pitch, staff[0, 1].Pitch, staff[0, 2].Pitch });
		score.Transpose(all, -1, false); // steps keep the accidental
		Assert.Equal(new[] { new Pitch(3, 6, 1), new Pitch(4, 2), new Pitch(4, 6) },
			new[] { staff[0, 0].Pitch, staff[0, 1].Pitch, staff[0, 2].Pitch });

		// C major to D major is two semitones up; black keys going up are spelt sharp.
		staff.TransposeByKeySignatureChange(all[0], new KeySignature(KeySignatureMode.Major, 0), new KeySignature(KeySignatureMode.Major, 2));
		Assert.Equal(new[] { new Pitch(4, 1), new Pitch(4, 3, 1), new Pitch(5, 0, 1) },
			new[] { staff[0, 0].Pitch, staff[0, 1].Pitch, staff[0, 2].Pitch });

		// Selecting one end of a tie takes the other end along, and the tie survives.
		Enter(score, 1, 3f, N(2f, 0));
		var tied = score.CalculateNoteIndexesIncludingTiedNoteIndexes(Sel(score, new NoteIndex(1, 2)));
		Assert.Equal(new[] { new NoteIndex(1, 2), new NoteIndex(2, 0) }, tied[0]);
		score.Transpose(tied, 2);
		Assert.Equal(new Pitch(4, 1), staff[2, 0].Pitch);
		Assert.True(staff[1, 2].IsStartOfTie && staff[2, 0].IsEndOfTie);
	}

	[Fact]
	public void DotsTupletsAndRestsFitTheMeasure()
	{
		var score = New(2);
		Enter(score, 0, 0f, N(1f, 0), N(1f, 2), N(2f, 4));
		var staff = score.AllStaves[0];

		// Dotting the first quarter overwrites the next one; what is left of it becomes a rest.
		Assert.True(score.ToggleDottedNotes(Sel(score, new NoteIndex(0, 0)), out bool hadError));
		Assert.False(hadError);
		Assert.Equal(new List<float> { 1.5f, .5f, 2f }, Lengths(staff[0]));
		Assert.True(staff[0, 1].IsRest);

		// A half note becomes a triplet of quarters.
		staff.ConvertToTuplets(new List<NoteIndex> { new NoteIndex(0, 2) }, TupletType.Triplet, out var failed);
		Assert.Null(failed);
		Assert.Equal(5, staff[0].Notes.Count);
		Assert.Equal(new TimeModification(2, 3), staff[0, 4].Length.TimeModification);
		Assert.Equal(LengthType.Quarter, staff[0, 4].Length.Type);

		// A note too short to split throws, with a message for the user.
		Enter(score, 1, 0f, N(.25f, 0), N(.25f, 0));
		var error = Assert.Throws<NoteTooShortException>(() =>
			staff.ConvertToTuplets(new List<NoteIndex> { new NoteIndex(1, 0) }, TupletType.Triplet, out _));
		Assert.False(string.IsNullOrEmpty(error.exceptionString));

		// A rest over the bar line is split, not stretched: 3 beats from beat 3 give 2 + 1.
		score.ReplaceAtTimeWithOverflow(0, 0, 2f, new List<Note> { Rest(3f) }, new float[1]);
		Assert.Equal(2f, staff[0].Notes[staff[0].Notes.Count - 1].Length.Value);
		Assert.Equal(4f, staff[0].CalculateTimeOfNoteAt(staff[0].Notes.Count));
		Assert.True(staff[1, 0].IsRest && !staff[1, 0].IsEndOfTie);

		// Rests re-split on the beats; overflow is cut at the bar line.
		var measure = staff[1];
		measure.Notes = new List<Note> { N(1f, 0), Rest(.5f), Rest(2.5f) };
		Assert.True(measure.FixRests());
		Assert.Equal(new List<float> { 1f, 1f, 2f }, Lengths(measure));
		measure.Notes.Add(N(2f, 0));
		measure.FixOverflowsAndUnderflows();
		Assert.Equal(4f, measure.CalculateTimeOfNoteAt(measure.Notes.Count));
	}

	[Fact]
	public void TiesAndSlursArePlacedAndOrphansRemoved()
	{
		var score = New(2);
		Enter(score, 0, 0f, N(1f, 0), N(1f, 0), N(1f, 0), N(1f, 2), N(4f, 4));
		var staff = score.AllStaves[0];

		staff.PlaceTie(new NoteIndex(0, 0), new NoteIndex(0, 2));
		Assert.True(staff[0, 0].IsStartOfTie);
		Assert.True(staff[0, 1].IsEndOfTie && staff[0, 1].IsStartOfTie);
		Assert.True(staff[0, 2].IsEndOfTie);
		staff.PlaceTie(new NoteIndex(0, 2), new NoteIndex(0, 3)); // other pitch: no tie
		Assert.False(staff[0, 2].IsStartOfTie);

		staff.PlaceSlur(new NoteIndex(0, 3), new NoteIndex(1, 0));
		Assert.True(staff[0, 3].IsStartOfSlur && staff[1, 0].IsEndOfSlur);

		// A tie end without a start and a slur start without an end are cleared.
		staff[1, 0].IsEndOfTie = true;
		staff[1, 0].IsStartOfSlur = true;
		score.FixTiesAndSlurs();
		Assert.False(staff[1, 0].IsEndOfTie || staff[1, 0].IsStartOfSlur);
		Assert.True(staff[1, 0].IsEndOfSlur && staff[0, 0].IsStartOfTie);
	}
}
