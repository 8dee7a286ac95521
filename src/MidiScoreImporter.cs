using System;
using System.Collections.Generic;

using UnityEngine;

using NAudio.Midi;

public static class MidiScoreImporter
{
	/// <summary>
	/// Creates a new Score with the data on the midi in it.
	/// </summary>
	/// <remarks>
	/// The data includes title, time signature, notes, things like that.
	/// It'll need to be fixed up if any rests are needed, etcetera
	/// And make sure music elements are where they need to be barwise (same in each track)
	/// </remarks>
	/// <returns>A new Score</returns>
	/// <param name="midiFile">MIDI file format generic structure</param>
	/// <param name="minRestLength">Min rest length, rests that are shorter than this value are removed and their length is added to the following or previous note</param>
	public static Score Import(NAudio.Midi.MidiFile midiFile, float minRestLength = .125f)
	{
		// The score starts with one part holding one staff; the meta-event pass fills that staff's
		// measures, and every later staff is copied from it.
		var parts = new List<Part> { new Part { Staves = new List<Staff> { new Staff() } } };
		var score = new Score(parts);

		long midiEndTime = 0;
		// Get the endtime of the midi, using all tracks (Some midis have an end of track on more than one track)
		for(int i = 0; i < midiFile.Tracks; i++)
			foreach(var e in midiFile.Events.GetTrackEvents(i))
				if(e is MetaEvent me && me.MetaEventType == MetaEventType.EndTrack && e.AbsoluteTime > midiEndTime)
					midiEndTime = e.AbsoluteTime;

		int metaDataTrackIndex = 0;
		// Meta data like names, key signatures etc might be in a track by itself, which can actually be track 1, or even 2,
		// so we have to search for that track and make track 1 (start at 0) be that one or the actual metatrack like it says
		if(midiFile.Events.MidiFileType == 0)
			midiFile.Events.MidiFileType = 1; // type 0 contains all in track 0, meh, make it correct so it is easy to work with

		if(midiFile.Events.MidiFileType == 1) // track based
		{
			metaDataTrackIndex = 1; // We dont know, unless the midi is setup correctly, track 0 is titles etc
			// Check track 0, it's setup correctly if it doesn't have any notes on, and track 1 does.
			foreach(var abstractMidiEvent in midiFile.Events[0])
				if(abstractMidiEvent.CommandCode == MidiCommandCode.NoteOn)
					metaDataTrackIndex = 0;
		}

		// We have to check the number of measures based on the no track based data.
		BuildScoreStructureFromTrackMetaEvents(midiFile, score, midiEndTime);

		int currentChannel = 0;
		// need to base instrument parts on channel as well, as the same channel could be
		// in 2 tracks.
		foreach (var abstractMidiEvent in midiFile.Events.GetTrackEvents(metaDataTrackIndex))
		{
			if (abstractMidiEvent.CommandCode == MidiCommandCode.NoteOn)
			{
				currentChannel = abstractMidiEvent.Channel;
				break;
			}
		}


		// get instruments per track
		int currentPart = 0;
		var firstStaff = score.AllStaves[0];
		// Each track after the metadata track becomes another staff of the current part when its
		// first NoteOn channel matches, or a new part when it does not. A track with no NoteOn
		// gets channel -1 and always starts a new part.
		for(int i = metaDataTrackIndex + 1; i < midiFile.Tracks; i++)
		{
			// Find a track that has some notes
			var firstChannelInTrack = -1;
			foreach(var abstractMidiEvent in midiFile.Events.GetTrackEvents(i))
			{
				if(abstractMidiEvent.CommandCode == MidiCommandCode.NoteOn)
				{
					firstChannelInTrack = abstractMidiEvent.Channel;
					break;
				}
			}
			var part = score.Parts[currentPart];
			bool isCurrentPartSameChannel = firstChannelInTrack == currentChannel;
			if(isCurrentPartSameChannel)
				part.Staves.Add(new Staff(firstStaff));
			else
			{
				score.Parts.Add(new Part());
				currentPart++;
				score.Parts[currentPart].Staves = new List<Staff> { new Staff(firstStaff) };
				currentChannel = firstChannelInTrack;
			}
		}

		score.UpdateAllStavesList();

		// instrument patch
		for(int i = 0; i < score.AllStaves.Count; i++)
		{
			var info = score.CreateStaffIndex(i);
			if(info.StaffIndexInPart <= 0)
			{
				score.Parts[info.PartIndex].Instrument = PartInstrumentType.acoustic_grand_piano; // default instrument
				foreach(var abstractMidiEvent in midiFile.Events.GetTrackEvents(i + metaDataTrackIndex))
				{
					if(abstractMidiEvent.CommandCode == MidiCommandCode.PatchChange)
					{
						var patchChangeEvent = (PatchChangeEvent)abstractMidiEvent;
						score.Parts[info.PartIndex].Instrument = (PartInstrumentType)patchChangeEvent.Patch;
						// The event's Channel is compared to 10 here. NAudio channels are numbered
						// from 1, so 10 is the General MIDI drum channel.
						if(patchChangeEvent.Channel == 10) // channel 10 (9 in 0 index) is drums
						{
							score.Parts[info.PartIndex].Instrument = PartInstrumentType.DrumKit;
							break;
						}
						break;
					}
				}
			}
		}

		// instrument names (comes after instrument patch to use patch if not names given)
		for(int i = 0; i < score.AllStaves.Count; i++)
		{
			var info = score.CreateStaffIndex(i);
			if(info.StaffIndexInPart <= 0)
			{
				var part = score.Parts[info.PartIndex];
				foreach(var abstractMidiEvent in midiFile.Events.GetTrackEvents(i + metaDataTrackIndex))
				{
					if(abstractMidiEvent.CommandCode == MidiCommandCode.MetaEvent)
					{
						var metaEvent = (MetaEvent)abstractMidiEvent;
						if(metaEvent.MetaEventType == MetaEventType.SequenceTrackName)
						{
							var text = (TextEvent)metaEvent;
							part.Name = text.Text;
							break;
						}
					}
				}
				if(string.IsNullOrEmpty(part.Name))
					part.Name = Language.Get("instrument-" + part.Instrument);
			}
		}

		int j = 0;
		for(int i = metaDataTrackIndex; i < midiFile.Tracks; i++)
		{
			List<Note> allNotes; List<float> allIntervals;
			ReadNotesAndIntervalsFromTrack(midiFile, i, out allNotes, out allIntervals);

			// make sure we dont end up with too small notes on the end, add the time to the last note
			for(int k = 1; k < allNotes.Count; k++)
			{
				// Only the part of the gap below a 32nd note is checked. For example, with a gap
				// of 0.253 quarters the remainder is 0.003, which is below MIN_NOTE_LENGTH, so it
				// moves onto the previous note and the gap becomes 0.25.
				float actualLength = allIntervals[k] % DIVISOR_FOR_SHORT_LENGTHS;
				if(actualLength > 0)
				{
					if(actualLength < MIN_NOTE_LENGTH)
					{
						Note prevNote = allNotes[k - 1];
						prevNote.SetLength(prevNote.Length.Value + actualLength);
						allIntervals[k] -= actualLength;
					}
				}
			}
			if(allNotes.Count > 0)
			{
				Note lastNote = allNotes[allNotes.Count - 1];
				float lastNoteLength = lastNote.Length.Value % DIVISOR_FOR_SHORT_LENGTHS;
				// This rounds the last note up to the next 32nd boundary when it falls just short
				// of one. For example, 0.245 becomes 0.25 because the offset of 0.005 is below
				// MIN_NOTE_LENGTH.
				float offset = DIVISOR_FOR_SHORT_LENGTHS - lastNoteLength;
				if(offset > 0 && offset < MIN_NOTE_LENGTH)
					lastNote.SetLength(lastNote.Length.Value + DIVISOR_FOR_SHORT_LENGTHS - lastNoteLength);
			}
			score.AllStaves[j].ReplaceAtTimeWithOverflow(0, 0, allNotes, allIntervals);
			j++;
		}

		FixScore(score);

        FixSmallNotes(score, minRestLength);

		return score;
	}

