/*
 * Places a tuplet number with optional left and right brackets above or below a range of notes,
 * and sizes a collider around them. PositionTuplet finds a centre between the first and last notes
 * and sets it at the farthest note's height or at the given farthest point. It then lays out the
 * brackets on either side of the number. Finally it stores the position relative to the first note
 * and sets the collider width from the outermost bracket ends. SetNumber must be called before
 * Skin, because Skin loads the sprite for the stored number.
 */
using System.Collections.Generic;
using UnityEngine;

public class TupletObject : ClickableSheetElement
{
    public Transform Number;
    public BracketObject LeftBracket;
    public BracketObject RightBracket;

    [SerializeField] private BoxCollider2D boxCollider;
    
    private const float BRACKET_HEIGHT = 5f;
    
    private const float TUPLET_POSITION_ADD_X = 0.35f;
    private const float TUPLET_POSITION_ADD_Y = 5f;
    private const float TUPLET_POSITION_ADD_Y_WHEN_INVERTED = 2f;

    private int number;

    public void SetNumber(int number) => this.number = number;

    public void PositionTuplet(List<NoteObject> noteObjects, IndexRange range, NoteObject farthestNote, bool isPlacedAbove, float? farthestPoint = null)
    {
        NoteObject firstNoteInTuplet = noteObjects[range.First];

        Transform firstNote = firstNoteInTuplet.transform;
        Transform lastNote = noteObjects[range.Last].transform;
        Vector3 noteScale = farthestNote.transform.localScale;

        // The smaller vertical gap of 2 is used when the farthest note is inverted or an explicit
        // farthest point is given; otherwise the gap is 5.
        float verticalOffset = farthestNote.IsInverted || farthestPoint != null ? TUPLET_POSITION_ADD_Y_WHEN_INVERTED : TUPLET_POSITION_ADD_Y;

        float sign = isPlacedAbove ? 1 : -1;
        // The offsets are scaled by the farthest note's scale and flip sign when the tuplet is
        // placed below. For example, with a note scale of 0.5 above the notes, the offsets are
        // 0.175 in x and 2.5 in y.
        float centerOffsetX = sign * TUPLET_POSITION_ADD_X * noteScale.x;
        float centerOffsetY = sign * verticalOffset * noteScale.y;

        Vector3 center = new Vector3(
            centerOffsetX + (firstNote.localPosition.x + lastNote.localPosition.x) / 2,
            centerOffsetY + (farthestPoint ?? farthestNote.transform.localPosition.y),
            firstNote.localPosition.z);

        // These are the number's own bounds; when a bracket exists, its outer end replaces the
        // matching bound.
        float xMin = Number.localPosition.x / 2 - Number.localScale.x / 2;
        float xMax = Number.localPosition.x / 2 + Number.localScale.x / 2;

        if (LeftBracket != null || RightBracket != null)
        {
            const float bracketBaseHeight = BRACKET_HEIGHT * 2;
            // The height and width are divided by the note scale, so the brackets are sized in
            // unscaled units. Each bracket spans from the centre to the last note, measured in
            // those units.
            float bracketHeight = bracketBaseHeight / noteScale.y;
            float bracketWidth = (lastNote.localPosition.x - center.x) / noteScale.x;

            if (LeftBracket != null)
            {
                // The left bracket's centre is half a bracket width plus half the number's width
                // to the left of the number, so its inner end touches the number's edge. The right
                // bracket mirrors this.
                Vector3 bracketPos = new Vector3(
                    -bracketWidth / 2 - Number.localScale.x / 2,
                    0f,
                    0f);

                // The line thickness is one hundredth of the note's x scale.
                PositionBracket(LeftBracket, bracketPos, bracketWidth, bracketHeight, noteScale.x / 100, isPlacedAbove);

                xMin = bracketPos.x - bracketWidth / 2;
            }

            if (RightBracket != null)
            {
                Vector3 bracketPos = new Vector3(
                    bracketWidth / 2 + Number.localScale.x / 2,
                    0f,
                    0f);
                PositionBracket(RightBracket, bracketPos, bracketWidth, bracketHeight, noteScale.x / 100, isPlacedAbove);

                xMax = bracketPos.x + bracketWidth / 2;
            }
        }
        
        // The position is taken relative to the first note and divided by that note's x scale.
        transform.localPosition = (center - firstNote.localPosition) / firstNoteInTuplet.transform.localScale.x;
        SetupCollider(xMin, xMax);
    }

    private void PositionBracket(BracketObject bracket, Vector3 bracketPos, float width, float height,
        float thickness, bool isPlacedAbove)
    {
        Transform t = bracket.transform;
        
        // Position is called without a rotation, so the bracket's z rotation is reset to 0 each
        // time.
        bracket.Position(bracketPos, width, height, thickness);

        // A positive y scale is kept when the tuplet is above the notes. Below the notes the y
        // scale is made negative, which mirrors the end lines so they point upward towards the
        // notes. The sign check prevents a second call from flipping the bracket back.
        if (isPlacedAbove)
        {
            if (t.localScale.y < 0f)
            {
                t.SetLocalScaleY(-t.localScale.y);
            }
        }
        else
        {
            if (t.localScale.y > 0f)
            {
                t.SetLocalScaleY(-t.localScale.y);
            }
        }
    }

    private void SetupCollider(float xMin, float xMax)
    {
        // The height comes from the number alone, with 0.15 padding above and below. The given x
        // bounds get 0.7 padding on each side.
        float yMin = Number.localPosition.y - Number.localScale.y / 2;
        float yMax = Number.localPosition.y + Number.localScale.y / 2;

        const float extraPadding = 0.15f;
        yMin -= extraPadding;
        yMax += extraPadding;
        
        const float extraHorizontalPadding = 0.7f;
        xMin -= extraHorizontalPadding;
        xMax += extraHorizontalPadding;

        Vector2 size = new Vector2(xMax - xMin, yMax - yMin);

        // Only the size is set; the collider keeps its existing offset.
        boxCollider.size = size;
    }

    public void Skin(SheetSkinner skinner)
    {
        skinner.LoadTuplet(Number.GetComponent<SpriteRenderer>(), number);
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        // The highlight scale cancels the configured note scale, and the sprite size is enlarged
        // by the same factor, so the outline covers the collider.
        Vector2 scale = new Vector2(1f / sheetConfig.NoteScale, 1f / sheetConfig.NoteScale);
        highlight.transform.localScale = scale;

        Vector2 size = boxCollider.size;
        size.x /= scale.x;
        size.y /= scale.y;
        highlight.SpriteRenderer.size = size;
        highlight.transform.localPosition = boxCollider.offset;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.Tuplet;
    }
}
