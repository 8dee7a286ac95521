/*
 * A clickable repeat-ending label made of an optional text and an optional bracket, with a box
 * collider for pointer hits. The collider follows the text horizontally, and the color setter
 * skips any part that is missing.
 */
using TMPro;
using UnityEngine;

public class RepeatEndingObject : ClickableSheetElement
{
    public Transform Text;
    public BracketObject Bracket;

    public BoxCollider2D BoxCollider;

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.SheetRepeatEnding;
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        // The highlight gets the inverse of this object's scale, and its sprite size is multiplied
        // by that scale. For example, a local scale of 2 gives a highlight scale of 0.5 and a
        // sprite twice the collider size.
        Vector3 scale = transform.localScale;
        scale.x = 1 / scale.x;
        scale.y = 1 / scale.y;
        highlight.transform.localScale = scale;

        Vector2 size = BoxCollider.size;
        size.x /= scale.x;
        size.y /= scale.y;
        highlight.SpriteRenderer.size = size;
        highlight.transform.localPosition = BoxCollider.offset;
    }

    public void SetupCollider()
    {
        if (Text != null)
        {
            // Only the x offset follows the text; the collider keeps its y offset.
            BoxCollider.offset = new Vector2(Text.localPosition.x, BoxCollider.offset.y);
        }
    }

    public void SetColor(Color textColor, Color bracketColor)
    {
        if (Text != null)
        {
            Text.GetComponent<TMP_Text>().color = textColor;
        }

        if (Bracket != null)
        {
            Bracket.SetColor(bracketColor);
        }
    }
}
