using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using Xunit;

public class MidiTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "midi-tests-" + Guid.NewGuid().ToString("N"));

	public MidiTests() { Directory.CreateDirectory(folder); }
	public void Dispose() { Directory.Delete(folder, true); }

	int tempo = 666666; // 90 bpm, truncated as MidiScoreExporter writes it
	long metaTrackEnd; // the meta track's end-of-track tick; 0 leaves it at the track's last event

	// Writes a type-1 file at 480 ticks a quarter: a meta track, then one track per (name, channel, patch, notes as note/start/length in quarters).
	string WriteMidi(params (string name, int channel, int patch, (int note, float start, float length)[] notes)[] tracks)
	{
		var events = new MidiEventCollection(1, 480);
		var meta = events.AddTrack();
		meta.Add(new TextEvent("Little Waltz", MetaEventType.SequenceTrackName, 0));
		meta.Add(new TempoEvent(tempo, 0));
		meta.Add(new TimeSignatureEvent(0, 3, 2, 24, 8)); // 3/4
		meta.Add(new KeySignatureEvent(-1, 0, 0)); // F major
		if (metaTrackEnd > 0)
			meta.Add(new MetaEvent(MetaEventType.EndTrack, 0, metaTrackEnd));
		foreach (var track in tracks)
		{
			var list = events.AddTrack();
			list.Add(new TextEvent(track.name, MetaEventType.SequenceTrackName, 0));
			list.Add(new PatchChangeEvent(0, track.channel, track.patch));
			foreach (var n in track.notes)
			{
				var on = new NoteOnEvent((long)(n.start * 480), track.channel, n.note, 80, (int)(n.length * 480));
				list.Add(on);
				list.Add(on.OffEvent);
			}
		}
		events.PrepareForExport();
		string path = Path.Combine(folder, "in.mid");
		MidiFile.Export(path, events);
		return path;
	}

	static Score ImportFile(string path) => MidiScoreImporter.Import(new MidiFile(path, false));

	// Import: the piano melody has C4, an E4+G4 chord, a D4 held across the bar line (tied) and a Bb4 that the F major key spells as a flat.
	[Fact]
	public void ImportBuildsPartsMeasuresTiesAndChords()
	{
		string path = WriteMidi(
			("Piano", 1, 0, new[] { (60, 0f, 1f), (64, 1f, 1f), (67, 1f, 1f), (62, 2f, 2f), (70, 4f, 2f) }),
			("Drums", 10, 0, new[] { (36, 0f, 1f), (38, 1f, 1f), (36, 3f, 1f) }));

		Score score = ImportFile(path);

		Assert.Equal("Little Waltz", score.Title);
		Assert.Equal(new[] { "Piano", "Drums" }, score.Parts.Select(p => p.Name));
		Assert.Equal(PartInstrumentType.acoustic_grand_piano, score.Parts[0].Instrument);
		Assert.Equal(PartInstrumentType.DrumKit, score.Parts[1].Instrument);
		var piano = score.Parts[0].Staves[0].Measures;
		Assert.Equal(2, piano.Count);
		Assert.All(piano, m => Assert.Equal(new TimeSignature(3, 4), m.TimeSignature));
		Assert.Equal(new KeySignature(KeySignatureMode.Major, -1), piano[0].KeySignature);
		Assert.Equal(90f, piano[0].Bpm);

		var first = piano[0].Notes;
		Assert.Equal(3, first.Count);
		Assert.Equal((4, 0, 0), PitchOf(first[0]));
		Assert.True(first[1].IsChord);
		Assert.Equal(new[] { (4, 2, 0), (4, 4, 0) }, Enumerable.Range(0, first[1].GetNoteCount()).Select(i => PitchOf(first[1].GetNote(i))).OrderBy(p => p.Item2));
		Assert.Equal((4, 1, 0), PitchOf(first[2]));
		Assert.True(first[2].IsStartOfTie);
		Assert.Equal(1f, first[2].Length.Value);

		var second = piano[1].Notes;
		Assert.Equal(2, second.Count);
		Assert.True(second[0].IsEndOfTie);
		Assert.Equal((4, 1, 0), PitchOf(second[0]));
		Assert.Equal((4, 6, -1), PitchOf(second[1]));
		Assert.Equal(2f, second[1].Length.Value);

		var drums = score.Parts[1].Staves[0].Measures;
		Assert.Equal(2, drums.Count);
		Assert.Equal(new[] { false, false, true }, drums[0].Notes.Select(n => n.IsRest));
		Assert.Equal((2, 0, 0), PitchOf(drums[0].Notes[0]));

		// A chord's shorter note that has ended before the next onset keeps its own length.
		var notes = ImportFile(WriteMidi(("Piano", 1, 0, new[] { (60, 0f, 1f), (64, 0f, 2f), (67, 1.5f, 1.5f) }))).Parts[0].Staves[0].Measures[0].Notes;
		Assert.Equal(new[] { 1f, .5f, .5f, 1f }, notes.Select(n => n.Length.Value));
	}

	// 90 bpm rounded to the nearest microsecond, as most writers store it, reads 89.99995 bpm: it is
	// a whole tempo all the same.
	[Fact]
	public void ImportRoundsATempoJustBelowAWholeBpm()
	{
		tempo = 666667;
		Assert.Equal(90f, ImportFile(WriteMidi(("Piano", 1, 0, new[] { (60, 0f, 1f) }))).Parts[0].Staves[0].Measures[0].Bpm);
	}

	// The meta track's end-of-track on the last barline (tick 5760, the end of bar 4 in 3/4) opens no fifth measure.
	[Fact]
	public void ImportAddsNoMeasureForAnEndOfTrackOnTheLastBarline()
	{
		metaTrackEnd = 5760;
		Assert.Equal(4, ImportFile(WriteMidi(("Piano", 1, 0, new[] { (60, 9f, 3f) }))).Parts[0].Staves[0].Measures.Count);
	}

	// Tracks whose notes are on one channel are the staves of one part (a piano's two hands); the part takes the first track's name and patch.
	[Fact]
	public void ImportJoinsTracksOnOneChannelIntoOnePart()
	{
		string path = WriteMidi(("Violin", 1, 40, new[] { (76, 0f, 3f) }), ("Lower", 1, 40, new[] { (48, 0f, 3f) }));

		Score score = ImportFile(path);

		Part part = Assert.Single(score.Parts);
		Assert.Equal(("Violin", PartInstrumentType.violin, 2), (part.Name, part.Instrument, part.Staves.Count));
		Assert.Equal((5, 2, 0), PitchOf(part.Staves[0].Measures[0].Notes[0]));
		Assert.Equal((3, 0, 0), PitchOf(part.Staves[1].Measures[0].Notes[0]));
	}

	// A type-0 file (everything in one track) is split by NAudio into a meta track and a track per channel.
	[Fact]
	public void ImportReadsTypeZeroFile()
	{
		var events = new MidiEventCollection(0, 480);
		var track = events.AddTrack();
		track.Add(new TimeSignatureEvent(0, 3, 2, 24, 8));
		track.Add(new PatchChangeEvent(0, 10, 0));
		var on = new NoteOnEvent(480, 10, 36, 80, 480);
		track.Add(on);
		track.Add(on.OffEvent);
		events.PrepareForExport();
		string path = Path.Combine(folder, "zero.mid");
		MidiFile.Export(path, events);

		Score score = ImportFile(path);

		Part part = Assert.Single(score.Parts);
		Assert.Equal(PartInstrumentType.DrumKit, part.Instrument);
		var notes = part.Staves[0].Measures[0].Notes;
		Assert.Equal(new[] { true, false, true }, notes.Select(n => n.IsRest));
		Assert.Equal((2, 0, 0), PitchOf(notes[1]));
	}

	static Note N(float length, params (int octave, int step)[] pitches)
	{
		if (pitches.Length == 0)
			return new Note { IsRest = true, Length = new Length(length) };
		var note = new Note { Pitch = new Pitch(pitches[0].octave, pitches[0].step, 0), Length = new Length(length) };
		if (pitches.Length > 1)
		{
			note = Note.CreateChordedNote(note);
			foreach (var p in pitches.Skip(1))
				note.AddToChord(new Note { Pitch = new Pitch(p.octave, p.step, 0), Length = new Length(length) });
		}
		return note;
	}

	static Measure M(params Note[] notes) => new Measure
	{
		Clef = new Clef(ClefType.Treble), KeySignature = new KeySignature(KeySignatureMode.Major, 0),
		TimeSignature = new TimeSignature(2, 4), Bpm = 120f, Notes = notes.ToList(),
	};

	static Part P(string name, PartInstrumentType instrument, params Measure[] measures) =>
		new Part { Name = name, Instrument = instrument, Staves = new List<Staff> { new Staff { Measures = measures.ToList() } } };

	// Note on events of a track read back as (note, start tick, length in ticks).
	static List<(int, long, int)> NotesOf(MidiFile file, int track) => file.Events[track].OfType<NoteOnEvent>()
		.Where(e => e.Velocity > 0).Select(e => (e.NoteNumber, e.AbsoluteTime, e.NoteLength)).ToList();

	MidiFile ExportAndRead(Score score)
	{
		var events = MidiScoreExporter.Export(score);
		events.PrepareForExport();
		string path = Path.Combine(folder, "out.mid");
		using (Stream stream = File.Create(path))
			MidiFile.Export(stream, events);
		return new MidiFile(path, false);
	}

	// Export: the repeat section (bars 1-2) is played twice, the tie E4-E4 over the bar line becomes one long note, the drums go to channel 10
	// and leave the channels already taken to their parts.
	[Fact]
	public void ExportWritesTracksProgramsNotesAndTempo()
	{
		var tieStart = N(1, (4, 2)); tieStart.IsStartOfTie = true;
		var tieEnd = N(1, (4, 2)); tieEnd.IsEndOfTie = true;
		var piano = P("Piano", PartInstrumentType.acoustic_grand_piano,
			M(N(1, (4, 0)), tieStart), M(tieEnd, N(1, (4, 4))), M(N(2, (4, 0), (4, 2))));
		var drums = P("Drums", PartInstrumentType.DrumKit, M(N(2)), M(N(1, (2, 0)), N(1)), M(N(2)));
		foreach (var part in new[] { piano, drums })
		{
			part.Staves[0].Measures[0].HasRepeatStart = true;
			part.Staves[0].Measures[1].HasRepeatEnd = true;
		}
		var score = new Score(new List<Part> { piano, drums }) { Title = "Song", Author = "Me" };

		MidiFile file = ExportAndRead(score);

		Assert.Equal(3, file.Tracks);
		Assert.Equal(960, file.DeltaTicksPerQuarterNote);
		Assert.Equal(500000, file.Events[0].OfType<TempoEvent>().First().MicrosecondsPerQuarterNote);
		var time = file.Events[0].OfType<TimeSignatureEvent>().First();
		Assert.Equal((2, 2, 24), (time.Numerator, time.Denominator, time.TicksInMetronomeClick));
		var programs = Enumerable.Range(1, 2).Select(t => file.Events[t].OfType<PatchChangeEvent>().Single()).Select(e => (e.Channel, e.Patch));
		Assert.Equal(new[] { (1, 0), (10, 0) }, programs);
		Assert.Equal(new[] { (60, 0L, 960), (64, 960L, 1920), (67, 2880L, 960), (60, 3840L, 960), (64, 4800L, 1920), (67, 6720L, 960), (60, 7680L, 1920), (64, 7680L, 1920) },
			NotesOf(file, 1).OrderBy(n => n.Item2).ThenBy(n => n.Item1));
		Assert.Equal(new[] { (36, 1920L, 960), (36, 5760L, 960) }, NotesOf(file, 2));

		// A part after drums that come past channel 10 takes a channel no other part has.
		var parts = Enumerable.Range(0, 12).Select(i => P("", i == 10 ? PartInstrumentType.DrumKit : PartInstrumentType.flute, M(N(2)))).ToList();
		file = ExportAndRead(new Score(parts) { Title = "", Author = "" });
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 10, 12 }, Enumerable.Range(1, 12).Select(t => file.Events[t].OfType<PatchChangeEvent>().Single().Channel));
	}

	// With first and second endings the first ending is played only on the first pass: bars 1, 2, 1, 3;
	// a repeat end with no start, a second start before any end and a tie into the repeat start.
	[Fact]
	public void ExportSkipsFirstEndingOnRepeat()
	{
		var part = P("Flute", PartInstrumentType.flute, M(N(2, (4, 0))), M(N(2, (4, 1))), M(N(2, (4, 2))));
		var measures = part.Staves[0].Measures;
		measures[0].HasRepeatStart = true;
		measures[1].RepeatEndingNumber = 1;
		measures[1].HasRepeatEnd = true;
		measures[2].RepeatEndingNumber = 2;

		MidiFile file = ExportAndRead(new Score(new List<Part> { part }) { Title = "", Author = "" });

		Assert.Equal(new[] { (60, 0L, 1920), (62, 1920L, 1920), (60, 3840L, 1920), (64, 5760L, 1920) }, NotesOf(file, 1));
		Assert.Equal((1, 73), file.Events[1].OfType<PatchChangeEvent>().Select(e => (e.Channel, e.Patch)).Single());

		// A repeat end with no start repeats from the beginning, the same way.
		measures[0].HasRepeatStart = false;
		file = ExportAndRead(new Score(new List<Part> { part }) { Title = "", Author = "" });
		Assert.Equal(new[] { 60, 62, 60, 64 }, NotesOf(file, 1).Select(n => n.Item1));

		// A second repeat start before any repeat end takes the first one's place: bars 1, 2, 3, 2, 3.
		measures[0].HasRepeatStart = measures[1].HasRepeatStart = measures[2].HasRepeatEnd = true;
		measures[1].HasRepeatEnd = false;
		measures[1].RepeatEndingNumber = measures[2].RepeatEndingNumber = 0;
		file = ExportAndRead(new Score(new List<Part> { part }) { Title = "", Author = "" });
		Assert.Equal(new[] { 60, 62, 64, 62, 64 }, NotesOf(file, 1).Select(n => n.Item1));

		// A note tied into the repeat start sounds on its own on the second pass.
		var tieStart = N(1, (4, 2)); tieStart.IsStartOfTie = true;
		var tieEnd = N(1, (4, 2)); tieEnd.IsEndOfTie = true;
		part = P("Flute", PartInstrumentType.flute, M(N(1, (4, 0)), tieStart), M(tieEnd, N(1, (4, 4))));
		part.Staves[0].Measures[1].HasRepeatStart = part.Staves[0].Measures[1].HasRepeatEnd = true;
		file = ExportAndRead(new Score(new List<Part> { part }) { Title = "", Author = "" });
		Assert.Equal(new[] { (60, 0L, 960), (64, 960L, 1920), (67, 2880L, 960), (64, 3840L, 960), (67, 4800L, 960) }, NotesOf(file, 1));
	}

	static (int, int, int) PitchOf(Note n) => (n.Pitch.Octave, n.Pitch.Step, n.Pitch.Alter);
}
