/*
 * Plays a loaded score through per-staff stepping streams and turns their callbacks into sound,
 * metronome clicks, note animations and an on-sheet cursor. SetupBasedOnScorePartsAndStaves must
 * run before anything else, and it runs again on each NewSheetCreatedEvent. It builds one
 * SheetPlayerAuxiliarMultipleStaves per staff, one pooled sound player per part, the event
 * callbacks and the cursor objects. Play starts PlayScoreRoutine, which takes an enumerator from
 * each unmuted staff's auxiliar, advances them all once per frame and feeds back the frame time
 * scaled by PlayingSpeed. Pause and Resume only flip isPlaying, which the streams read through a
 * gate lambda, while Stop ends the coroutine, hides the cursor and clears the streams.
 */
using UnityEngine;
using ForieroEngine.MIDIUnified;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using System.Collections;
using System.Collections.Generic;


public class SheetPlayer : MonoBehaviour
{
    /// <summary>
    /// Scene references; both are used without null checks, from Awake onward.
    /// </summary>
    [Header("References")]
    [SerializeField] ScoreObject scoreObj;

    /// <summary>
    /// Receives every PlayingSpeed change through the property setter, and is started and stopped
    /// for count-offs and measure changes.
    /// </summary>
    [SerializeField] MetronomePlayer metronome;

    /// <summary>
    /// Voice fade times in the same units as the note durations handed to VoicePlayer. The slur
    /// pair replaces the normal pair for notes inside a slur.
    /// </summary>
    [Header("Voices")]
    [SerializeField] float voicesFadeDuration = 0.25f;
    /// <summary>
    /// Second timing value passed with voicesFadeDuration on each normal, non-slurred voice note or
    /// tie end.
    /// </summary>
    [SerializeField] float voicesFadeOffset = 0.2f;
    /// <summary>
    /// Slur fade is much shorter than the normal fade, so that slurred voice notes run into each
    /// other.
    /// </summary>
    [SerializeField] float voicesSlurFadeDuration = 0.05f;
    /// <summary>
    /// Paired with voicesSlurFadeDuration for slurred notes and slurred tie ends.
    /// </summary>
    [SerializeField] float voicesSlurFadeOffset = 0f;
    /// <summary>
    /// Non-slurred voice notes at or below this (plus 0.001) use half their duration for each fade
    /// instead of the fixed values. For example, 0.2 plays with fades of 0.1 and 0.1.
    /// </summary>
    [SerializeField] float durationBelowWhichVoicesDontGap = 0.25f;

    /// <summary>
    /// Subtracted from a non-slurred MIDI note's duration to leave a gap before the next note. With
    /// the defaults, 0.5 plays for 0.4.
    /// </summary>
    [Header("MIDI")]
    [SerializeField] float midiDurationOffset = 0.1f;
    /// <summary>
    /// Subtracted instead of midiDurationOffset inside slurs. At 0 the slurred notes keep their
    /// full length.
    /// </summary>
    [SerializeField] float midiSlurDurationOffset = 0f;
    /// <summary>
    /// Non-slurred MIDI notes no longer than this plus 0.001 keep their full duration. With the
    /// default, 0.25 is not above 0.251, so it plays for 0.25 rather than 0.15.
    /// </summary>
    [SerializeField] float midiDontGapBelowThisDuration = 0.25f;

    /// <summary>
    /// Read live by the looping lambda passed to each staff stream, so a change takes effect during
    /// playback.
    /// </summary>
    public bool IsLooping;
    /// <summary>
    /// Checked in the measure-change callback, so toggling it affects the next measure rather than
    /// the current one.
    /// </summary>
    public bool UseMetronome;
    /// <summary>
    /// Copied into isCountingOff on Play and Resume, so a count-off happens only at those calls.
    /// </summary>
    public bool DoCountdown;

    /// <summary>
    /// Nine speed factors stepped through by index. Index 3 is normal speed, which Awake selects.
    /// </summary>
    readonly float[] playingSpeeds = { 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f, 3f, 4f };

    /// <summary>
    /// Divides note durations in OnNotePlay and multiplies frame time fed to the streams. At 2, a
    /// 0.5 note sounds for 0.25.
    /// </summary>
    float playingSpeed;
    public float PlayingSpeed
    {
        get
        {
            return playingSpeed;
        }

        set
        {
            playingSpeed = value;
            // The metronome keeps its own copy, so the count-off and clicks follow speed changes.
            metronome.PlayingSpeed = value;
        }
    }

    /// <summary>
    /// One enumerator per staff, indexed like AllStaves. Muted staves keep a null slot, and Stop
    /// clears every slot.
    /// </summary>
    IEnumerator<SheetPlayerPipeMultipleStaves>[] pipeStreams;


    /// <summary>
    /// One auxiliar per staff. Index 0 alone also drives the metronome, marker placement and resume
    /// handling.
    /// </summary>
    SheetPlayerAuxiliarMultipleStaves[] staffPlayerAuxiliars;

    /// <summary>
    /// Fixed pitch used for every note in rhythmic mode; it matches the 48 used on the MIDI path.
    /// </summary>
    readonly Pitch rhythmicPitch = new Pitch(48);

    /// <summary>
    /// Three delegates: one builds a generator from the prefab, one switches its object on, and one
    /// switches it off. Field initializers can reach only static members, which is why the prefab
    /// properties are static.
    /// </summary>
    ObjectPool<MidiSoundGenerator> midiSoundGeneratorPool = new ObjectPool<MidiSoundGenerator>(() =>
    {
        return Instantiate(midiSoundGeneratorPrefab).GetComponent<MidiSoundGenerator>();
    }, (midiSoundGenerator) =>
    {
        midiSoundGenerator.gameObject.SetActive(true);
    }, (midiSoundGenerator) =>
    {
        midiSoundGenerator.gameObject.SetActive(false);
    });

