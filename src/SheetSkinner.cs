/*
 * Assigns sprites from the active SheetSprites skin to the renderers that draw notes, rests,
 * beams, decorators, clefs, tuplet numbers and the playback and keyboard cursors. Every method
 * reads SheetSprites.Instance, so SheetSprites.Load must have run first. Note and rest sprites are
 * chosen by LengthType, and the comparisons assume shorter lengths have lower enum values.
 * Renderers a method does not set keep whatever sprite they already had.
 */
using System.Collections.Generic;
using UnityEngine;

public class SheetSkinner {
  /// <summary>
  /// Used for rhythmic notes and notes without a pitch in place of the per-step color from
  /// UserSettings.
  /// </summary>
  public static readonly Color RhythmicNoteColor = new Color(68f / 255, 68f / 255, 69f / 255, 1);

  /// <summary>
  /// Traces: a Quarter note gets Body, BodyEyes, Tail and TailTopQuarter. A Half note gets BodyLong
  /// with no eyes and still gets Tail and TailTopQuarter from the block below. A Whole note gets
  /// BodyLong with its tail and tail top set to Invisible.
  /// </summary>
  public void LoadNote(Note note, SpriteRenderer body, SpriteRenderer eyes, SpriteRenderer tail, SpriteRenderer tailTop, bool isRhythmicNote) {
    if (note.Length.Type > LengthType.Quarter) { //slim body and tail
      if (isRhythmicNote || note.Pitch == null) {
        body.sprite = SheetSprites.Instance.BodyLong;
        body.color = RhythmicNoteColor;
      } else {
        body.sprite = SheetSprites.Instance.BodyLong;
        body.color = UserSettings.Active.GetActiveNoteColor(note.Pitch.Step);
      }

      // For Whole and longer, the tail block below is also skipped, so these Invisible sprites are
      // the final ones.
      if (note.Length.Type >= LengthType.Whole) { //hide tail
        tail.sprite = SheetSprites.Instance.Invisible;
        tailTop.sprite = SheetSprites.Instance.Invisible;
      }

      eyes.sprite = SheetSprites.Instance.Invisible; //no eyes
    } else { //big body
      if (isRhythmicNote || note.Pitch == null) {
        body.sprite = SheetSprites.Instance.Body;
        body.color = RhythmicNoteColor;
      } else {
        body.sprite = SheetSprites.Instance.Body;
        body.color = UserSettings.Active.GetActiveNoteColor(note.Pitch.Step);
      }

      eyes.sprite = SheetSprites.Instance.BodyEyes;
    }

    // Quarter and Half share one tail top; 64th and shorter share the 64th tail top.
    if (note.Length.Type <= LengthType.Half) { //tail
      switch (note.Length.Type) {
        case LengthType.TwoHundredFiftySixth:
        case LengthType.HundredTwentyEighth:
        case LengthType.SixtyFourth:
          tailTop.sprite = SheetSprites.Instance.TailTopSixtyFourth;
          break;
        case LengthType.ThirtySecond: tailTop.sprite = SheetSprites.Instance.TailTopThirtySecond; break;
        case LengthType.Sixteenth: tailTop.sprite = SheetSprites.Instance.TailTopSixteenth; break;
        case LengthType.Eighth: tailTop.sprite = SheetSprites.Instance.TailTopEighth; break;
        case LengthType.Quarter:
        case LengthType.Half: tailTop.sprite = SheetSprites.Instance.TailTopQuarter; break;
        // Logs instead of throwing, which leaves tailTop unchanged while tail is still set below.
        default: Debug.LogError("Tried to load tail top for length type " + note.Length.Type); break;
      }
      tail.sprite = SheetSprites.Instance.Tail;
    }
  }

