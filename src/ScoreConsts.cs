/*
 * Holds shared score colors: three are parsed from RGBA hex strings in the static constructor, and
 * two are taken directly from Unity's built-in red and black.
 */
using UnityEngine;

public static class ScoreConsts {
  const string SELECTION_COLOR_STRING = "#FFD040FF";
  const string HIGHLIGHT_COLOR_STRING = "#0085EEFF";
  const string TEXT_BLACK_COLOR_STRING = "#232323FF";

  public static readonly Color SELECTION_COLOR;
  public static readonly Color HIGHLIGHT_COLOR;
  public static readonly Color TEXT_BLACK_COLOR;
  public static readonly Color RED_COLOR = Color.red;
  public static readonly Color BLACK_COLOR = Color.black;

  /// <summary>
  /// Runs once before any member is first used, so the parsed colors are set whenever they are
  /// read.
  /// </summary>
  static ScoreConsts() {
    ColorUtility.TryParseHtmlString(SELECTION_COLOR_STRING, out SELECTION_COLOR);
    ColorUtility.TryParseHtmlString(HIGHLIGHT_COLOR_STRING, out HIGHLIGHT_COLOR);
    ColorUtility.TryParseHtmlString(TEXT_BLACK_COLOR_STRING, out TEXT_BLACK_COLOR);
  }
}
