/*
 * Sorts each PartInstrumentType value into an InstrumentFamily with one switch and builds two
 * checks on top of it. IsSecondaryInstrument asks ToInstrumentFamily for the family and tests it
 * against five families, while IsForbiddenInstrument tests the instrument value directly. Values
 * that no case names fall back to the piano family, so they count as neither secondary nor
 * forbidden.
 */
using Instrument = PartInstrumentType;
public static class InstrumentExtensions
{
    /// <summary>
    /// Groups of case labels fall through to one shared return per family. C# rejects duplicate
    /// case values, so each named instrument belongs to exactly one family and the order of the
    /// groups does not change the result.
    /// </summary>
    public static InstrumentFamily ToInstrumentFamily(this Instrument instrument)
    {
        switch (instrument)
        {
		    // The metronome and the kick drum form their own family instead of joining the
		    // percussive group further down.
		    case Instrument.metronome:
		    case Instrument.kick_drum:
		        return InstrumentFamily.metronome;

		    case Instrument.acoustic_grand_piano:
		    case Instrument.bright_acoustic_piano:
		    case Instrument.electric_grand_piano:
		    case Instrument.honky_tonk_piano:
		    case Instrument.electric_piano_1:
		    case Instrument.electric_piano_2:
		    case Instrument.harpsichord:
		    case Instrument.clavinet:
		        return InstrumentFamily.piano;

		    case Instrument.celesta:
		    case Instrument.glockenspiel:
		    case Instrument.music_box:
		    case Instrument.vibraphone:
		    case Instrument.marimba:
		    case Instrument.xylophone:
		    case Instrument.tubular_bells:
		    case Instrument.dulcimer:
		        return InstrumentFamily.chromaticPercussion;

		    case Instrument.drawbar_organ:
		    case Instrument.percussive_organ:
		    case Instrument.rock_organ:
		    case Instrument.church_organ:
		    case Instrument.reed_organ:
		    case Instrument.accordion:
		    case Instrument.harmonica:
		    case Instrument.tango_accordion:
		        return InstrumentFamily.organ;

		    case Instrument.acoustic_guitar_nylon:
		    case Instrument.acoustic_guitar_steel:
		    case Instrument.electric_guitar_jazz:
		    case Instrument.electric_guitar_clean:
		    case Instrument.electric_guitar_muted:
		    case Instrument.overdriven_guitar:
		    case Instrument.distortion_guitar:
		    case Instrument.guitar_harmonics:
		        return InstrumentFamily.guitar;

		    case Instrument.acoustic_bass:
		    case Instrument.electric_bass_finger:
		    case Instrument.electric_bass_pick:
		    case Instrument.fretless_bass:
		    case Instrument.slap_bass_1:
		    case Instrument.slap_bass_2:
		    case Instrument.synth_bass_1:
		    case Instrument.synth_bass_2:
		        return InstrumentFamily.bass;

		    case Instrument.violin:
		    case Instrument.viola:
		    case Instrument.cello:
		    case Instrument.contrabass:
		    case Instrument.tremolo_strings:
		    case Instrument.pizzicato_strings:
		    case Instrument.orchestral_harp:
		    // Timpani is returned as strings here, not as percussive, so IsSecondaryInstrument
		    // reports it as not secondary.
		    case Instrument.timpani:
		        return InstrumentFamily.strings;

		    case Instrument.string_ensemble_1:
		    case Instrument.string_ensemble_2:
		    case Instrument.synth_strings_1:
		    case Instrument.synth_strings_2:
		    case Instrument.choir_aahs:
		    case Instrument.voice_oohs:
		    case Instrument.synth_voice:
		    case Instrument.orchestra_hit:
		        return InstrumentFamily.ensemble;

		    case Instrument.trumpet:
		    case Instrument.trombone:
		    case Instrument.tuba:
		    case Instrument.muted_trumpet:
		    case Instrument.french_horn:
		    case Instrument.brass_section:
		    case Instrument.synth_brass_1:
		    case Instrument.synth_brass_2:
		        return InstrumentFamily.brass;

		    case Instrument.soprano_sax:
		    case Instrument.alto_sax:
		    case Instrument.tenor_sax:
		    case Instrument.baritone_sax:
		    case Instrument.oboe:
		    case Instrument.english_horn:
		    case Instrument.bassoon:
		    case Instrument.clarinet:
		        return InstrumentFamily.reed;

		    case Instrument.piccolo:
		    case Instrument.flute:
		    case Instrument.recorder:
		    case Instrument.pan_flute:
		    case Instrument.blown_bottle:
		    case Instrument.shakuhachi:
		    case Instrument.whistle:
		    case Instrument.ocarina:
		        return InstrumentFamily.pipe;

		    case Instrument.lead_1_square:
		    case Instrument.lead_2_sawtooth:
		    case Instrument.lead_3_calliope:
		    case Instrument.lead_4_chiff:
		    case Instrument.lead_5_charang:
		    case Instrument.lead_6_voice:
		    case Instrument.lead_7_fifths:
		    case Instrument.lead_8_bass_and_lead:
		        return InstrumentFamily.synthLead;

		    case Instrument.pad_1_new_age:
		    case Instrument.pad_2_warm:
		    case Instrument.pad_3_polysynth:
		    case Instrument.pad_4_choir:
		    case Instrument.pad_5_bowed:
		    case Instrument.pad_6_metallic:
		    case Instrument.pad_7_halo:
		    case Instrument.pad_8_sweep:
		        return InstrumentFamily.synthPad;

		    case Instrument.fx_1_rain:
		    case Instrument.fx_2_soundtrack:
		    case Instrument.fx_3_crystal:
		    case Instrument.fx_4_atmosphere:
		    case Instrument.fx_5_brightness:
		    case Instrument.fx_6_goblins:
		    case Instrument.fx_7_echoes:
		    case Instrument.fx_8_sci_fi:
		        return InstrumentFamily.synthEffects;

		    case Instrument.sitar:
		    case Instrument.banjo:
		    case Instrument.shamisen:
		    case Instrument.koto:
		    case Instrument.kalimba:
		    case Instrument.bagpipe:
		    case Instrument.fiddle:
		    case Instrument.shanai:
		        return InstrumentFamily.ethnic;

		    // These eight give percussive, one of the families that IsSecondaryInstrument treats
		    // as secondary.
		    case Instrument.tinkle_bell:
		    case Instrument.agogo:
		    case Instrument.steel_drums:
		    case Instrument.woodblock:
		    case Instrument.taiko_drum:
		    case Instrument.melodic_tom:
		    case Instrument.synth_drum:
		    case Instrument.reverse_cymbal:
		        return InstrumentFamily.percussive;

		    case Instrument.guitar_fret_noise:
		    case Instrument.breath_noise:
		    case Instrument.seashore:
		    case Instrument.bird_tweet:
		    case Instrument.telephone_ring:
		    case Instrument.helicopter:
		    case Instrument.applause:
		    case Instrument.gunshot:
		        return InstrumentFamily.soundEffects;
		}
       
		// Reached by any value without a case, such as an integer cast to the enum or a member
		// with no case label. Such values are reported as piano rather than causing an error.
		return InstrumentFamily.piano;
	}
    

    /// <summary>
    /// Derives the answer from the family, not from the instrument itself. For example, pad_2_warm
    /// maps to synthPad and returns true, while violin maps to strings and returns false.
    /// </summary>
    public static bool IsSecondaryInstrument(this Instrument instrument)
    {
        var family = instrument.ToInstrumentFamily();
        // Only these five families count as secondary. Unmapped values come back as piano and so
        // are never secondary.
        if (family == InstrumentFamily.synthLead
            || family == InstrumentFamily.synthPad
            || family == InstrumentFamily.synthEffects
            || family == InstrumentFamily.percussive
            || family == InstrumentFamily.soundEffects)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Only gunshot is forbidden, and every other value, including unmapped ones, returns false.
    /// The family is not consulted, so other soundEffects members such as helicopter stay allowed.
    /// </summary>
    public static bool IsForbiddenInstrument(this Instrument instrument)
    {
        if (instrument == Instrument.gunshot)
        {
            return true;
        }

        return false;
    }
}
