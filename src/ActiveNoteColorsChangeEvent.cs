/// <summary>
/// Event raised when the note colors in use change; only the UserSettings preset setter fills in
/// its preset.
/// </summary>
public class ActiveNoteColorsChangeEvent {
  public NoteColorsPreset NoteColorsPreset;
}