    /// <summary>
    /// Same shape as the MIDI pool. The switch-on delegate also silences the voice player, so a
    /// reused player starts quiet.
    /// </summary>
    ObjectPool<VoicePlayer> voicePlayerPool = new ObjectPool<VoicePlayer>(() =>
    {
        return Instantiate(voicePlayerPrefab).GetComponent<VoicePlayer>();
    }, (voicePlayer) =>
    {
        voicePlayer.gameObject.SetActive(true);
        voicePlayer.SetSilence();

    }, (voicePlayer) =>
    {
        voicePlayer.gameObject.SetActive(false);
    });


    /// <summary>
    /// Created once in SetupPlayingMarkersAndStick and reused on later setups. Stop and
    /// MovePlayingStick assume it exists.
    /// </summary>
    Transform playingStick;
    PlayingMarker playingMarkerStart;
    PlayingMarker playingMarkerEnd;

    /// <summary>
    /// Set by Play and Resume, cleared by Pause and Stop. It gates the streams, previews, and
    /// position events from MovePlayingStick.
    /// </summary>
    bool isPlaying;

    /// <summary>
    /// True while a count-off measure is running. The stream gate reads false during that time, and
    /// StopCountOff clears it.
    /// </summary>
    bool isCountingOff;

    /// <summary>
    /// Non-null from Play until Stop, which is what IsStopped reports.
    /// </summary>
    Coroutine routine;

