/*
 * A clickable block of score information whose highlight is sized from its box collider.
 */
using UnityEngine;

public class ScoreInformationObject : ClickableSheetElement
{
    [SerializeField] private BoxCollider2D boxCollider;

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        // The outline is centred vertically on the collider but kept at x 0.
        highlight.transform.localPosition = new Vector3(0, boxCollider.offset.y, 3f);
        highlight.SpriteRenderer.size = boxCollider.size;
    }
    
    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.ScoreInformation;
    }
}
