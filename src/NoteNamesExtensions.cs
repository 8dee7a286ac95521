/*
 * Maps each NoteNames value to its display label through Language.Get, and throws for any value
 * outside the four named ones.
 */
using System;

public static class NoteNamesExtensions {
  public static string ToLocalizedName(this NoteNames noteNames) {
    switch (noteNames) {
      case NoteNames.CDEFGAB:
        return Language.Get("c-d-e-b");
      case NoteNames.CDEFGAH:
        return Language.Get("c-d-e-h");
      case NoteNames.DoReMiFaSolLaSi:
        return Language.Get("do-re-mi-si");
      case NoteNames.DoReMiFaSolLaTi:
        return Language.Get("do-re-mi-ti");
      default:
        throw new Exception("Unknown " + noteNames.GetType() + " " + noteNames);
    }
  }
}