    static GameObject _playingStickPrefab;
    static GameObject playingStickPrefab
    {
        get
        {
            // Loaded on first use and cached. A failed load leaves the field null, so the next
            // access tries to load it again.
            return _playingStickPrefab ?? (_playingStickPrefab = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Playing Stick Prefab"));
        }
    }

    static GameObject _playingStickStartEndPrefab;
    static GameObject playingStickStartEndPrefab
    {
        get
        {
            return _playingStickStartEndPrefab ?? (_playingStickStartEndPrefab = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Playing Stick StartEnd Prefab"));
        }
    }


    static GameObject _midiSoundGeneratorPrefab;
    static GameObject midiSoundGeneratorPrefab
    {
        get
        {
            return _midiSoundGeneratorPrefab ?? (_midiSoundGeneratorPrefab = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Midi Sound Generator Prefab"));
        }
    }

    static GameObject _voicePlayerPrefab;
    static GameObject voicePlayerPrefab
    {
        get
        {
            return _voicePlayerPrefab ?? (_voicePlayerPrefab = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Voice Player Prefab"));
        }
    }

    /// <summary>
    /// Index into playingSpeeds. It is kept apart from PlayingSpeed so the two step methods know
    /// where they are.
    /// </summary>
    int playingSpeedIndex;

    /// <summary>
    /// Length of a preview note, and also of each half of the note scale animation.
    /// </summary>
    const float previewNoteDuration = 0.3f;

    /// <summary>
    /// Lets MovePlayingStick skip repeated positions. Starting at the origin means a first move to
    /// exactly (0,0) is skipped.
    /// </summary>
    Vector2 lastPlayingStickPosition;

    /// <summary>
    /// One sound player per part, indexed by PartIndex, holding either a MidiSoundGenerator or a
    /// VoicePlayer. Code checks the exact runtime type before casting.
    /// </summary>
    ISoundPlayer[] partsSounds;


    #region Initialization
    /// <summary>
    /// Sets speed through the property so the metronome gets it too, then subscribes to score
    /// reloads and new-sheet events.
    /// </summary>
    void Awake()
    {
        playingSpeedIndex = 3;
        PlayingSpeed = playingSpeeds[playingSpeedIndex];
        lastPlayingStickPosition = new Vector2(0f, 0f);

        scoreObj.OnScoreReload += OnScoreReload;

        Events.AddListenersPack(this).AddListener<NewSheetCreatedEvent>(OnNewSheetCreated);
    }

    void OnDestroy()
    {
        scoreObj.OnScoreReload -= OnScoreReload;
    }

    /// <summary>
    /// Reads the staff's auxiliar position and passes -1 as the third component.
    /// </summary>
    public NoteIndex GetCurrentNoteIndex(int staffIndexInScore)
    {
        return new NoteIndex(staffPlayerAuxiliars[staffIndexInScore].MeasureIndex, staffPlayerAuxiliars[staffIndexInScore].NoteIndexInMeasure, -1);
    }

    /// <summary>
    /// All four -1 defaults pass straight through to each staff's PlayScore. The count-off falls
    /// back to measure 0 when the start is -1.
    /// </summary>
    public void Play(int startMeasureIndex = -1, float startTimeInMeasure = -1, int endMeasureIndex = -1, float endTimeInMeasure = -1)
    {
        // Clears any running count-off before isCountingOff is set again from DoCountdown.
        StopCountOff();

        isPlaying = true;

        isCountingOff = DoCountdown;

        // Ends the previous coroutine so that two routines never step the same streams.
        StopPlay();
        routine = StartCoroutine(PlayScoreRoutine(startMeasureIndex, startTimeInMeasure, endMeasureIndex, endTimeInMeasure));

        Events.Raise(new SheetPlayerPlayEvent());
    }

    /// <summary>
    /// Does not start a coroutine; it relies on the routine kept alive by Pause. The stream gate
    /// reads true again once the count-off, if any, finishes in that routine's next pass.
    /// </summary>
    public void Resume()
    {
        isPlaying = true;

        isCountingOff = DoCountdown;
        Events.Raise(new SheetPlayerPlayEvent());
    }

    /// <summary>
    /// Keeps the coroutine and its streams, so Resume continues from the same point. Only sound and
    /// the count-off stop.
    /// </summary>
    public void Pause()
    {
        StopCountOff();
        SilenceAllInstruments();
        isPlaying = false;

        Events.Raise(new SheetPlayerPauseEvent());
    }

    public void Stop()
    {
        StopCountOff();
        SilenceAllInstruments();
        isPlaying = false;

        // Ends the coroutine before the cursor is hidden and the streams are dropped, so no frame
        // steps a cleared stream.
        StopPlay();

        playingStick.gameObject.SetActive(false);
        playingMarkerStart.gameObject.SetActive(false);
        playingMarkerEnd.gameObject.SetActive(false);

        Array.Clear(pipeStreams, 0, pipeStreams.Length);

        Events.Raise(new SheetPlayerStopEvent());
    }

    public bool IsPlaying()
    {
        return isPlaying;
    }

    public bool IsStopped()
    {
        return routine == null;
    }

    public void IncreasePlayingSpeed()
    {
        // Both step methods move by one index through WrapIndex and apply the result through the
        // property, so the metronome follows.
        playingSpeedIndex = playingSpeeds.WrapIndex(playingSpeedIndex + 1);
        PlayingSpeed = playingSpeeds[playingSpeedIndex];
    }

    public void DecreasePlayingSpeed()
    {
        playingSpeedIndex = playingSpeeds.WrapIndex(playingSpeedIndex - 1);
        PlayingSpeed = playingSpeeds[playingSpeedIndex];
    }

    /// <summary>
    /// Preview of a single note, only when playback is off and the note is not a rest. In rhythmic
    /// mode only the first note of a chord sounds, at the fixed pitch.
    /// </summary>
    public void PlayNote(Note note, int staffIndexInScore)
    {
        if (!note.IsRest && !isPlaying)
        {
            StaffIndex staffIndex = scoreObj.Score.CreateStaffIndex(staffIndexInScore);
            int loopCount = ScoreSettings.Active.UseRhythmicSheet ? 1 : note.GetNoteCount();

            for (int i = 0; i < loopCount; i++)
            {
                Note auxNote = note.GetNote(i);
                // The part's instrument decides how partsSounds is cast; it must match the player
                // type chosen at setup.
                if (scoreObj.Score.Parts[staffIndex.PartIndex].Instrument == PartInstrumentType.HumanVoice)
                {
                    Pitch pitch = ScoreSettings.Active.UseRhythmicSheet ? rhythmicPitch : auxNote.Pitch;
                    ((VoicePlayer)partsSounds[staffIndex.PartIndex]).Play(pitch, previewNoteDuration, 0.1f, 0.1f);
                }
                else
                {
                    int totalSemitones = ScoreSettings.Active.UseRhythmicSheet ? 48 : auxNote.Pitch.ToTotalSemitones();
                    ((MidiSoundGenerator)partsSounds[staffIndex.PartIndex]).Play(totalSemitones, previewNoteDuration);
                }
            }
        }
    }

    /// <summary>
    /// Branches on the part's stored instrument, not on the argument. For a voice part it takes a
    /// new MIDI generator; otherwise it retunes the existing generator, or swaps in a pooled
    /// VoicePlayer when the argument is HumanVoice. NonSpecified keeps the current MIDI program.
    /// </summary>
    void ChangeInstrument(PartInstrumentType instrument, int partIndex)
    {
        MidiSoundGenerator midiGeneratorInitial;
        if (scoreObj.Score.Parts[partIndex].Instrument == PartInstrumentType.HumanVoice)
        {
            midiGeneratorInitial = midiSoundGeneratorPool.Get();
            if (instrument != PartInstrumentType.NonSpecified)
                midiGeneratorInitial.ChangeMidiInstrument(instrument);

            partsSounds[partIndex] = midiGeneratorInitial;
        }
        else
        {
            MidiSoundGenerator midiGeneratorToBeSubstituted = (MidiSoundGenerator)partsSounds[partIndex];
            if (instrument != PartInstrumentType.NonSpecified)
            {
                if (instrument == PartInstrumentType.HumanVoice)
                {
                    VoicePlayer voiceGenerator = voicePlayerPool.Get();
                    partsSounds[partIndex] = voiceGenerator;
                }
                else
                {
                    midiGeneratorToBeSubstituted.ChangeMidiInstrument(instrument);
                }
            }
        }
    }
    #endregion

    #region PlayingPosition
    /// <summary>
    /// Moves every staff's auxiliar one measure, silences sound, then advances each existing stream
    /// once. A cursor event for the first visible staff's new measure follows, flagged as
    /// keyboard-driven.
    /// </summary>
    public void MoveToAdjacentMeasure(bool moveForward)
    {
        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            staffPlayerAuxiliars[i].ChangeMeasure(moveForward);
        }

        StopCountOff();
        SilenceAllInstruments();

        if (pipeStreams.Length > 0)
        {
            // Streams of muted staves are null and are skipped.
            for (int i = 0; i < pipeStreams.Length; i++)
            {
                if (pipeStreams[i] != null)
                    pipeStreams[i].MoveNext();
            }
        }

        int staffIndexInScore = scoreObj.Score.GetFirstVisibleStaffIndex();
        Events.Raise(new SheetPlayingPositionChangedEvent
        {
            PlayingCursor = playingStick,
            MeasureObject = scoreObj[staffIndexInScore, staffPlayerAuxiliars[staffIndexInScore].MeasureIndex],
            IsKeyboard = true
        });
    }

    /// <summary>
    /// Keeps the current end marker and computes the start time from the clicked staff's measure.
    /// That measure index and time are applied to every staff.
    /// </summary>
    public void ChangePlayingStartIndex(GlobalNoteIndex noteIndex)
    {
        MovePlayingStickStartEnd(noteIndex, playingMarkerEnd.NoteIndex);

        float startTime = scoreObj.Score.AllStaves[noteIndex.StaffIndexInScore].Measures[noteIndex.MeasureIndex].CalculateTimeOfNoteAt(noteIndex.NoteIndexInMeasure);

        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            staffPlayerAuxiliars[i].ChangePlayingStartIndex(noteIndex.MeasureIndex, startTime);
        }
    }

    /// <summary>
    /// End time is the note's start plus its length. A note starting at 0.5 with length 0.25 gives
    /// 0.75, so playback covers the whole note.
    /// </summary>
    public void ChangePlayingEndIndex(GlobalNoteIndex noteIndex)
    {
        MovePlayingStickStartEnd(playingMarkerStart.NoteIndex, noteIndex);

        Measure auxMeasure = scoreObj.Score.AllStaves[noteIndex.StaffIndexInScore].Measures[noteIndex.MeasureIndex];

        float endTime = auxMeasure.CalculateTimeOfNoteAt(noteIndex.NoteIndexInMeasure) + auxMeasure.Notes[noteIndex.NoteIndexInMeasure].Length.Value;

        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            staffPlayerAuxiliars[i].ChangePlayingEndIndex(noteIndex.MeasureIndex, endTime);
        }
    }


    /// <summary>
    /// Both read from the marker objects, so they need SetupPlayingMarkersAndStick to have run.
    /// </summary>
    public GlobalNoteIndex StartNoteIndex { get { return playingMarkerStart.NoteIndex; } }
    public GlobalNoteIndex EndNoteIndex { get { return playingMarkerEnd.NoteIndex; } }
    #endregion

    #region Set-up
    /// <summary>
    /// Rebuilds everything sized by the current score: auxiliars and stream slots per staff, and
    /// sound players per part. A repeat call first stops playback and returns every old sound
    /// player to its pool.
    /// </summary>
    public void SetupBasedOnScorePartsAndStaves()
    {
        int staffCount = scoreObj.Score.AllStaves.Count;
        List<Part> parts = scoreObj.Score.Parts;

        staffPlayerAuxiliars = new SheetPlayerAuxiliarMultipleStaves[staffCount];
        pipeStreams = new IEnumerator<SheetPlayerPipeMultipleStaves>[staffCount];

        int midiChannel;
        int midiUnitIndex;

        if (partsSounds != null)
        {
            Stop();
            for (int i = 0; i < partsSounds.Length; i++)
            {
                // Exact type match, so each player goes back to the pool it came from.
                if (partsSounds[i].GetType() == typeof(MidiSoundGenerator))
                    midiSoundGeneratorPool.Add((MidiSoundGenerator)partsSounds[i]);
                else
                    voicePlayerPool.Add((VoicePlayer)partsSounds[i]);
            }

            // Resize keeps the leading stale references, but the part loop below refills every
            // slot.
            if (partsSounds.Length != parts.Count)
                Array.Resize(ref partsSounds, parts.Count);
        }
        else
        {
            partsSounds = new ISoundPlayer[parts.Count];
        }

        for (int i = 0; i < staffCount; i++)
        {
            // Fresh auxiliars drop all callbacks from the previous setup, which
            // SetupPlayerCallbacks then adds again.
            staffPlayerAuxiliars[i] = new SheetPlayerAuxiliarMultipleStaves();

        }



        // Channels count up per non-voice part, skipping 9. Past 15 they wrap to 0 on the next
        // port, so each port holds up to 15 melodic parts.
        midiChannel = 0;
        midiUnitIndex = 0;

        for (int i = 0; i < parts.Count; i++)
        {
            if (scoreObj.Score.Parts[i].Instrument != PartInstrumentType.HumanVoice)
            {
                // The 9 check runs before the wrap check, and a wrap lands on 0, so channel 9 is
                // never given to a melodic part.
                if (midiChannel == 9)
                    ++midiChannel;

                if (midiChannel > 15)
                {
                    midiChannel = 0;
                    ++midiUnitIndex;
                }

                // After percussion the next part goes on past both 9 and the channels already
                // handed out.
                int melodicChannel = midiChannel;
                // Drum parts always sit on channel 9 of the current port.
                if (parts[i].Instrument == PartInstrumentType.DrumKit)
                    midiChannel = 9;

                partsSounds[i] = midiSoundGeneratorPool.Get();
                ((MidiSoundGenerator)partsSounds[i]).transform.SetParent(transform);
                var midiSoundGenerator = (MidiSoundGenerator)partsSounds[i];
                midiSoundGenerator.SetMidiChannel((ChannelEnum)midiChannel);
                midiSoundGenerator.SetMidiPort(midiUnitIndex);

                // The slot was just filled with a MIDI generator, so this only sets its program.
                ChangeInstrument(parts[i].Instrument, i);


                // After a melodic part this is simply +1. A drum reached at channel 1 moves the
                // count to max(10, 1) = 10; a drum reached at 12 gives max(10, 12) = 12, so that
                // drum used no melodic slot.
                midiChannel = Mathf.Max(midiChannel + 1, melodicChannel);
            }
            else
            {
                partsSounds[i] = voicePlayerPool.Get();
                ((VoicePlayer)partsSounds[i]).transform.SetParent(transform);
            }

        }

        // Callbacks need the new auxiliars. The marker setup needs the score's staff objects for
        // its height.
        SetupPlayerCallbacks();

        SetupPlayingMarkersAndStick();
    }

    /// <summary>
    /// Does nothing before the first setup, when there are no auxiliars.
    /// </summary>
    void OnScoreReload()
    {
        if (staffPlayerAuxiliars == null)
            return;

        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            staffPlayerAuxiliars[i].ForceFixEverything();
        }
    }

