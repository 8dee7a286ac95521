/// <summary>
/// Note naming styles; UserSettings uses the chosen one to pick which table builds the localization
/// keys for note names.
/// </summary>
public enum NoteNames {
  CDEFGAB,
  CDEFGAH,
  DoReMiFaSolLaSi,
  DoReMiFaSolLaTi
}
