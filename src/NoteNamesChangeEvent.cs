/// <summary>
/// Event raised on every UserSettings.NoteNames assignment, carrying the new value.
/// </summary>
public class NoteNamesChangeEvent {
  public NoteNames NoteNames;
}
