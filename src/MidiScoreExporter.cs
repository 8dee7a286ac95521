using System.Collections.Generic;
using System.Text.RegularExpressions;
using NAudio.Midi;
using UnityEngine;

/// <summary>
/// Contains the logic for exporting scores to MIDI files.
/// </summary>
public class MidiScoreExporter
{
    /// <summary>
    /// Tick resolution for every event time; a quarter note spans 960 ticks, so an eighth is 480
    /// and a dotted half 2880.
    /// </summary>
    public const int TicksPerQuarterNote = 960;

    /// <summary>
    /// Exports a given score to a NAudio <see cref="MidiEventCollection"/> instance.
    /// </summary>
    public static MidiEventCollection Export(Score score)
    {
        // Format 1 file: the first track carries score-wide meta events and each staff gets its
        // own track after it.
        MidiEventCollection midiEventCollection = new MidiEventCollection(1, TicksPerQuarterNote);
        IList<MidiEvent> midiFileNameEvents = midiEventCollection.AddTrack();

        // Shared cursor in ticks; reset to zero at the start of every staff track.
        long time = 0;

        midiFileNameEvents.Add(new TextEvent(score.Title, MetaEventType.SequenceTrackName, time));
        midiFileNameEvents.Add(new TextEvent(score.Author, MetaEventType.Copyright, time));

        // Channel numbers run 1 to 16 here; 10 is skipped for ordinary parts and only assigned to
        // drum parts.
        int voice = 1; // usually use 1 as the voice because that's MIDI player by default.
        // Counts how many times the sixteen channels wrapped, and is written as the MIDI port so
        // parts beyond sixteen land on another port.
        int totalChannels = 0; // usually MIDI files only allow for 16 different channels at the same time.
        int currentPart = 0;
        int totalParts = score.Parts.Count;
        // Scratch list reused across notes so tied durations can be updated while the dictionary
        // is iterated.
        List<int> tiedMidiNotesPitches = null;

        for (; currentPart < totalParts; currentPart++)
        {
            Part part = score.Parts[currentPart];

            // Channel 10 is reserved for percussion, so a melodic part arriving on it moves to 11.
            if (voice == 10)
            {
                voice++;
            }

            if (voice > 16)
            {
                // just reset to 1 and create a new channel
                voice = 1;
                totalChannels++;
            }

            // Drum parts are forced onto channel 10 and the stored instrument is overwritten on
            // the score itself, so exporting mutates the part. The next part goes on past both
            // channel 10 and the channels already handed out.
            int melodicVoice = voice;
            if (part.Instrument == PartInstrumentType.DrumKit)
            {
                voice = 10;
                part.Instrument = PartInstrumentType.acoustic_grand_piano;
            }

            int totalStaves = part.Staves.Count;
            for (int currentStaff = 0; currentStaff < totalStaves; ++currentStaff) // handles the multiple staff per part for piano.
            {
                Staff staff = part.Staves[currentStaff];
                // One track per staff, so a two-staff piano part produces two tracks on the same
                // channel.
                IList<MidiEvent> midiEvents = midiEventCollection.AddTrack();
                time = 0;

                if (currentStaff == 0) // only need to set the part name for the first staff.
                {
                    string partName;
                    if (!string.IsNullOrWhiteSpace(part.Name))
                    {
                        // Characters outside the 0-255 range are replaced by "?" because the track
                        // name text is written with a single-byte encoding.
                        partName = Regex.Replace(part.Name, @"[^\u0000-\u00FF]+", "?");
                    }
                    else
                    {
                        // Fallback name uses the channel number, e.g. "P3".
                        partName = "P" + voice;
                    }

                    midiEvents.Add(new TextEvent(partName, MetaEventType.SequenceTrackName, time));
                }

                midiEvents.Add(new PatchChangeEvent(time, voice, (int) part.Instrument));
                midiEvents.Add(new RawMetaEvent(MetaEventType.MidiPort, time, new byte[] { (byte) totalChannels }));

                bool hasAnyRepeats = false;
                int repeatStartMeasureNumber = -1;
                int repeatEndMeasureNumber = -1;
                var tiedMidiNotes = new Dictionary<int, TiedMidiNote>();

                int totalMeasures = staff.Measures.Count;
                for (int currentMeasure = 0; currentMeasure < totalMeasures; ++currentMeasure)
                {
                    Measure measure = staff.Measures[currentMeasure];

                    // Set when the repeat start is reached again after the rewind (a start that is
                    // only implied by a repeat end too), so the tempo, time and key comparison uses
                    // the measure that closed the last repeat instead of the preceding one. Another
                    // repeat start met first takes the open one's place.
                    bool repeatedClosingPreviouslyStartedRepeat = false;
                    if (measure.HasRepeatStart || repeatStartMeasureNumber == currentMeasure)
                    {
                        if (repeatStartMeasureNumber == currentMeasure)
                        {
                            repeatedClosingPreviouslyStartedRepeat = true;
                            repeatStartMeasureNumber = -1;
                        }
                        else
                        {
                            repeatStartMeasureNumber = currentMeasure;
                        }

                        hasAnyRepeats = true;
                    }

                    // After a repeat has been played through, measures with an ending number are
                    // skipped on the second pass; the skip stops at the one that carries a repeat
                    // end.
                    if (hasAnyRepeats && repeatStartMeasureNumber == -1 &&
                        measure.RepeatEndingNumber > 0)
                    {
                        if (measure.HasRepeatEnd)
                        {
                            hasAnyRepeats = false;
                        }

                        continue;
                    }

                    Measure previousMeasure;
                    if (!repeatedClosingPreviouslyStartedRepeat)
                    {
                        previousMeasure = currentMeasure > 0 ? staff.Measures[currentMeasure - 1] : null;
                    }
                    else
                    {
                        previousMeasure = staff.Measures[repeatEndMeasureNumber];
                    }

                    // Tempo, time signature and key go to the shared first track, and only when
                    // they differ from the measure before, so each staff re-emits the same
                    // changes.
                    if (previousMeasure == null || !measure.Bpm.Equals(previousMeasure.Bpm))
                    {
                        midiFileNameEvents.Add(new TempoEvent(MicrosecondsPerQuarterNote(measure.Bpm), time));
                    }

                    if (previousMeasure == null || !measure.TimeSignature.Equals(previousMeasure.TimeSignature))
                    {
                        // MIDI stores the denominator as a power of two: 4 becomes 2 and 8 becomes
                        // 3. The final two arguments are the metronome click and 32nd notes per
                        // quarter.
                        midiFileNameEvents.Add(new TimeSignatureEvent(time, measure.TimeSignature.NBeats, Mathf.RoundToInt(Mathf.Log(measure.TimeSignature.Beat, 2)), 24, 8));
                    }

                    if (previousMeasure == null || !measure.KeySignature.Equals(previousMeasure.KeySignature))
                    {
                        // Mode byte is 0 for major and 1 for anything else; fifths run from -7
                        // flats to 7 sharps.
                        midiFileNameEvents.Add(new KeySignatureEvent(measure.KeySignature.Fifths, measure.KeySignature.Mode == KeySignatureMode.Major ? 0 : 1, time)); // -7 = 7bm, ..., 7 = 7#m, last one is AFAIK only used in diatonic.
                    }

                    int notesCount = measure.Notes.Count;
                    for (int currentNote = 0; currentNote < notesCount; ++currentNote)
                    {
                        Note note = measure.Notes[currentNote];

                        // Length is in quarter notes, so 0.5 is an eighth and gives 480 ticks.
                        float duration = note.Length.Value;
                        int ticks = GetTicks(duration);

                        // Every open tie grows by each following event's length, including rests,
                        // so the held note spans everything up to its tie end.
                        if (tiedMidiNotes.Count > 0) // a tied note must add the length of non-note events (such as breaths and bars) to its time length! e.g., tied pair of quarter notes separated by a breath = lasts for a half note.
                        {
                            if (tiedMidiNotesPitches == null)
                            {
                                tiedMidiNotesPitches = new List<int>();
                            }

                            tiedMidiNotesPitches.AddRange(tiedMidiNotes.Keys);

                            foreach (int pitch in tiedMidiNotesPitches)
                            {
                                TiedMidiNote tiedMidiNote = tiedMidiNotes[pitch];
                                tiedMidiNote.Duration += duration;
                                tiedMidiNotes[pitch] = tiedMidiNote;
                            }

                            tiedMidiNotesPitches.Clear();
                        }

                        if (!note.IsRest) // compute the note pitch and add it to the MIDI events
                        {
                            int noteCount = note.GetNoteCount();
                            for (int currentChord = 0; currentChord < noteCount; ++currentChord) // Adds all chord notes to the MIDI events collection.
                            {
                                Note singleNote = note.GetNote(currentChord);
                                // Twelve semitones are added because the pitch model counts
                                // octaves one lower than MIDI, where middle C is 60.
                                int pitch = singleNote.Pitch.ToTotalSemitones() + 12; // sum 12 here because displayed note octaves are no accurate, e.g., note "C4" in MIDI is note "60" but in Clarinet it would be "48" otherwise.

                                if (singleNote.IsStartOfTie)
                                {
                                    // Only the first tie start on a pitch is recorded; a second
                                    // start on the same pitch leaves the original start time and
                                    // duration.
                                    if (!tiedMidiNotes.TryGetValue(pitch, out TiedMidiNote newTiedNote))
                                    {
                                        tiedMidiNotes[pitch] = new TiedMidiNote { StartTime = time, Duration = duration};
                                    }
                                }
                                else
                                {
                                    long startTime;
                                    int noteTicks;
                                    // A tie end with no open tie on its pitch (its start was
                                    // before the repeat start rewound to) sounds on its own.
                                    if (singleNote.IsEndOfTie && tiedMidiNotes.TryGetValue(pitch, out TiedMidiNote tiedMidiNote))
                                    {
                                        tiedMidiNotes.Remove(pitch);
                                        startTime = tiedMidiNote.StartTime;
                                        noteTicks = GetTicks(tiedMidiNote.Duration);
                                    }
                                    else
                                    {
                                        startTime = time;
                                        noteTicks = ticks;
                                    }

                                    // Fixed velocity of 80 for every note; the off event is added
                                    // alongside so each note closes at start plus its length.
                                    var noteOn = new NoteOnEvent(startTime, voice, pitch, 80, noteTicks);
                                    midiEvents.Add(noteOn);
                                    midiEvents.Add(noteOn.OffEvent);
                                }
                            }
                        }

                        // Chord notes share one start time; the cursor advances once per chord or
                        // rest.
                        time += ticks;
                    }

                    if (measure.HasRepeatEnd)
                    {
                        // A repeat end with no start repeats from the measure after the last
                        // repeat end, or from the beginning.
                        if (repeatStartMeasureNumber == -1 && repeatEndMeasureNumber < currentMeasure)
                        {
                            repeatStartMeasureNumber = repeatEndMeasureNumber + 1;
                        }

                        if (repeatStartMeasureNumber != -1)
                        {
                            // Rewinds to the repeat start; the -1 is offset by the loop increment.
                            // The start marker is kept, so when the start measure is reached again
                            // it is treated as closing this repeat.
                            repeatEndMeasureNumber = currentMeasure;
                            // subtracts one off the (measure index - 1) so the next look increment returns the correct index on the next look iteration.
                            currentMeasure = repeatStartMeasureNumber - 1;
                        }

                        hasAnyRepeats = false;
                    }
                }
            }

            voice = Mathf.Max(voice + 1, melodicVoice);
        }

        return midiEventCollection;
    }

    public static int MicrosecondsPerQuarterNote(double duration)
    {
        // Converts beats per minute to MIDI tempo; 120 bpm gives 500000 microseconds per quarter
        // note.
        return (int) (60000000 / duration);
    }

    public static int GetTicks(float duration)
    {
        // Rounded to the nearest tick; a triplet eighth (1/3) gives 320.
        return Mathf.RoundToInt(TicksPerQuarterNote * duration);
    }

    /// <summary>
    /// Pending tie: where the first note started and its total length in quarter notes so far.
    /// </summary>
    private struct TiedMidiNote
    {
        public long StartTime;
        public float Duration;
    }
}
