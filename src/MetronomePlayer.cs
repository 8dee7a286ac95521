/*
 * Plays metronome clicks over MIDI on a fixed channel, stepping through the beats of a time
 * signature in a coroutine. Awake subscribes to volume changes, and Start waits for MidiOut before
 * setting the instrument and the stored volume. Play starts the coroutine only when none is
 * running. Pause clears isPlaying, so the coroutine keeps yielding each frame but its countdown
 * stops. Stop ends the coroutine, which otherwise clears its own reference when it finishes so
 * that Play can start again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ForieroEngine.MIDIUnified;

public class MetronomePlayer : MonoBehaviour {
    const ChannelEnum midiChannel = (ChannelEnum)15;
    const ProgramEnum defaultInstrument = (ProgramEnum)115;

    public float PlayingSpeed = 1;
    IEnumerator playMetronomeRoutine;
    bool isPlaying = false;

    void Awake() {
    	Events.AddListener<MetronomeVolumeChangeEvent>(OnMetronomeVolumeChangeEvent);
    }

    IEnumerator Start() {
        yield return new WaitUntil(MidiOut.IsInitialized);
        
        MidiOut.SetInstrument(defaultInstrument, midiChannel);
        ChangeChannelVolume(UserSettings.Active.MetronomeVolume);
    }

    /// <summary>
    /// While a routine is already running, this only resumes it, and the new signature, bpm and
    /// range are ignored.
    /// </summary>
    public void Play(TimeSignature ts, float bpm, float startingTime = 0, float endingTime = -1) {
        isPlaying = true;
        if (playMetronomeRoutine == null) {
            playMetronomeRoutine = PlayMetronome(ts, bpm, startingTime, endingTime);
            StartCoroutine(playMetronomeRoutine);
        }
    }


    public void Pause() {
        isPlaying = false;
    }
    
    public void Stop() {
        isPlaying = false;
        if (playMetronomeRoutine != null) {
            StopCoroutine(playMetronomeRoutine);
            playMetronomeRoutine = null;
        }
    }

    IEnumerator PlayMetronome(TimeSignature ts, float bpm, float startingTime, float endingTime) {
        // Rounds the start up to the next beat index. With BeatValue 1 and startingTime 2.3, this
        // gives beat 3 and 0.7 left until the next boundary.
        int currentBeat = Mathf.CeilToInt(startingTime / ts.BeatValue);
        // On an exact boundary, such as startingTime 2 with BeatValue 1, (1 - 0) % 1 gives 0, so
        // beat 2 clicks on the first pass.
        float timeUntilNextBeat = (ts.BeatValue - startingTime % ts.BeatValue) % ts.BeatValue;
        // Converts beats per minute to beats per second, so 120 bpm gives 2.
        float bmpSpeed = bpm / 60;

        if (endingTime == -1)
            endingTime = ts.Length();

        float currentTime = startingTime;
        for (; currentBeat < ts.NBeats; currentBeat++) {
            // Each frame removes the scaled frame time, so the loop exits with zero or a small
            // negative overshoot.
            while (timeUntilNextBeat > 0) {
                yield return null;
                if (isPlaying)
                    timeUntilNextBeat -= UnityService.deltaTime * bmpSpeed * PlayingSpeed;
            }
            currentTime += ts.BeatValue + timeUntilNextBeat;
            if (currentTime > endingTime)
                break;

            PlayAndStopNote(currentBeat == 0);
            // Adding BeatValue to the leftover overshoot carries it into the next beat, so frame
            // rounding does not build up as drift.
            timeUntilNextBeat += ts.BeatValue;
        }

        playMetronomeRoutine = null;
    }

    void PlayAndStopNote(bool isMainBeat) {
        int note = isMainBeat ? 52 : 48;
        // Sending NoteOff first lets a note that is still sounding retrigger.
        MidiOut.NoteOff(note, (int)midiChannel);
        MidiOut.NoteOn(note, 60, (int)midiChannel);
    }

    void ChangeChannelVolume(float volume) {
        volume *= MidiOut.volumeMultiplier;
        // The volume is stored already scaled by MidiOut's multiplier.
        MidiOut.volumes[(int)midiChannel] = volume;
    }

    void OnMetronomeVolumeChangeEvent(MetronomeVolumeChangeEvent e) {
        ChangeChannelVolume(e.Volume);
    }
}
