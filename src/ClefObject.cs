/*
 * Positions, scales and sizes a clef symbol and its optional octave-change mark from the clef type
 * and the sheet settings. Position sets the clef's scale and its offset from the given point;
 * PositionAndScaleOctaveChange places the mark above or below by the sign of the octave value;
 * SetRendererAndColliderSize sets the sprite size and a collider that also spans the mark when
 * there is one. All of them go through the transform field cached in Awake, so they work only
 * after Awake has run. OctaveChange is not serialized and has to be assigned before a nonzero
 * octave value is used.
 */
using System;
using UnityEngine;

public class ClefObject : ClickableSheetElement {
    [SerializeField] public SpriteRenderer Clef = null;
    [NonSerialized] public SpriteRenderer OctaveChange = null;
    /// <summary>
    /// Hides Component.transform with a cached reference that stays null until Awake.
    /// </summary>
    [NonSerialized] public new Transform transform = null;

    [SerializeField] private BoxCollider2D collider = null;

    private const float octaveChangeMargin = 0.05f;

    public BoxCollider2D Collider {
        get => collider;
    }

    private void Awake() {
        transform = base.transform;
    }

    public void Position(Vector3 position, ClefType clefType, SheetConfig sheetConfig) {
        float scale = 0;
        float yOffset = 0;

        // The scale comes from the staff height times a per-family percentage. yOffset shifts the
        // clef by note-spot steps to its line. Example: SubBass sits 3 spots above position. An
        // unknown clef throws.
        switch (clefType) {
            case ClefType.Treble: {
                scale = sheetConfig.StaffHeight * sheetConfig.TrebleClefPercentage;
                yOffset = -sheetConfig.HeightOfNoteSpots * 1;
                break;
            }
            // Three spots below position: the treble step plus two more.
            case ClefType.FrenchViolin: {
                scale = sheetConfig.StaffHeight * sheetConfig.TrebleClefPercentage;
                yOffset = -sheetConfig.HeightOfNoteSpots * 1 +
                          (sheetConfig.HeightOfNoteSpots * -2);
                break;
            }
            case ClefType.Bass: {
                scale = sheetConfig.StaffHeight * sheetConfig.BassClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * 1;
                break;
            }
            case ClefType.BaritoneF: {
                scale = sheetConfig.StaffHeight * sheetConfig.BassClefPercentage;
                yOffset = -sheetConfig.HeightOfNoteSpots * 1;
                break;
            }
            case ClefType.SubBass: {
                scale = sheetConfig.StaffHeight * sheetConfig.BassClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * 3;
                break;
            }
            // Alto leaves yOffset at 0, so it sits exactly at position.
            case ClefType.Alto: {
                scale = sheetConfig.StaffHeight * sheetConfig.AltoClefPercentage;
                break;
            }
            case ClefType.Tenor: {
                scale = sheetConfig.StaffHeight * sheetConfig.AltoClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * 2;
                break;
            }
            case ClefType.BaritoneC: {
                scale = sheetConfig.StaffHeight * sheetConfig.AltoClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * 4;
                break;
            }
            case ClefType.MezzoSoprano: {
                scale = sheetConfig.StaffHeight * sheetConfig.AltoClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * -2;
                break;
            }
            case ClefType.Soprano: {
                scale = sheetConfig.StaffHeight * sheetConfig.AltoClefPercentage;
                yOffset = sheetConfig.HeightOfNoteSpots * -4;
                break;
            }
            default:
                throw new Exception("Unknown " + typeof(ClefType) + " " + clefType);
        }

        transform.SetLocalScaleYAndKeepAspect2D(scale);
        transform.localPosition = position + new Vector3(0, yOffset);
    }

    /// <summary>
    /// The mark's y scale is OctaveChangeScale divided by the clef's own y scale. Its y is half of
    /// 1 plus its scaled height, plus the margin, times the octave value: a height of 0.5 at scale
    /// 1 with value 1 gives 0.8, and value -1 gives -0.8.
    /// </summary>
    public void PositionAndScaleOctaveChange(int octaveChangeValue, SheetConfig sheetConfig) {
        var t = OctaveChange.transform;
        t.SetLocalScaleYAndKeepAspect2D(
            sheetConfig.OctaveChangeScale / transform.localScale.y);

        var pos = Vector2.zero;
        pos.y = ((1 + OctaveChange.size.y * OctaveChange.transform.localScale.y) / 2
                 + octaveChangeMargin) * octaveChangeValue;
        t.localPosition = pos;
    }

    public void SetRendererAndColliderSize(int octaveChangeValue, SheetConfig sheetConfig, ClefType clefType) {
        float extraX;
        float extraYNoOctaveChange;
        float sizeX;
        float sizeY;
        // Each clef family gets a fixed sprite size and its own padding, applied to width and
        // height whether or not a mark is shown.
        switch (clefType) {
            case ClefType.Treble:
            case ClefType.FrenchViolin: {
                extraX = 0.1f;
                extraYNoOctaveChange = 0.1f;
                sizeX = 0.385f;
                sizeY = 1f;
                break;
            }
            case ClefType.Bass:
            case ClefType.SubBass:
            case ClefType.BaritoneF: {
                extraX = 0.2f;
                extraYNoOctaveChange = 0.2f;
                sizeX = 0.851f;
                sizeY = 1;
                break;
            }
            case ClefType.Alto:
            case ClefType.Tenor:
            case ClefType.BaritoneC:
            case ClefType.Soprano:
            case ClefType.MezzoSoprano: {
                extraX = 0.2f;
                extraYNoOctaveChange = 0.15f;
                sizeX = 0.628f;
                sizeY = 1;
                break;
            }
            default:
                throw new Exception("Unknown " + typeof(ClefType) + " " + clefType);
        }

        Clef.size = new Vector2(sizeX, sizeY);

        // With a mark, the height adds the mark's height at OctaveChangeScale over the clef's y
        // scale plus the margin; OctaveChange is read only for a nonzero value, so it may be null
        // otherwise.
        collider.size = new Vector2(Clef.size.x + extraX,
            octaveChangeValue != 0
                ? Clef.size.y + OctaveChange.size.y * sheetConfig.OctaveChangeScale / transform.localScale.y + octaveChangeMargin +
                  extraYNoOctaveChange
                : Clef.size.y + extraYNoOctaveChange);

        // Shifts the box toward the mark by half the added height. This reads the mark's current
        // local scale, which matches the height above once PositionAndScaleOctaveChange has run.
        collider.offset = new Vector2(0,
            octaveChangeValue != 0
                ? (OctaveChange.size.y * OctaveChange.transform.localScale.y + octaveChangeMargin) / 2 * octaveChangeValue
                : 0);
    }

    /// <summary>
    /// The highlight takes the inverse of the clef's scale and a size of collider times that scale,
    /// so it matches the collider; only the collider's y offset is applied.
    /// </summary>
    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig) {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        var t = transform;
        var s = t.localScale;
        s.x = 1 / s.x;
        s.y = 1 / s.y;
        highlight.transform.localScale = s;

        var clefBoxColliderSize = collider.size;
        clefBoxColliderSize.x /= s.x;
        clefBoxColliderSize.y /= s.y;
        highlight.SpriteRenderer.size = clefBoxColliderSize;
        highlight.transform.SetLocalPositionY(collider.offset.y);
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType() {
        return SheetActionsUtils.PointerHitType.SheetClef;
    }
}
