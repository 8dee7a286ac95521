/// <summary>
/// A part's sound: a MidiSoundGenerator or a VoicePlayer. SheetPlayer keeps one per part and casts
/// it to its class.
/// </summary>
public interface ISoundPlayer {
}
