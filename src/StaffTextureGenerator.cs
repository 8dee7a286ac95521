/*
 * Builds a one-pixel-wide texture of staff lines and spaces and wraps it in a sprite at one pixel
 * per unit, so stretching it horizontally draws a full staff. Rows are written upward from y=0
 * with a shared cursor: a fading-in pad, StaffNumOfLinesAbove pairs of secondary line and space,
 * the main lines separated by spaces, StaffNumOfLinesBelow pairs of space and secondary line, then
 * a fading-out pad.
 */
using UnityEngine;

public enum MeasureBarType : int { Simple = 0, RepeatStart = 1, RepeatEnd = 2, ScoreEnd = 3}

public class StaffTextureGenerator : MonoBehaviour {
  public static Sprite GenerateSprite(SheetConfig sheetConfig, bool isRhythmicSheet = false) {
    Texture2D tex = Generate(sheetConfig, isRhythmicSheet);

    int texHeight = sheetConfig.StaffHeightInPixels;
    return Sprite.Create(tex, new Rect(0, 0, 1, texHeight), new Vector2(0.5f, 0.5f), 1);
  }

  public static Texture2D Generate(SheetConfig sheetConfig, bool isRhythmicSheet) {
    Texture2D tex = new Texture2D(1, sheetConfig.StaffHeightInPixels, TextureFormat.ARGB32, false);
    int linesDrawn = 0;

    setPixelsFade(tex, ref linesDrawn, sheetConfig.StaffSpacePadHeightInPixels, sheetConfig.StaffSpacePadColor, false);
    for (int i = 0; i < sheetConfig.StaffNumOfLinesAbove; i++) {
      setPixels(tex, ref linesDrawn, sheetConfig.StaffLineHeightInPixels, sheetConfig.StaffSecondaryLineColor);
      setPixels(tex, ref linesDrawn, sheetConfig.StaffSpaceHeightInPixels, sheetConfig.StaffSpaceColor);
    }
    // On a rhythmic sheet only the line where i == 2 gets the line color, and the final main line
    // below gets the space color. With five main lines, only the third one shows.
    for (int i = 0; i < sheetConfig.StaffNumOfMainLines - 1; i++) {
      Color lineColor;
      if (isRhythmicSheet) {
        lineColor = i == 2 ? sheetConfig.StaffLineColor : sheetConfig.StaffSpaceColor;
      } else {
        lineColor = sheetConfig.StaffLineColor;
      }

      setPixels(tex, ref linesDrawn, sheetConfig.StaffLineHeightInPixels, lineColor);
      setPixels(tex, ref linesDrawn, sheetConfig.StaffSpaceHeightInPixels, sheetConfig.StaffSpaceColor);
    }
    setPixels(tex, ref linesDrawn, sheetConfig.StaffLineHeightInPixels, isRhythmicSheet ? sheetConfig.StaffSpaceColor : sheetConfig.StaffLineColor);
    for (int i = 0; i < sheetConfig.StaffNumOfLinesBelow; i++) {
      setPixels(tex, ref linesDrawn, sheetConfig.StaffSpaceHeightInPixels, sheetConfig.StaffSpaceColor);
      setPixels(tex, ref linesDrawn, sheetConfig.StaffLineHeightInPixels, sheetConfig.StaffSecondaryLineColor);
    }
    setPixelsFade(tex, ref linesDrawn, sheetConfig.StaffSpacePadHeightInPixels, sheetConfig.StaffSpacePadColor, true);

    tex.Apply();
    return tex;
  }

  /// <summary>
  /// Advances the caller's row cursor by count, so consecutive calls stack their rows without gaps.
  /// </summary>
  static void setPixels(Texture2D tex, ref int i, int count, Color color) {
    int max = i + count;
    while (i < max) {
      tex.SetPixel(0, i, color);
      i++;
    }
  }

  /// <summary>
  /// Steps alpha linearly over count rows. With alpha 1 and count 4, fade-in writes 0.25, 0.5,
  /// 0.75, 1 and fade-out writes 0.75, 0.5, 0.25, 0.
  /// </summary>
  static void setPixelsFade(Texture2D tex, ref int i, int count, Color color, bool fadeOut) {
    float alphaAddition;
    if (fadeOut) {
      alphaAddition = -color.a / count;
    } else {
      alphaAddition = color.a / count;
      color.a = 0; //start at zero
    }

    int max = i + count;
    while (i < max) {
      color.a += alphaAddition;
      tex.SetPixel(0, i, color);
      i++;
    }
  }
}
