/// <summary>
/// General MIDI instrument families (eight programs each) in program order, then the app's own
/// metronome family. The names are localisation keys ("instrument-family-" + name).
/// </summary>
public enum InstrumentFamily
{
    piano,
    chromaticPercussion,
    organ,
    guitar,
    bass,
    strings,
    ensemble,
    brass,
    reed,
    pipe,
    synthLead,
    synthPad,
    synthEffects,
    ethnic,
    percussive,
    soundEffects,
    metronome,
}
