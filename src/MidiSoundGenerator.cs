/*
 * Plays notes on a settable MIDI channel. A note given a duration gets a coroutine that sends its
 * NoteOff, and the dictionary keeps one pending routine per note. Replaying a note cancels its
 * pending NoteOff, and SetSilence drops all of them and silences all sound. The channel volume
 * follows NotesVolumeChangeEvent after MidiOut initializes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ForieroEngine.MIDIUnified;
using Instrument = PartInstrumentType;

public class MidiSoundGenerator : MonoBehaviour, ISoundPlayer {
    Dictionary<int, IEnumerator> routineDictionary = new Dictionary<int, IEnumerator>();
    ProgramEnum instrument;
    ChannelEnum midiChannel;
    int port;

    public ChannelEnum MidiChannel => midiChannel;
    public int Port => port;

    void Awake() {
        Events.AddListener<NotesVolumeChangeEvent>(OnNotesVolumeChangeEvent);
    }

    IEnumerator Start() {
        yield return new WaitUntil(MidiOut.IsInitialized);
        ChangeChannelVolume(UserSettings.Active.NotesVolume);
    }


    /// <summary>
    /// Notes are shifted up 12, so the accepted range of -12 to 115 maps to MIDI 0 to 127. For
    /// example, note 0 sends MIDI 12.
    /// </summary>
    public void Play(int note, float duration = -1f) {
        if (routineDictionary.ContainsKey(note)) {
            StopCoroutine(routineDictionary[note]);
            routineDictionary.Remove(note);
        }

        if (note >= 116 || note <= -13)
            return;

        MidiOut.NoteOn((note + 12), 80, (int)midiChannel);
        // With the default -1, the note sounds until a later FinishNote or SetSilence.
        if (duration != -1)
            FinishNote(note, duration);
    }

    public void SetMidiChannel(ChannelEnum channelEnum) => midiChannel = channelEnum;

    public void SetMidiPort(int port) => this.port = port;

    public void SetSilence() {
        StopAllCoroutines();
        routineDictionary.Clear();
        MidiOut.AllSoundOff();
    }

    public void FinishNote(int note, float duration) {
        IEnumerator e = FinishNoteRoutine(note, duration);
        routineDictionary[note] = e;
        StartCoroutine(e);
    }

    IEnumerator FinishNoteRoutine(int note, float duration) {
        yield return new UnityService.WaitForSeconds(duration);
        MidiOut.NoteOff((note + 12), (int)midiChannel);
    }


    public void ChangeMidiInstrument(Instrument newInstrument) {
        // The cast maps the part type to a program by its numeric value.
        instrument = (ProgramEnum)newInstrument;
        MidiOut.SetInstrument(instrument, midiChannel);
    }

    void ChangeChannelVolume(float volume) {
        volume *= MidiOut.volumeMultiplier;
        // The modulo keeps the channel index inside the volumes array.
        MidiOut.volumes[(int)midiChannel % MidiOut.volumes.Length] = volume;
    }

    void OnNotesVolumeChangeEvent(NotesVolumeChangeEvent e) {
        ChangeChannelVolume(e.Volume);
    }
}