    void OnNewSheetCreated(NewSheetCreatedEvent e)
    {
        SetupBasedOnScorePartsAndStaves();
    }

    /// <summary>
    /// Stick height runs from the first background of the top staff to that of the bottom staff,
    /// plus half a staff height in world scale. The objects are created only on the first call, but
    /// are resized and hidden on every call.
    /// </summary>
    void SetupPlayingMarkersAndStick()
    {
        var scale = (Vector2)scoreObj.transform.localScale;

        var sheetConfig = scoreObj.SheetConfig;

        float stickHeight = scoreObj.StaffObjects[0].StaffBackgroundsParent.GetChild(0).position.y - scoreObj.StaffObjects[scoreObj.StaffObjects.Count - 1].StaffBackgroundsParent.GetChild(0).position.y + sheetConfig.StaffHeight / 2f * scale.y;

        if (playingStick == null)
        {
            playingStick = Instantiate(playingStickPrefab).transform;
            scoreObj.DynamicValuesConfig.Skinner.LoadPlayingStick(playingStick.GetComponent<SpriteRenderer>());


            playingMarkerStart = Instantiate(playingStickStartEndPrefab).GetComponent<PlayingMarker>();
            scoreObj.DynamicValuesConfig.Skinner.LoadPlayingStickStart(playingMarkerStart.GetComponent<SpriteRenderer>());


            playingMarkerEnd = Instantiate(playingStickStartEndPrefab).GetComponent<PlayingMarker>();
            scoreObj.DynamicValuesConfig.Skinner.LoadPlayingStickEnd(playingMarkerEnd.GetComponent<SpriteRenderer>());


        }
        // X scale follows note scale and sheet scale. The sprite size gives the stick its full
        // staff span.
        playingStick.localScale = new Vector3(scoreObj.SheetConfig.NoteScale * 4f * scale.x, 1, 1);
        playingStick.GetComponent<SpriteRenderer>().size = new Vector2(1, stickHeight);
        playingStick.gameObject.SetActive(false);


        // The collider grows by this on both axes. With NoteScale 0.5 it is 8, so the collider is
        // 16 wide and stickHeight + 8 tall.
        var colliderSizeDiffToSprite = 4 / scoreObj.SheetConfig.NoteScale;

        playingMarkerStart.transform.localScale = new Vector3(1, 1, 1);
        playingMarkerStart.GetComponent<SpriteRenderer>().size = new Vector2(1, stickHeight);
        playingMarkerStart.GetComponent<BoxCollider2D>().size = new Vector2(4f / scoreObj.SheetConfig.NoteScale + colliderSizeDiffToSprite, stickHeight + colliderSizeDiffToSprite);
        playingMarkerStart.gameObject.SetActive(false);
        playingMarkerStart.IsStart = true;

        playingMarkerEnd.transform.localScale = new Vector3(1, 1, 1);
        playingMarkerEnd.GetComponent<SpriteRenderer>().size = new Vector2(1, stickHeight);
        playingMarkerEnd.GetComponent<BoxCollider2D>().size = new Vector2(4f / scoreObj.SheetConfig.NoteScale + colliderSizeDiffToSprite, stickHeight + colliderSizeDiffToSprite);
        playingMarkerEnd.gameObject.SetActive(false);
        playingMarkerEnd.IsStart = false;
    }
    #endregion

