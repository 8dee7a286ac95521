using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ForieroEngine.MIDIUnified;
using UnityEngine;
using Xunit;

public class PlaybackTests
{
	static Note N(float length, int octave, int step, bool tieStart = false, bool tieEnd = false) =>
		new Note { Length = new Length(length), Pitch = new Pitch(octave, step), IsStartOfTie = tieStart, IsEndOfTie = tieEnd };

	static Measure M(float bpm, params Note[] notes) =>
		new Measure { Bpm = bpm, TimeSignature = new TimeSignature(4, 4), Notes = notes.ToList() };

	static Score ScoreOf(params Measure[] measures) =>
		new Score(new List<Part> { new Part { Staves = new List<Staff> { new Staff { Measures = measures.ToList() } } } });

	// Steps the staff's stream as SheetPlayer does, handing it `frame` seconds per step (until it
	// ends, or `stopAt` seconds when looping); each sounded note is "seconds at onset: measure.note
	// duration".
	static List<string> Play(Score score, float frame, int startMeasure = -1, float startTime = -1,
		int endMeasure = -1, float endTime = -1, bool looping = false, float stopAt = 100, Func<float, bool> playingAt = null)
	{
		var aux = new SheetPlayerAuxiliarMultipleStaves();
		var played = new List<string>();
		float now = 0;
		aux.OnNotePlay += (staff, measure, note, duration, slur) => played.Add($"{now}: {measure}.{note} {duration}");
		aux.OnContinueAfterPause += (measure, time, end) => played.Add($"{now}: resume at {measure}/{time}");
		var stream = aux.PlayScore(score, 0, startMeasure, startTime, endMeasure, endTime,
			() => playingAt == null || playingAt(now), () => looping);
		while (now < stopAt && stream.MoveNext())
		{
			stream.Current.TimeElapsed = frame;
			now += frame;
		}
		played.Add($"{now}: end");
		return played;
	}

	// The sequencer plays the repeat with its first ending, then the second ending, holds the tied
	// note's parts at their own onsets and counts the second ending at its own tempo.
	[Fact]
	public void SequencerFollowsRepeatEndingsTieAndTempo()
	{
		Measure first = M(120, N(1, 4, 2), N(1, 4, 3), N(2, 4, 4));
		first.HasRepeatStart = true;
		Measure firstEnding = M(120, N(2, 4, 0, tieStart: true), N(2, 4, 0, tieEnd: true));
		firstEnding.RepeatEndingNumber = 1;
		firstEnding.HasRepeatEnd = true;
		Measure secondEnding = M(60, N(2, 4, 1), N(2, 4, 0));
		secondEnding.RepeatEndingNumber = 2;

		List<string> played = Play(ScoreOf(first, firstEnding, secondEnding), 0.125f);

		Assert.Equal(new[]
		{
			"0: 0.0 0.5", "0.5: 0.1 0.5", "1: 0.2 1", "2: 1.0 1", "3: 1.1 1",
			"4: 0.0 0.5", "4.5: 0.1 0.5", "5: 0.2 1", "6: 2.0 2", "8: 2.1 2", "10: end",
		}, played);
	}

	// A range that starts inside a note waits for the next onset without sounding that note; a
	// range that ends inside a note cuts it at the end.
	[Fact]
	public void RangeStartingAndEndingInsideNotes()
	{
		Score score = ScoreOf(M(60, N(2, 4, 0), N(2, 4, 2)), M(60, N(2, 4, 4), N(2, 4, 5)));

		List<string> played = Play(score, 0.25f, 0, 1f, 1, 1f);

		Assert.Equal(new[] { "1: 0.1 2", "3: 1.0 1", "4: end" }, played);

		// A range ending inside a measure with a repeat end ends there as well.
		Measure repeatEnd = M(60, N(2, 4, 4), N(2, 4, 5));
		repeatEnd.HasRepeatEnd = true;
		var ending = System.Threading.Tasks.Task.Run(() => Play(ScoreOf(repeatEnd), 0.25f, 0, 0f, 0, 1f));
		Assert.True(ending.Wait(5000));
		Assert.Equal(new[] { "0: 0.0 1", "1: end" }, ending.Result);
	}

	// With looping on, a repeat end on the range's last measure does not jump back: the range
	// itself restarts.
	[Fact]
	public void LoopRestartsTheRangeInsteadOfTheRepeat()
	{
		Measure measure = M(60, N(4, 4, 0));
		measure.HasRepeatEnd = true;

		List<string> played = Play(ScoreOf(M(60, N(4, 4, 2)), measure), 0.5f, 1, looping: true, stopAt: 12);

		Assert.Equal(new[] { "0: 1.0 4", "4: 1.0 4", "8: 1.0 4", "12: end" }, played);
	}