  /// <summary>
  /// All lengths from Eighth down use the same quaver-bottom body. If tops is non-null, every
  /// renderer in it gets the quaver-top sprite whatever lengthType is, so the caller decides how
  /// many tops to pass.
  /// </summary>
  public void LoadRest(SpriteRenderer body, List<SpriteRenderer> tops, LengthType lengthType) {
    switch (lengthType) {
      case LengthType.Whole: body.sprite = SheetSprites.Instance.RestWhole; break;
      case LengthType.Half: body.sprite = SheetSprites.Instance.RestHalf; break;
      case LengthType.Quarter: body.sprite = SheetSprites.Instance.RestQuarter; break;
      case LengthType.TwoHundredFiftySixth:
      case LengthType.HundredTwentyEighth:
      case LengthType.SixtyFourth:
      case LengthType.ThirtySecond:
      case LengthType.Sixteenth:
      case LengthType.Eighth: body.sprite = SheetSprites.Instance.RestQuaverBottom; break;
      default: Debug.LogError(string.Format("Tried to load rest of unsupported LengthType {0}.", lengthType), body); break;
    }

    if (tops != null) {
      LoadQuaverTops(tops);
    }
  }

  public void LoadQuaverTops(List<SpriteRenderer> tops) {
    foreach (SpriteRenderer quaverTop in tops) {
      quaverTop.sprite = SheetSprites.Instance.RestQuaverTop;
    }
  }

  public void LoadBeam(SpriteRenderer union, SpriteRenderer left, SpriteRenderer right) {
    union.sprite = SheetSprites.Instance.Beam;
    left.sprite = SheetSprites.Instance.BeamLeft;
    right.sprite = SheetSprites.Instance.BeamRight;
  }

  public void LoadDot(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Dot;
  }

  public void LoadSharp(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Sharp;
  }

  public void LoadFlat(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Flat;
  }

  public void LoadNatural(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Natural;
  }

  public void LoadTie(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Tie;
  }

  public void LoadSlur(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.Slur;
  }

  /// <summary>
  /// Several clef types share a sprite, for example Soprano, Tenor and MezzoSoprano all draw the
  /// alto clef. A type not listed leaves the sprite unchanged without logging.
  /// </summary>
  public void LoadClef(SpriteRenderer renderer, ClefType clefType) {
    switch (clefType) {
      case ClefType.Treble:
      case ClefType.FrenchViolin: renderer.sprite = SheetSprites.Instance.TrebleClef; break;
      case ClefType.Bass:
      case ClefType.BaritoneF:
      case ClefType.SubBass: renderer.sprite = SheetSprites.Instance.BassClef; break;
      case ClefType.Soprano:
      case ClefType.Alto:
      case ClefType.Tenor:
      case ClefType.BaritoneC:
      case ClefType.MezzoSoprano: renderer.sprite = SheetSprites.Instance.AltoClef; break;
    }
  }

  public void LoadOctaveChange(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.OctaveChange;
  }

  public void LoadPlayingStick(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.PlayingCursor;
    renderer.color = new Color32(35, 156, 214, 255);
  }

  public void LoadPlayingStickStart(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.PlayingSectionStart;
  }

  public void LoadPlayingStickEnd(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.PlayingSectionEnd;
  }

  public void LoadCursor(SpriteRenderer renderer) {
    renderer.sprite = SheetSprites.Instance.KeyboardCursor;
    renderer.color = new Color32(171, 25, 23, 255);
  }

  /// <summary>
  /// Only 2 through 9 have sprites; any other number leaves the renderer unchanged without logging.
  /// </summary>
  public void LoadTuplet(SpriteRenderer renderer, int number) {
    switch (number) {
      case 2: renderer.sprite = SheetSprites.Instance.Number2; break;
      case 3: renderer.sprite = SheetSprites.Instance.Number3; break;
      case 4: renderer.sprite = SheetSprites.Instance.Number4; break;
      case 5: renderer.sprite = SheetSprites.Instance.Number5; break;
      case 6: renderer.sprite = SheetSprites.Instance.Number6; break;
      case 7: renderer.sprite = SheetSprites.Instance.Number7; break;
      case 8: renderer.sprite = SheetSprites.Instance.Number8; break;
      case 9: renderer.sprite = SheetSprites.Instance.Number9; break;
    }
  }
}