    /// <summary>
    /// Throws if any slot is empty, so it needs a completed setup.
    /// </summary>
    void SilenceAllInstruments()
    {
        foreach (var sound in partsSounds)
        {
            if (sound.GetType() == typeof(MidiSoundGenerator))
                ((MidiSoundGenerator)sound).SetSilence();
            else
                ((VoicePlayer)sound).SetSilence();

        }
    }

    /// <summary>
    /// Clearing the flag also ends the count-off wait loop inside PlayScoreRoutine on its next
    /// frame.
    /// </summary>
    void StopCountOff()
    {
        metronome.Stop();
        isCountingOff = false;
    }

    void StopPlay()
    {
        this.StopAndNullCoroutine(ref routine);
    }

    /// <summary>
    /// Each pass advances every unmuted stream and runs a pending count-off. It then waits for the
    /// end of the frame and writes the scaled frame time into each pipe for the next advance. It
    /// ends when any stream finishes; with every part muted no stream is checked, so only Stop ends
    /// it.
    /// </summary>
    IEnumerator PlayScoreRoutine(int startMeasureIndex, float startTimeInMeasure, int endMeasureIndex, float endTimeInMeasure)
    {
        Score score = scoreObj.Score;

        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            StaffIndex staffIndex = score.CreateStaffIndex(i);
            if (score.Parts[staffIndex.PartIndex].IsUnmuted)
            {
                // The gate lambda reads false while paused or counting off, and the loop lambda
                // reads IsLooping live.
                var pipeStream = staffPlayerAuxiliars[i].PlayScore(scoreObj.Score, i, startMeasureIndex, startTimeInMeasure, endMeasureIndex, endTimeInMeasure, () => { return isPlaying && !isCountingOff; }, () => { return IsLooping; });
                pipeStreams[i] = pipeStream;
            }
        }