	// A pause holds the score time; on resume the interrupted note is not struck again and the next
	// one comes when the rest of the interrupted note has passed.
	[Fact]
	public void PauseHoldsTheScoreTimeAndResumeDoesNotRestrike()
	{
		Score score = ScoreOf(M(60, N(1, 4, 0), N(1, 4, 2), N(2, 4, 4)));

		List<string> played = Play(score, 0.25f, playingAt: now => now < 0.5f || now >= 1.25f);

		Assert.Equal(new[] { "0: 0.0 1", "1.25: resume at 0/0.25", "2: 0.1 1", "3: 0.2 2", "5: end" }, played);
	}

	static T Create<T>(float frame) where T : MonoBehaviour
	{
		EngineLoop.FrameDuration = frame;
		MidiOut.Reset();
		UserSettings.Active = UserSettings.GetDefault();
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static string[] Sent() => MidiOut.Sent.Select(m => m.ToString()).ToArray();

	// A part's generator sends C4 as MIDI note 60 on its own channel, its program, and the note-off
	// after the note's duration (here at once after creation, before the generator's Start).
	[Fact]
	public void MidiSoundGeneratorSendsNotesOnItsChannelAndProgram()
	{
		using var env = new AppTestEnvironment();
		var generator = Create<MidiSoundGenerator>(0.125f);
		generator.SetMidiChannel((ChannelEnum)9);
		generator.ChangeMidiInstrument(PartInstrumentType.violin);

		generator.Play(new Pitch(4, 0).ToTotalSemitones(), 0.5f);
		EngineLoop.RunFrames(5);

		Assert.Equal(new[] { "0 SetInstrument ch9 note0 vel0 prog40", "0 NoteOn ch9 note60 vel80 prog0", "0.5 NoteOff ch9 note60 vel0 prog0" }, Sent());
		Assert.Equal(UserSettings.Active.NotesVolume, MidiOut.volumes[9]);
	}

	// Striking a note again cancels its pending note-off, so the earlier timer does not cut the new
	// note short; notes whose MIDI number would leave 0..127 are not sent; silence drops the
	// pending note-offs.
	[Fact]
	public void MidiReplayCancelsPendingOffAndSilenceClearsTimers()
	{
		using var env = new AppTestEnvironment();
		var generator = Create<MidiSoundGenerator>(0.125f);

		generator.Play(48, 0.25f);
		EngineLoop.RunFrames(1);
		generator.Play(48, 0.5f);
		generator.Play(116, 0.5f);
		EngineLoop.RunFrames(4);
		generator.Play(50, 1f);
		generator.SetSilence();
		EngineLoop.RunFrames(10);

		Assert.Equal(new[] { "0 NoteOn ch0 note60 vel80 prog0", "0.125 NoteOn ch0 note60 vel80 prog0", "0.625 NoteOff ch0 note60 vel0 prog0",
			"0.625 NoteOn ch0 note62 vel80 prog0", "0.625 AllSoundOff ch0 note0 vel0 prog0" }, Sent());
	}

	// Sets one of SheetPlayer's static prefab fields.
	static void SetPrefab(string name, GameObject value) =>
		typeof(SheetPlayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);

	// An inactive object with the components that a prefab the code loads holds (the prefabs are not
	// in the repository).
	static GameObject PrefabWith(string field, params Type[] components)
	{
		var prefab = new GameObject(field);
		prefab.SetActive(false);
		foreach (Type component in components) prefab.AddComponent(component);
		SetPrefab(field, prefab);
		return prefab;
	}

	// The player of a score's parts: a MIDI channel per non-voice part skipping 9, drums on 9 (the
	// part after them on a channel of its own), each with its part's program; a preview of C4 sounds
	// as MIDI note 60 on its part's channel. The sheet is one staff line per staff, as the scene's
	// score object and prefabs join it.
	[Fact]
	public void SheetPlayerGivesPartsChannelsAndPrograms()
	{
		using var env = new AppTestEnvironment();
		Create<MetronomePlayer>(1f / 60f);
		ScoreSettings.LoadDefault();
		SheetSprites.Instance = new GameObject("Sprites").AddComponent<SheetSprites>();
		PrefabWith("_midiSoundGeneratorPrefab", typeof(MidiSoundGenerator));
		PrefabWith("_voicePlayerPrefab", typeof(VoicePlayer));
		PrefabWith("_playingStickPrefab", typeof(SpriteRenderer));
		PrefabWith("_playingStickStartEndPrefab", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(PlayingMarker));
		try
		{
			var instruments = new[] { PartInstrumentType.acoustic_grand_piano, PartInstrumentType.HumanVoice }
				.Concat(Enumerable.Repeat(PartInstrumentType.flute, 8)).Concat(new[] { PartInstrumentType.violin, PartInstrumentType.DrumKit, PartInstrumentType.cello });
			var score = new Score(instruments.Select(i => new Part { Instrument = i, Staves = new List<Staff> { new Staff { Measures = new List<Measure> { M(120, N(4, 4, 0)) } } } }).ToList());
			var scoreObj = new GameObject("Score").AddComponent<ScoreObject>();
			scoreObj.Score = score;
			scoreObj.SheetConfig = new SheetConfig();
			scoreObj.SheetConfig.Setup();
			scoreObj.DynamicValuesConfig = new DynamicValuesConfig();
			var staffObjects = score.AllStaves.Select(staff =>
			{
				var staffObj = new GameObject("Staff").AddComponent<StaffObject>();
				staffObj.StaffBackgroundsParent = new GameObject("Backgrounds").transform;
				new GameObject("Background").transform.SetParent(staffObj.StaffBackgroundsParent);
				return staffObj;
			}).ToList();
			AppTestEnvironment.Wire(scoreObj, "staffObjects", staffObjects);
			var playerObject = new GameObject("Sheet Player");
			playerObject.SetActive(false);
			var player = playerObject.AddComponent<SheetPlayer>();
			AppTestEnvironment.Wire(AppTestEnvironment.Wire(player, "scoreObj", scoreObj), "metronome", UnityEngine.Object.FindObjectOfType<MetronomePlayer>());
			playerObject.SetActive(true);

			player.SetupBasedOnScorePartsAndStaves();
			player.PlayNote(N(1, 4, 0), 10);
			player.PlayNote(N(1, 4, 0), 11);

			Assert.Equal("0:0 1:73 2:73 3:73 4:73 5:73 6:73 7:73 8:73 10:40 9:" + (int)PartInstrumentType.DrumKit + " 11:42", string.Join(" ", MidiOut.Sent
				.Where(m => m.Command == MidiOutCommand.SetInstrument).Select(m => m.Channel + ":" + m.Program)));
			Assert.Equal(new[] { "0 NoteOn ch10 note60 vel80 prog0", "0 NoteOn ch9 note60 vel80 prog0" },
				Sent().Where(m => m.Contains("NoteOn")));
		}
		finally
		{
			foreach (string field in new[] { "_midiSoundGeneratorPrefab", "_voicePlayerPrefab", "_playingStickPrefab", "_playingStickStartEndPrefab" })
				SetPrefab(field, null);
			SheetSprites.Instance = null;
			ScoreSettings.Active = null;
		}
	}

	// The metronome ticks every beat of the bar, the first one accented (52, the others 48), on
	// channel 15 with the woodblock program; the last beat of the bar is not dropped.
	[Fact]
	public void MetronomeTicksEachBeatWithAccentedFirst()
	{
		using var env = new AppTestEnvironment();
		var metronome = Create<MetronomePlayer>(0.125f);

		metronome.Play(new TimeSignature(3, 4), 120);
		EngineLoop.RunFrames(16);

		Assert.Equal(new[] { "0 NoteOn ch15 note52 vel60 prog0", "0.125 SetInstrument ch15 note0 vel0 prog115",
			"0.5 NoteOn ch15 note48 vel60 prog0", "1 NoteOn ch15 note48 vel60 prog0" },
			MidiOut.Sent.Where(m => m.Command != MidiOutCommand.NoteOff).Select(m => m.ToString()));
	}

	// Started inside a bar, the metronome takes up at the next beat unaccented, stops at the end it
	// was given, and holds while paused.
	[Fact]
	public void MetronomeFromInsideTheBarPausesAndStopsAtTheEnd()
	{
		using var env = new AppTestEnvironment();
		var metronome = Create<MetronomePlayer>(0.125f);

		metronome.Play(new TimeSignature(4, 4), 120, 0.5f, 3f);
		EngineLoop.RunFrames(2);
		metronome.Pause();
		EngineLoop.RunFrames(4);
		metronome.Play(null, 0);
		EngineLoop.RunFrames(16);

		Assert.Equal(new[] { "0.25 NoteOn ch15 note48 vel60 prog0", "1.25 NoteOn ch15 note48 vel60 prog0" },
			MidiOut.Sent.Where(m => m.Command == MidiOutCommand.NoteOn).Select(m => m.ToString()));
	}

	// A voice sings from the sample of its spelled name: a flat as its own sample ("Db4"), Cb as B
	// of the octave below; each has its attack and its loop sample.
	[Fact]
	public void VoicePlaysTheSampleOfTheSpelledName()
	{
		using var env = new AppTestEnvironment();
		var voice = Create<VoicePlayer>(0.125f);

		voice.Play(new Pitch(4, 1, -1), 1f);
		voice.Play(new Pitch(4, 0, -1), -1);

		Assert.Equal(new[] { "Db4 Initial", "Db4 Loop", "B3 Initial", "B3 Loop" },
			voice.GetComponents<AudioSource>().Select(s => s.clip.name));
	}

	// A voice note fades out over its last fadeDuration seconds, then its sources stop.
	[Fact]
	public void VoiceNoteFadesOutThenStops()
	{
		using var env = new AppTestEnvironment();
		var voice = Create<VoicePlayer>(0.125f);
		EngineLoop.RunFrame();

		voice.Play(new Pitch(4, 0), 0.5f, 0.25f, 0.25f);
		AudioSource loop = voice.GetComponents<AudioSource>()[1];
		float full = loop.volume;
		EngineLoop.RunFrames(3);

		Assert.Equal((full / 2, true), (loop.volume, loop.isPlaying));
		EngineLoop.RunFrames(2);
		Assert.False(loop.isPlaying);
	}
}