	// Rest notes need to be at least a value like .125 (32nd note) Otherwise we have
	// rendering issues, light elements cant handle notes that are too small, and
	// the graphical sheet gets messy. So lets remove small rest notes, which prob exist anyway...
	private static void FixSmallNotes(Score score, float minRestLength)
	{
		for(int s = 0; s < score.AllStaves.Count; s++)
		{
			var measures = score.AllStaves[s].Measures;
			for(int i = 0; i < measures.Count; i++)
			{
				var measure = measures[i];
				for(int j = 0; j < measure.Notes.Count; j++)
				{
					var note = measure.Notes[j];
					if(note.IsRest) // only do rests
					{
						var length = note.Length.Value;
						if(length < minRestLength)
						{
							// Add to the next note
							var nextNoteIndex = j == 0 ? j + 1 : j - 1;
							var nextNote = measure.Notes[nextNoteIndex];
							nextNote.SetLength(nextNote.Length.Value + length);
							measure.Notes.RemoveAt(j);
							// The index is stepped back because RemoveAt shifted the later notes
							// left, and this keeps the next note from being skipped.
							j--;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Brings over the BPM, time signature, key signature and title (name of song) and author to the score
	/// </summary>
	/// <remarks>
	/// Also sets up a measure for the whole length of the song, and filles it in with blank info
	/// which is based on the previous measure
	/// </remarks>
	private static void BuildScoreStructureFromTrackMetaEvents(NAudio.Midi.MidiFile midiFile, Score score, long midiEndTime)
	{
		List<Measure> measures = new List<Measure>();
		// The first measure of LA is likely to have all the settings we require (clef, signatures, bpm)
		var currentMeasure = new Measure
		{
			Clef = new Clef(ClefType.Treble),
			KeySignature = new KeySignature(KeySignatureMode.Major, 0),
			TimeSignature = new TimeSignature(4, 4),
			Bpm = 60f,
			Notes = new List<Note> {
				new Note
				{
					IsRest = true,
					Length = new Length(4),
				},
			},
		};
		currentMeasure.FixRests();
		measures.Add(currentMeasure);
		float currentMidiTime = 0;
		float lengthOfCurrentMeasure = currentMeasure.TimeSignature.Length();
		float deltaTicksPerQuarterNote = midiFile.DeltaTicksPerQuarterNote;
		foreach(var abstractMidiEvent in midiFile.Events.GetTrackEvents(0))
		{
			if(abstractMidiEvent.CommandCode == MidiCommandCode.MetaEvent && !MidiEvent.IsEndTrack(abstractMidiEvent))
			{
				// This gives us the time of the event in real time of the song, bpm is not taken into account?
				var measureForThisEvent = abstractMidiEvent.AbsoluteTime / deltaTicksPerQuarterNote;
				// Eps keeps an event that lands exactly on a barline from being counted in the
				// measure before it when float rounding makes the time slightly low.
				while(measureForThisEvent > currentMidiTime + lengthOfCurrentMeasure - Eps)
				{
					currentMidiTime += lengthOfCurrentMeasure;
					currentMeasure = CreateEmptyMeasure(currentMeasure, lengthOfCurrentMeasure);
					measures.Add(currentMeasure);
				}
				var metaEvent = (MetaEvent)abstractMidiEvent;
				switch(metaEvent.MetaEventType)
				{
				case MetaEventType.SetTempo:
				{
					var tempoEvent = (TempoEvent)abstractMidiEvent;
					currentMeasure.Bpm = (float)tempoEvent.Tempo;
					// We want integers sometimes, so if we are close to an integer, make it nice
					if(currentMeasure.Bpm > Mathf.Round(currentMeasure.Bpm) - .01 && currentMeasure.Bpm < Mathf.Round(currentMeasure.Bpm) + .01)
						currentMeasure.Bpm = Mathf.Round(currentMeasure.Bpm);
					break;
				}
				case MetaEventType.TimeSignature:
				{
					var timeSignatureEvent = (NAudio.Midi.TimeSignatureEvent)abstractMidiEvent;
					// The MIDI denominator is stored as a power of two, so a value of 3 gives 2^3
					// = 8, which is an eighth-note beat.
					currentMeasure.TimeSignature = new TimeSignature(timeSignatureEvent.Numerator, (int)Mathf.Pow(2, timeSignatureEvent.Denominator));
					lengthOfCurrentMeasure = currentMeasure.TimeSignature.Length();
					currentMeasure.Notes = new List<Note> {
						new Note
						{
							IsRest = true, // setup a fixed rest for future reference
							Length = new Length(lengthOfCurrentMeasure),
						},
					};
					break;
				}
				case MetaEventType.KeySignature:
				{
					var keySignatureEvent = (KeySignatureEvent)abstractMidiEvent;
					currentMeasure.KeySignature = new KeySignature(
						keySignatureEvent.MajorMinor == 0 ? global::KeySignatureMode.Major : global::KeySignatureMode.Minor,
						keySignatureEvent.SharpsFlats
					);
					break;
				}
				case MetaEventType.SequenceTrackName:
				{
					var name = (TextEvent)abstractMidiEvent;
					score.Title = name.Text;
					break;
				}
				case MetaEventType.Copyright:
				{
					var text = (TextEvent)abstractMidiEvent;
					score.Author = text.Text;
					break;
				}
				}
			}
		}
		// IMPORTANT: Might have to fill in remaining measures until end of time, to make sure 
		// Parts and whatnot can do their job. Lets make it an empty measure based on the previous one.
		for(float measureForThisEvent = midiEndTime / deltaTicksPerQuarterNote;
			measureForThisEvent > currentMidiTime + lengthOfCurrentMeasure + Eps; currentMidiTime += lengthOfCurrentMeasure)
		{
			currentMeasure = CreateEmptyMeasure(currentMeasure, lengthOfCurrentMeasure);
			measures.Add(currentMeasure);
		}
		score.AllStaves[0].Measures = measures;
		if(score.Title == null)
			score.Title = Language.Get("default-title-imported-midi-score");
		if(score.Author == null)
			score.Author = "";
	}

	private static Measure CreateEmptyMeasure(Measure referenceMeasure, float measureLength)
	{
		var measure = new Measure
		{
			Clef = new Clef(referenceMeasure.Clef),
			KeySignature = new KeySignature(referenceMeasure.KeySignature),
			TimeSignature = new TimeSignature(referenceMeasure.TimeSignature),
			Bpm = referenceMeasure.Bpm,
			Notes = new List<Note> {
				new Note
				{
					IsRest = true, // setup a fixed rest for future reference
					Length = new Length(measureLength),
				},
			},
		};
		measure.FixRests();
		return measure;
	}

	const float MIN_NOTE_LENGTH = 0.009f;
	const float DIVISOR_FOR_SHORT_LENGTHS = 1f / 32f; // 32 32nd notes in a measure we will check for weird length
	const float Eps = 0.0001f;

	private class PendingNoteInfo
	{
		public NoteOnEvent NoteEvent { get; private set; }
		public long UsedLength { get; private set; }
		public long UsedLengthFromEnd { get; private set; }

		public long Time { get { return NoteEvent.AbsoluteTime + UsedLength; } }
		public long EndTime { get { return NoteEvent.AbsoluteTime + NoteEvent.NoteLength - UsedLengthFromEnd; } }
		public long Length { get { return NoteEvent.NoteLength - UsedLength - UsedLengthFromEnd; } }

		public bool IsEndOfTie { get { return UsedLength > 0; } }
		public bool IsStartOfTie { get { return UsedLengthFromEnd > 0; } }

		public PendingNoteInfo(NoteOnEvent noteEvent)
		{
			NoteEvent = noteEvent;
		}
		public PendingNoteInfo(PendingNoteInfo info)
		{
			NoteEvent = info.NoteEvent;
			UsedLength = info.UsedLength;
			UsedLengthFromEnd = info.UsedLengthFromEnd;
		}
		public void UseTime(long length) { UsedLength += length; }
		public void UseTimeFromEnd(long length) { UsedLengthFromEnd += length; }
	}

	private static void ReadNotesAndIntervalsFromTrack(MidiFile midiFile, int trackIndex, out List<Note> allNotes, out List<float> allNoteIntervals)
	{
		allNotes = new List<Note>();
		allNoteIntervals = new List<float>();

		long timeOfLastAddedNote = 0;
		List<PendingNoteInfo> pendingEvents = new List<PendingNoteInfo>();
		List<PendingNoteInfo> eventsToAdd = new List<PendingNoteInfo>();
		List<PendingNoteInfo> tempEventsToAdd = new List<PendingNoteInfo>();

		float deltaTicksPerQuarterNote = midiFile.DeltaTicksPerQuarterNote;
		int minNoteLengthInTicks = Mathf.RoundToInt(MIN_NOTE_LENGTH * deltaTicksPerQuarterNote);

		foreach(var abstractMidiEvent in midiFile.Events.GetTrackEvents(trackIndex))
		{
			if(abstractMidiEvent.CommandCode == MidiCommandCode.NoteOn)
			{
				var noteOnEvent = (NoteOnEvent)abstractMidiEvent;
				// A NoteOn with velocity 0 and no linked off event is treated as a note-off and
				// has no length of its own.
				if(noteOnEvent.Velocity == 0 && noteOnEvent.OffEvent == null) // seems there can be a note off event for some reason?
				{
					continue;
				}
				// Very short notes could mess up the graphics, so we skip them.
				// Thats also better if we are recording a performance and someone is working on a keyboard which cant detect super short notes
				//
				// Rests MUST have a minimum too, like a rest of .5 32nd notes is too small
				// for the graphics to display to a student when using the numPadScore.
				// the "minRestLength" is what is controlling the rest length adding to the next note.
				if(noteOnEvent.NoteLength <= minNoteLengthInTicks)
					continue;

				eventsToAdd.Clear();
				// The scan runs backwards so RemoveAt(i) does not shift the entries that are still
				// to be visited.
				for(int i = pendingEvents.Count - 1; i >= 0; i--)
				{
					var evt = pendingEvents[i];
					// A pending note that ends at or before this onset is finished and is flushed
					// in full.
					if(noteOnEvent.AbsoluteTime >= evt.EndTime)
					{
						pendingEvents.RemoveAt(i);
						eventsToAdd.Add(evt);
					}
					else if(noteOnEvent.AbsoluteTime > evt.Time)
					{
						var timeSinceEventStarted = noteOnEvent.AbsoluteTime - evt.Time;
						for(int j = pendingEvents.Count - 1; j >= 0; j--)
						{
							if(noteOnEvent.AbsoluteTime >= pendingEvents[j].EndTime)
							{
								eventsToAdd.Add(pendingEvents[j]);
								pendingEvents.RemoveAt(j);
							}
							else
								SlicePendingEvent(pendingEvents, j, eventsToAdd, timeSinceEventStarted, minNoteLengthInTicks);
						}
						break;
					}
				}
				if(noteOnEvent != null)
					pendingEvents.Add(new PendingNoteInfo(noteOnEvent));
				AddPendingEvents(eventsToAdd, tempEventsToAdd, allNotes, allNoteIntervals, ref timeOfLastAddedNote, deltaTicksPerQuarterNote, minNoteLengthInTicks);
			}
		}
		// Notes still pending at the end of the track are flushed after the last onset.
		AddPendingEvents(pendingEvents, tempEventsToAdd, allNotes, allNoteIntervals, ref timeOfLastAddedNote, deltaTicksPerQuarterNote, minNoteLengthInTicks);
	}

	private static void AddPendingEvents(List<PendingNoteInfo> eventsToAdd, List<PendingNoteInfo> tempEventsToAdd, List<Note> allNotes, List<float> allNoteIntervals, ref long timeOfLastAddedNote, float deltaTicksPerQuarterNote, int minNoteLengthInTicks)
	{
		// order by end time to get shortest notes first - we prioritise visually short notes above time precision for continuous notes in ties
		eventsToAdd.Sort((a, b) => b.EndTime.CompareTo(a.EndTime));
		var endEventCountBeforeChop = eventsToAdd.Count;
		for(int j = endEventCountBeforeChop - 1; j >= 0; j--)
		{
			var evt = eventsToAdd[j];
			tempEventsToAdd.Clear();
			tempEventsToAdd.Add(evt);
			for(int k = j - 1; k >= 0; k--)
			{
				SlicePendingEvent(eventsToAdd, k, tempEventsToAdd, evt.Length, minNoteLengthInTicks);
				// some events might be removed from pending events, so lets not glitch out
				if(eventsToAdd.Count < endEventCountBeforeChop)
				{
					endEventCountBeforeChop = eventsToAdd.Count;
					// When SlicePendingEvent removes a fully used entry, the outer index is moved
					// back so it stays on a valid entry.
					j--;
				}
			}
			ResolvePendingEvents(tempEventsToAdd, deltaTicksPerQuarterNote, allNotes, allNoteIntervals, ref timeOfLastAddedNote);
		}
	}

	private static void SlicePendingEvent(List<PendingNoteInfo> pendingEvents, int j, List<PendingNoteInfo> pendingEventsEndingNow, long timeOfSlice, int minNoteLengthInTicks)
	{
		var evt = pendingEvents[j];

		// copy event to be the bit before the slice
		var evtBeforeSlice = new PendingNoteInfo(evt);
		// The copy is trimmed from the end so that only timeOfSlice ticks remain in it. Its
		// IsStartOfTie is then true, which marks it as tied to the remainder.
		evtBeforeSlice.UseTimeFromEnd(evt.Length - timeOfSlice);
		pendingEventsEndingNow.Add(evtBeforeSlice);

		// slice
		evt.UseTime(timeOfSlice);

		// A remainder at or below the minimum note length is dropped instead of becoming a tiny
		// tied note.
		if(evt.Length <= minNoteLengthInTicks)
		{
			pendingEvents.RemoveAt(j);
		}
	}

	private static void ResolvePendingEvents(List<PendingNoteInfo> eventsEndingNow, float deltaTicksPerQuarterNote, List<Note> allNotes, List<float> allNoteIntervals, ref long timeOfLastAddedNote)
	{
		if(eventsEndingNow.Count == 0)
		{
			// Panic
			return;
		}
		var firstEvent = eventsEndingNow[0];

		var note = new Note
		{
			Pitch = new Pitch(firstEvent.NoteEvent.NoteNumber - 12),
			Length = new Length((firstEvent.Length / deltaTicksPerQuarterNote)),
			IsStartOfTie = firstEvent.IsStartOfTie, // is a tie given when the "Length" is disconnected from when the note actually ends?
			IsEndOfTie = firstEvent.IsEndOfTie,
		};
		if(eventsEndingNow.Count > 1)
		{
			note = Note.CreateChordedNote(note);
			for(int i = 1; i < eventsEndingNow.Count; i++)
			{
				firstEvent = eventsEndingNow[i];
				note.AddToChord(new Note
				{
					Pitch = new Pitch(firstEvent.NoteEvent.NoteNumber - 12),
					Length = new Length((firstEvent.Length / deltaTicksPerQuarterNote)),
					IsStartOfTie = firstEvent.IsStartOfTie,
					IsEndOfTie = firstEvent.IsEndOfTie,
				});
			}
		}
		allNotes.Add(note);
		// The interval is the rest before this note: its start minus the end of the previously
		// added note, measured in quarter notes.
		allNoteIntervals.Add((firstEvent.Time - timeOfLastAddedNote) / deltaTicksPerQuarterNote);
		timeOfLastAddedNote = firstEvent.EndTime;
	}

	/// <summary>
	/// Fixes the score and applies tranformations according to the key signature
	/// </summary>
	/// <remarks>
	/// Not all sheet music programs output transposition when key signatures are involved,
	/// such as Musescore vs Sibelius. So we must make sure to check if a Key Signature needs
	/// Notes transposing, ie: If a note has no transposition, it needs it when it should have some
	/// kind of sharp or flat. Compare this with midi, which has no note enharmonics, just pitches,
	/// so midi might have flats, but none could be in the actual classical score. Because of
	/// midi not storing enharmonic information, notes in non counterpoint music are pretty arbituary
	/// with respect to  what note you see a pitch as (solfege if you will).
	///      
	/// So in commons terms, you want the c flat, not the b natural.
	/// </remarks>
	/// <param name="score"></param>
	private static void FixScore(Score score)
	{
		for(int p = 0; p < score.Parts.Count; p++)
		{
			Part part = score.Parts[p];
			for(int s = 0; s < part.Staves.Count; s++)
			{
				var staff = part.Staves[s];
				for(int i = 0; i < staff.Measures.Count; i++)
				{
					var measure = staff.Measures[i];
					measure.FixRests();
					for(int j = 0; j < measure.Notes.Count; j++)
					{
						var pitch = measure.Notes[j].Pitch;
						// Notes that are already natural are left alone. In a sharp key, a flatted
						// note is respelled as a sharp on the step below, and in a flat key, a
						// sharpened note is respelled as a flat on the step above.
						if(measure.KeySignature.Fifths != 0 && pitch != null && pitch.Alter != 0)
						{
							if(measure.KeySignature.Fifths > 0) // for each sharp
							{
								if(pitch.Alter < 0)
								{
									pitch.Step--;
									pitch.NormalizePitch();
									pitch.Alter = 1;
								}
							}
							else // for each flat
							{
								if(pitch.Alter > 0)
								{
									pitch.Step++;
									pitch.NormalizePitch();
									pitch.Alter = -1;
								}
							}
						}
					}
				}
			}
		}
	}

}