        SheetPlayerPipeMultipleStaves[] pipeArray = new SheetPlayerPipeMultipleStaves[staffPlayerAuxiliars.Length];
        while (true)
        {
            bool hasEnded = false;
            for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
            {
                StaffIndex staffIndex = score.CreateStaffIndex(i);
                if (score.Parts[staffIndex.PartIndex].IsUnmuted)
                {
                    // The first finished stream ends playback for all staves, and later staves are
                    // not advanced that pass.
                    if (!pipeStreams[i].MoveNext())
                    {
                        hasEnded = true;
                        break;
                    }

                    var pipe = pipeStreams[i].Current;

                    pipeArray[i] = pipe;
                }
            }

            if (hasEnded)
                break;

            // Runs on any pass where isCountingOff is true, so Resume with DoCountdown also counts
            // in before continuing.
            if (isCountingOff)
            {
                if (startMeasureIndex >= scoreObj.Score.AllStaves[0].Measures.Count)
                    startMeasureIndex = -1; //Don't count off for notes not in the visible score

                var measure = scoreObj.Score.AllStaves[0].Measures[startMeasureIndex != -1 ? startMeasureIndex : 0];
                metronome.Play(measure.TimeSignature, measure.Bpm);

                // One measure of beats at the measure's tempo. With a Length() of 4 at 120 Bpm
                // this is 2; it counts down by deltaTime times speed, so speed 0.5 doubles the
                // wait.
                float duration = measure.TimeSignature.Length() * 60 / measure.Bpm;
                while (duration > 0 && isCountingOff)
                {
                    yield return null;
                    duration -= UnityService.deltaTime * PlayingSpeed;
                }

                isCountingOff = false;
            }

            yield return Yielders.EndOfFrame;

            for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
            {
                StaffIndex staffIndex = score.CreateStaffIndex(i);
                if (score.Parts[staffIndex.PartIndex].IsUnmuted)
                {
                    // Elapsed time is scaled by speed before the streams see it, so they advance
                    // in score time.
                    pipeArray[i].TimeElapsed = UnityService.deltaTime * PlayingSpeed;
                }
            }
        }

