/*
 * Tests for the score model, with ScoreBuild making each score through the model's own methods
 * rather than by hand. The tests cover a score built from parts and copied in depth, a binary save
 * and load that also reads a file from before version 13000, per-measure change tracking with
 * blocking and grouping by measure, and the byte bit helpers. Each test builds its own score, so
 * no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// Scores built through the model's own methods; lengths are in quarter notes.
static class ScoreBuild
{
	// One part, one treble staff in C major 4/4, nMeasures whole rests.
	public static Score New(int nMeasures, int fifths = 0)
	{
		var score = Score.GetInitializedScore();
		score.Title = "Title";
		score.Author = "Author";
		// The single rest of 4 * nMeasures quarter notes (12 for three measures) is what
		// GenerateMeasures lays out over the 4/4 bars.
		score.AllStaves[0].Measures = Staff.GenerateMeasures(new List<Note> { Rest(4f * nMeasures) }, new TimeSignature(4, 4), 120f,
			new Clef(ClefType.Treble), new KeySignature(KeySignatureMode.Major, fifths), 0);
		return score;
	}

	public static Note N(float length, int step, int octave = 4, int alter = 0) =>
		new Note { Length = new Length(length), Pitch = new Pitch(octave, step, alter) };

	public static Note Rest(float length) => new Note { Length = new Length(length), IsRest = true };

	// Enters notes one after the other from the start of a measure of staff 0.
	public static void Enter(Score score, int measureIndex, float time, params Note[] notes) =>
		score.ReplaceAtTimeWithOverflow(0, measureIndex, time, new List<Note>(notes), new float[notes.Length]);

	// A selection per staff of the score: the indexes in staff 0, none in the others.
	public static List<List<NoteIndex>> Sel(Score score, params NoteIndex[] indexes)
	{
		// Staff 0 takes the given indexes, and the others get empty lists, so the selection has
		// one list per staff.
		var selection = new List<List<NoteIndex>> { new List<NoteIndex>(indexes) };
		while (selection.Count < score.AllStaves.Count) selection.Add(new List<NoteIndex>());
		return selection;
	}

	public static List<float> Lengths(Measure measure) => measure.Notes.ConvertAll(n => n.Length.Value);
}

public class ScoreModelTests
{
	[Fact]
	public void ScoreIsCreatedFromPartsAndDeepCopied()
	{
		var score = ScoreBuild.New(2);
		var first = score.Parts[0];
		var violin = new Part { Name = "Violin", Instrument = PartInstrumentType.violin, Staves = new List<Staff> { new Staff(score.AllStaves[0]) } };
		var twoParts = new Score(new List<Part> { first, violin });
		Assert.Equal(2, twoParts.AllStaves.Count);
		// Each part here has one staff, so staff 1 is the violin's, part 1; there are only two
		// staves, so index 2 throws.
		Assert.Equal(1, twoParts.CreateStaffIndex(1).PartIndex);
		Assert.Throws<ArgumentOutOfRangeException>(() => twoParts.CreateStaffIndex(2));

		var copy = new Score(twoParts);
		Assert.True(copy.Equals(twoParts));
		// The copy must own its measures; otherwise the edit below would also show in twoParts and
		// Equals would stay true.
		Assert.NotSame(twoParts.AllStaves[1].Measures[0], copy.AllStaves[1].Measures[0]);
		copy.AllStaves[1].Measures[1].Notes[0] = ScoreBuild.N(4f, 0);
		Assert.False(copy.Equals(twoParts));
		Assert.True(twoParts.AllStaves[1].Measures[1].Notes[0].IsRest);
	}

	[Fact]
	public void BinaryScoreRoundTripsAndOldFilesKeepPartDefaults()
	{
		var score = ScoreBuild.New(2);
		// Measure 0 becomes a sharp step 0 in octave 5 lasting one quarter, then step 4 lasting
		// three quarters.
		ScoreBuild.Enter(score, 0, 0f, ScoreBuild.N(1f, 0, 5, 1), ScoreBuild.N(3f, 4));
		var chord = Note.CreateChordedNote(ScoreBuild.N(2f, 2));
		chord.AddToChord(ScoreBuild.N(2f, 4));
		ScoreBuild.Enter(score, 1, 2f, chord);
		// NoteIndex(1, 0) is the chord at the start of measure 1, which comes back after loading
		// with a 2:3 time modification.
		score.AllStaves[0].ConvertToTuplets(new List<NoteIndex> { new NoteIndex(1, 0) }, TupletType.Triplet, out _);
		score.Parts[0].Instrument = PartInstrumentType.violin;
		score.Parts[0].IsVisible = false;
		score.ProgramVersion = 13001;

		var stream = new MemoryStream();
		score.Save(new BinaryWriter(stream));
		var loaded = Score.Load(new BinaryReader(new MemoryStream(stream.ToArray())));
		Assert.True(loaded.Equals(score));
		Assert.Equal(new TimeModification(2, 3), loaded.AllStaves[0].Measures[1].Notes[0].Length.TimeModification);
		Assert.Equal(PartInstrumentType.violin, loaded.Parts[0].Instrument);
		Assert.False(loaded.Parts[0].IsVisible);

		// A file from before version 13000 holds only the part's name: drop the four fields after it.
		score.ProgramVersion = 12000;
		stream = new MemoryStream();
		score.Save(new BinaryWriter(stream));
		var header = new MemoryStream();
		var w = new BinaryWriter(header);
		// These writes repeat the start of the save up to the part's name, so the header's length
		// is the offset of the fields to drop.
		w.Write(12000); w.Write(score.Title); w.Write(score.Author); w.Write(""); w.Write(1); w.Write(score.Parts[0].Name);
		var bytes = new List<byte>(stream.ToArray());
		// BinaryWriter writes an empty string as a single length byte, so 1 + 4 + 1 + 1 = 7 bytes
		// are removed.
		bytes.RemoveRange((int)header.Length, 1 + 4 + 1 + 1); // empty abbreviated name, instrument, two flags
		var old = Score.Load(new BinaryReader(new MemoryStream(bytes.ToArray())));
		Assert.True(old.Equals(score));
		Assert.True(old.Parts[0].IsVisible && old.Parts[0].IsUnmuted);
		Assert.Equal(PartInstrumentType.acoustic_grand_piano, old.Parts[0].Instrument);
	}

	[Fact]
	public void ChangesAreTrackedPerMeasureWithDeleteBeforeAdd()
	{
		var score = ScoreBuild.New(3);
		score.AddStaff(new StaffInfo { Clef = new Clef(ClefType.Bass), KeySignature = new KeySignature(KeySignatureMode.Major, 0) }, 0);
		score.ClearChanges();
		var staff = score.AllStaves[0];
		staff.Changes.AddMeasureChange(2, MeasureChangeType.Add);
		staff.Changes.AddMeasureChange(1, MeasureChangeType.Change);
		staff.Changes.AddMeasureChange(2, MeasureChangeType.Delete);
		staff.Changes.AddMeasureChange(2, MeasureChangeType.Delete); // deletes at one index are all kept
		staff.Changes.AddMeasureChange(1, MeasureChangeType.Change); // other types only once
		// At index 2 both deletes come before the add, even though the add was recorded first.
		Assert.Equal(new[] { new MeasureChange(1, MeasureChangeType.Change), new MeasureChange(2, MeasureChangeType.Delete),
			new MeasureChange(2, MeasureChangeType.Delete), new MeasureChange(2, MeasureChangeType.Add) }, staff.Changes.CalculateMeasureChanges());

		// Blocking on Add keeps a measure that was added from also being changed.
		score.ClearChanges();
		score.BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType.Add);
		score.AddMeasures(new List<int> { 0 }, 1);
		staff.Changes.AddMeasureChange(1, MeasureChangeType.Change);
		var perStaff = score.CalculateMeasureChanges();
		// Both staves report only the Add, so the Change recorded after it at index 1 was dropped.
		Assert.Equal(new[] { new MeasureChange(1, MeasureChangeType.Add) }, perStaff[0]);
		Assert.Equal(new[] { new MeasureChange(1, MeasureChangeType.Add) }, perStaff[1]);

		score.AllStaves[1].Changes.AddMeasureChange(3, MeasureChangeType.ChangePitchOnly);
		var byMeasure = Score.CreateChangesByMeasureIndex(score.CalculateMeasureChanges());
		// Measures 1 and 3 changed, so there are two groups; each holds one entry per staff.
		Assert.Equal(2, byMeasure.Count);
		// Staff 0 has no change at measure 3, so its entry there is Nothing.
		Assert.Equal(new MeasureChange(3, MeasureChangeType.Nothing), byMeasure[1][0]);
		Assert.Equal(new MeasureChange(3, MeasureChangeType.ChangePitchOnly), byMeasure[1][1]);
	}

	// SetBit and UnsetBit change the caller's byte.
	[Fact]
	public void BitsAreSetAndUnsetOnTheCallersByte()
	{
		byte flags = 0b0001;
		// 0b0001 with bit 2 set is 0b0101; unsetting bit 0 then leaves 0b0100, which is 4.
		flags.SetBit(2);
		Assert.True(flags.IsBitSet(2));
		flags.UnsetBit(0);
		Assert.Equal(0b0100, flags);
	}
}
