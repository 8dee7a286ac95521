/*
 * Holds one skin's sprites as a component on a prefab loaded from Resources, and exposes the
 * active skin through the static Instance. Load caches each skin's component by SheetSkinType, so
 * switching back to a skin reuses it without loading again. Unload only clears Instance and keeps
 * the cache, so a later Load of the same type is served from the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class SheetSprites : MonoBehaviour {
  static Dictionary<SheetSkinType, SheetSprites> sheetSpritesInstances = new Dictionary<SheetSkinType, SheetSprites>();
  public static SheetSprites Instance;

  static SheetSkinType loadedSkinType;
  public static SheetSkinType LoadedSkinType => loadedSkinType;

  public static void Load(SheetSkinType skinType) {
    // loadedSkinType starts at Large, the enum's default; the Instance check stops a first
    // Load(Large) from returning before anything is loaded.
    if (loadedSkinType == skinType && Instance != null) {
      return;
    }

    bool hasInstance = sheetSpritesInstances.TryGetValue(skinType, out Instance);
    if (!hasInstance) {
      // The path is built from the enum name, for example "Sheet/Sheet Sprites Medium".
      Instance = Resources.Load<GameObject>("Sheet/Sheet Sprites " + skinType).GetComponent<SheetSprites>();
      sheetSpritesInstances[skinType] = Instance;
    }
    loadedSkinType = skinType;
  }

  public static void Unload() {
    Instance = null;
  }

  public Sprite Beam;
  public Sprite BeamLeft;
  public Sprite BeamRight;
  public Sprite Body;
  public Sprite BodyLong;
  public Sprite BodyEyes;
  public Sprite Dot;
  public Sprite Sharp;
  public Sprite Flat;
  public Sprite Natural;
  public Sprite Tie;
  public Sprite Slur;
  public Sprite Tail;
  public Sprite TailTopEighth;
  public Sprite TailTopQuarter;
  public Sprite TailTopSixteenth;
  public Sprite TailTopSixtyFourth;
  public Sprite TailTopThirtySecond;
  public Sprite Number2;
  public Sprite Number3;
  public Sprite Number4;
  public Sprite Number5;
  public Sprite Number6;
  public Sprite Number7;
  public Sprite Number8;
  public Sprite Number9;
  public Sprite RestQuaverTop;
  public Sprite RestQuaverBottom;
  public Sprite RestQuarter;
  public Sprite RestHalf;
  public Sprite RestWhole;
  public Sprite TrebleClef;
  public Sprite BassClef;
  public Sprite AltoClef;
  public Sprite OctaveChange;
  public Sprite PlayingCursor;
  public Sprite PlayingSectionStart;
  public Sprite PlayingSectionEnd;
  public Sprite KeyboardCursor;
  public Sprite Invisible;
  public Color SeparatorsColor;
}