        //If ended normally:
        Stop();
        Events.Raise(new SheetEndPlayingEvent());
    }

    /// <summary>
    /// The start marker goes on the first visible staff with a note starting within Eps of the
    /// start time, or staff 0 note 0 if none matches. The end marker goes on the latest note
    /// starting before the end time across all visible staves.
    /// </summary>
    void PositionPlayingMarkers(PlayingIndexesMultipleStaves playingIndexes)
    {
        GlobalNoteIndex startGlobIndex = new GlobalNoteIndex(0, playingIndexes.StartMeasureIndex, 0, -1);
        bool startFound = false;
        for (int staffI = 0; staffI < scoreObj.Score.AllStaves.Count; staffI++)
        {
            if (scoreObj.Score.IsStaffVisible(staffI))
            {
                var measure = scoreObj.Score.AllStaves[staffI].Measures[playingIndexes.StartMeasureIndex];
                for (int i = 0; i < measure.Notes.Count; i++)
                {
                    float timeOfNote = measure.CalculateTimeOfNoteAt(i);

                    if (timeOfNote > playingIndexes.StartMeasureTime - Measure.Eps && timeOfNote < playingIndexes.StartMeasureTime + Measure.Eps)
                    {
                        startGlobIndex = new GlobalNoteIndex(staffI, playingIndexes.StartMeasureIndex, i, -1);
                        startFound = true;
                        break;
                    }
                }

                if (startFound)
                    break;
            }
        }

        GlobalNoteIndex endGlobIndex = new GlobalNoteIndex(0, playingIndexes.EndMeasureIndex, 0, -1);
        float auxTimeOfNote = 0;
        for (int staffI = 0; staffI < scoreObj.Score.AllStaves.Count; staffI++)
        {
            if (scoreObj.Score.IsStaffVisible(staffI))
            {
                var measure = scoreObj.Score.AllStaves[staffI].Measures[playingIndexes.EndMeasureIndex];
                for (int i = 0; i < measure.Notes.Count; i++)
                {
                    float timeOfNote = measure.CalculateTimeOfNoteAt(i);

                    // Notes are checked in order of start time, so the first note at or past the
                    // end time ends this staff's search.
                    if (timeOfNote >= playingIndexes.EndMeasureTime)
                        break;

                    // Using >= lets a later staff win a tie. With notes at 0, 1 and 2 and end time
                    // 2, the note at 1 is chosen.
                    if (timeOfNote >= auxTimeOfNote)
                    {
                        auxTimeOfNote = timeOfNote;
                        endGlobIndex = new GlobalNoteIndex(staffI, playingIndexes.EndMeasureIndex, i, -1);
                    }

                }
            }
        }

        MovePlayingStickStartEnd(startGlobIndex, endGlobIndex);
    }
    #region Player-event-callbacks
    /// <summary>
    /// Staff 0 alone drives the metronome, marker placement and resume silencing, while sound,
    /// animation and cursor handlers go on every staff.
    /// </summary>
    void SetupPlayerCallbacks()
    {
        Score score = scoreObj.Score;

        staffPlayerAuxiliars[0].OnMeasureChange += (measureIndex, startTimeInMeasure, endTimeInMeasure) =>
        {
            if (UseMetronome)
            {
                var measure = score.AllStaves[0].Measures[measureIndex];
                metronome.Stop();
                // Restarted per measure so that a change of time signature or tempo, and a partial
                // start or end, are honored.
                metronome.Play(measure.TimeSignature, measure.Bpm, startTimeInMeasure, endTimeInMeasure);
            }
        };

        staffPlayerAuxiliars[0].OnChangePlayingIndexes += (playingIndexes) =>
        {
            PositionPlayingMarkers(playingIndexes);
        };

        for (int i = 0; i < staffPlayerAuxiliars.Length; i++)
        {
            staffPlayerAuxiliars[i].OnNoteChange += (staffIndexInScore, measureIndex, noteIndexInMeasure, timeInMeasure) =>
            {
                StaffIndex staffIndex = score.CreateStaffIndex(staffIndexInScore);
                // Hidden parts still sound but are not animated.
                if (!score.Parts[staffIndex.PartIndex].IsVisible)
                    return;

                NoteObject noteObj = scoreObj[staffIndexInScore, measureIndex, noteIndexInMeasure];

                int loopCount = noteObj.GetNoteObjectCount();
                for (int j = 0; j < loopCount; j++)
                {
                    var currNoteObj = noteObj.GetNoteObject(j);

                    AnimatePlayedNoteObj(currNoteObj);
                    currNoteObj.AnimatedBody?.ChangeAnimatorState();
                }
            };

            staffPlayerAuxiliars[i].OnNotePlay += (staffIndexInScore, measureIndex, noteIndexInMeasure, duration, isInsideSlur) =>
            {
                // The auxiliar's duration is in score time; dividing by speed turns it into
                // playback time.
                duration /= PlayingSpeed;
                Note note = score.AllStaves[staffIndexInScore].Measures[measureIndex].Notes[noteIndexInMeasure];

                StaffIndex staffIndex = score.CreateStaffIndex(staffIndexInScore);

                int loopCount = note.GetNoteCount();
                for (int j = 0; j < loopCount; j++)
                {
                    Note auxNote = note.GetNote(j);
                    bool isTiedStart = auxNote.IsStartOfTie;
                    bool isTiedEnd = auxNote.IsEndOfTie;

                    Pitch pitch = auxNote.Pitch;

                    // In rhythmic mode slurs are ignored. A tie counts only if the neighbouring
                    // note is a same-pitch, properly tied single note, or a chord fully tied to
                    // this one; otherwise the note sounds on its own.
                    if (ScoreSettings.Active.UseRhythmicSheet)
                    {
                        pitch = rhythmicPitch;
                        isInsideSlur = false;

                        if (isTiedStart)
                        {
                            NoteIndex noteIndex = new NoteIndex(measureIndex, noteIndexInMeasure, -1);

                            NoteIndex nextNoteIndex = score.AllStaves[staffIndexInScore].IterateNoteIndex(noteIndex, 1);

                            var nextNote = score.AllStaves[staffIndexInScore].Measures[nextNoteIndex.MeasureIndex].Notes[nextNoteIndex.NoteIndexInMeasure];

                            if (note.IsChord && nextNote.IsChord)
                            {
                                if (!note.IsChordFullyTiedTo(nextNote))
                                    isTiedStart = false;
                            }
                            else
                            {
                                if (nextNote.IsRest || note.IsChord || nextNote.IsChord || (!auxNote.Pitch.Equals(nextNote.Pitch) || !nextNote.IsEndOfTie))
                                    isTiedStart = false;
                            }
                        }
                        if (isTiedEnd)
                        {
                            NoteIndex noteIndex = new NoteIndex(measureIndex, noteIndexInMeasure, -1);

                            NoteIndex prevNoteIndex = score.AllStaves[staffIndexInScore].IterateNoteIndex(noteIndex, -1);

                            var prevNote = score.AllStaves[staffIndexInScore].Measures[prevNoteIndex.MeasureIndex].Notes[prevNoteIndex.NoteIndexInMeasure];
                            if (prevNote.IsChord && note.IsChord)
                            {
                                if (!prevNote.IsChordFullyTiedTo(note))
                                    isTiedEnd = false;
                            }
                            else
                            {
                                if (prevNote.IsRest || prevNote.IsChord || note.IsChord || (!auxNote.Pitch.Equals(prevNote.Pitch) || !prevNote.IsStartOfTie))
                                    isTiedEnd = false;
                            }
                        }
                    }

                    if (scoreObj.Score.Parts[staffIndex.PartIndex].Instrument == PartInstrumentType.HumanVoice)
                    {
                        VoicePlayer voicePlayer = (VoicePlayer)partsSounds[staffIndex.PartIndex];

                        // A note that both ends and starts a tie is a middle link and plays
                        // nothing, letting the held sound run on.
                        if (!isTiedStart || !isTiedEnd)
                        {
                            if (isTiedEnd)
                            {
                                if (!isInsideSlur) voicePlayer.FinishNote(pitch, duration, voicesFadeDuration, voicesFadeOffset);
                                else voicePlayer.FinishNote(pitch, duration, voicesSlurFadeDuration, voicesSlurFadeOffset);
                            }
                            else if (isTiedStart)
                            {
                                // Duration -1 starts an open-ended note, which the matching
                                // FinishNote at the tie's end closes.
                                voicePlayer.Play(pitch, -1, 0.1f, 0.1f);
                            }
                            else
                            {
                                if (isInsideSlur)
                                {
                                    voicePlayer.Play(pitch, duration, voicesSlurFadeDuration, voicesSlurFadeOffset);
                                }
                                else
                                {
                                    if (duration > durationBelowWhichVoicesDontGap + 0.001f)
                                        voicePlayer.Play(pitch, duration, voicesFadeDuration, voicesFadeOffset);
                                    else
                                        voicePlayer.Play(pitch, duration, duration / 2f, duration / 2f);
                                }
                            }
                        }
                    }
                    else
                    {
                        MidiSoundGenerator currMidiGenerator = (MidiSoundGenerator)partsSounds[staffIndex.PartIndex];

                        int totalSemitones = ScoreSettings.Active.UseRhythmicSheet ? 48 : auxNote.Pitch.ToTotalSemitones();

                        // Same tie rules as the voice path. A tie start plays with -1 and waits
                        // for FinishNote, and a middle link is skipped.
                        if (!isTiedStart || !isTiedEnd)
                        {
                            if (isTiedEnd)
                            {
                                if (!isInsideSlur)
                                    currMidiGenerator.FinishNote(totalSemitones, duration - midiDurationOffset);
                                else
                                    currMidiGenerator.FinishNote(totalSemitones, duration - midiSlurDurationOffset);
                            }
                            else if (isTiedStart)
                                currMidiGenerator.Play(totalSemitones, -1f);
                            else
                            {
                                if (isInsideSlur)
                                {
                                    currMidiGenerator.Play(totalSemitones, duration - midiSlurDurationOffset);
                                }
                                else
                                {
                                    if (duration > (midiDontGapBelowThisDuration + 0.001f))
                                        currMidiGenerator.Play(totalSemitones, duration - midiDurationOffset);
                                    else
                                        currMidiGenerator.Play(totalSemitones, duration);
                                }
                            }
                        }
                    }

                    // Rhythmic mode sounds only the first note of a chord.
                    if (ScoreSettings.Active.UseRhythmicSheet)
                        break;
                }
            };
            // Places the stick at the note's x, centred between the top and bottom staves on the
            // measure's line.
            staffPlayerAuxiliars[i].OnChangeCurrentPlayingNote += (staffIndexInScore, measureIndex, noteIndexInMeasure, timeInMeasure) =>
            {
                StaffIndex staffIndex = score.CreateStaffIndex(staffIndexInScore);
                if (!score.Parts[staffIndex.PartIndex].IsVisible)
                    return;
                var measure = scoreObj.Score.AllStaves[staffIndexInScore].Measures[measureIndex];

                NoteObject noteObj = scoreObj[new GlobalNoteIndex(staffIndexInScore, measureIndex, noteIndexInMeasure)];

                MeasureObject measureObj = scoreObj[staffIndexInScore, measureIndex];

                int measureLineIndex = measureObj.IndexOfMeasureLine;
                float stickCenterY = (scoreObj.StaffObjects[scoreObj.StaffObjects.Count - 1].StaffBackgroundsParent.GetChild(measureLineIndex).position.y + scoreObj.StaffObjects[0].StaffBackgroundsParent.GetChild(measureLineIndex).position.y) / 2f;

                var move = new Vector2(noteObj.transform.position.x, stickCenterY);

                MovePlayingStick(move, measureObj);

            };
        }

        staffPlayerAuxiliars[0].OnContinueAfterPause += (measureIndex, startTimeInMeasure, endTimeInMeasure) =>
        {
            // Stops any notes held across the pause before the metronome restarts inside the
            // measure.
            SilenceAllInstruments();
            if (UseMetronome)
            {
                var measure = score.AllStaves[0].Measures[measureIndex];
                metronome.Play(measure.TimeSignature, measure.Bpm, startTimeInMeasure, endTimeInMeasure);
            }
        };
    }


    #endregion


    #region Animate-note
    /// <summary>
    /// Short rests scale their body's parent instead of the body. That covers rests whose length
    /// type orders below Eighth.
    /// </summary>
    void AnimatePlayedNoteObj(NoteObject noteObj)
    {
        Note note = noteObj.Note;

        Transform animatedTransform = noteObj.BodyTransform;

        if (note.IsRest && note.Length.Type < LengthType.Eighth)
            animatedTransform = animatedTransform.parent;

        // Finishing any running tween first keeps the scale from compounding when notes come
        // quickly; otherwise 1.3x would be taken from a mid-tween size.
        animatedTransform.DOComplete();

        var finalScale = animatedTransform.localScale * 1.3f;
        // Two yoyo loops grow the note to 1.3x over previewNoteDuration and shrink it back.
        animatedTransform.DOScale(finalScale, previewNoteDuration).SetLoops(2, LoopType.Yoyo);
    }
    #endregion

    /// <summary>
    /// Always shows the stick, but moves it and raises a position event only for a new position.
    /// The event is raised only during playback.
    /// </summary>
    void MovePlayingStick(Vector2 pos, MeasureObject measureObject)
    {
        if (!playingStick.gameObject.activeSelf)
            playingStick.gameObject.SetActive(true);

        if (lastPlayingStickPosition == pos) return;

        playingStick.SetPositionXY(pos.x, pos.y);

        lastPlayingStickPosition = pos;

        if (isPlaying)
            Events.Raise(new SheetPlayingPositionChangedEvent
            {
                PlayingCursor = playingStick,
                MeasureObject = measureObject,
                IsKeyboard = false
            });
    }

    /// <summary>
    /// Both markers are placed before being shown, so neither appears at a stale spot.
    /// </summary>
    void MovePlayingStickStartEnd(GlobalNoteIndex noteObjStartIndex, GlobalNoteIndex noteObjEndIndex)
    {
        playingMarkerStart.SetPosition(noteObjStartIndex, scoreObj);
        playingMarkerEnd.SetPosition(noteObjEndIndex, scoreObj);


        if (!playingMarkerStart.gameObject.activeSelf)
            playingMarkerStart.gameObject.SetActive(true);

        if (!playingMarkerEnd.gameObject.activeSelf)
            playingMarkerEnd.gameObject.SetActive(true);
    }
}
