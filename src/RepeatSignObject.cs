/*
 * Builds a repeat sign from two dots, a thin bar and a thick bar, laid out from SheetConfig. For
 * an End sign every x offset is mirrored. Setup stores the type before laying the parts out, since
 * the layout reads it. The sign also sizes its own collider to cover the whole sign.
 * CreateHighlight clones the sign into a highlighted, non-clickable copy that is placed next to
 * the original.
 */
using System;
using UnityEngine;

public class RepeatSignObject : ClickableSheetElement
{
    [SerializeField] public Transform UpperDot;
    [SerializeField] public Transform LowerDot;
    [SerializeField] public Transform ThinVerticalBar;
    [SerializeField] public Transform ThickVerticalBar;
    [SerializeField] private BoxCollider2D collider;

    [System.NonSerialized] public RepeatSignType RepeatSignType;

    public void Setup(SheetConfig sheetConfig, RepeatSignType repeatSignType)
    {
        RepeatSignType = repeatSignType;
        PositionRepeatSignObjects(sheetConfig);
    }

    /// <summary>
    /// The clone is created without a parent, so its scale is first multiplied by the score's
    /// scale. SetParent with one argument then keeps its world placement when it is moved under the
    /// original's parent.
    /// </summary>
    public RepeatSignObject CreateHighlight(ScoreObject scoreObject, RepeatSignType repeatSignType)
    {
        RepeatSignObject repeatSignObject = Instantiate(this, transform.position, Quaternion.identity);
        repeatSignObject.transform.localScale = Vector3.Scale(repeatSignObject.transform.localScale, scoreObject.transform.localScale);
        repeatSignObject.RepeatSignType = repeatSignType;

        Color color = ScoreConsts.HIGHLIGHT_COLOR;
        Material highlightMaterial = Resources.Load<Material>("Materials/General Highlight");

        SpriteRenderer upperDot = repeatSignObject.UpperDot.GetComponent<SpriteRenderer>();
        SpriteRenderer lowerDot = repeatSignObject.LowerDot.GetComponent<SpriteRenderer>();
        SpriteRenderer thinVerticalBar = repeatSignObject.ThinVerticalBar.GetComponent<SpriteRenderer>();
        SpriteRenderer thickVerticalBar = repeatSignObject.ThickVerticalBar.GetComponent<SpriteRenderer>();
        
        // Only the dots get the highlight material; the bars get the highlight color alone.
        upperDot.material = highlightMaterial;
        upperDot.color = color;
        
        lowerDot.material = highlightMaterial;
        lowerDot.color = color;
        
        thinVerticalBar.color = color;
        thickVerticalBar.color = color;
        repeatSignObject.transform.SetParent(transform.parent);
        // With its collider disabled, the copy takes no pointer hits away from the original.
        repeatSignObject.collider.enabled = false;

        return repeatSignObject;
    }

    private void PositionRepeatSignObjects(SheetConfig sheetConfig)
    {
        // The dots sit past both the thin-bar offset and the dot offset, so they lie outside the
        // thick bar. The thick bar sits at the thin-bar offset from the origin.
        float xOffset = sheetConfig.ThinVerticalBarXOffset + sheetConfig.RepeatDotXOffset;
        float xOffsetVertical = sheetConfig.ThinVerticalBarXOffset;
        float xOffsetVertical2 = sheetConfig.RepeatDotXOffset;
        float extraWidth = 5f;
        float extraHeight = 20f;

        // An End sign mirrors all three offsets, which puts the dots and the offset bar on the
        // left of the bar at the origin.
        if (RepeatSignType == RepeatSignType.End)
        {
            xOffset = -xOffset;
            xOffsetVertical = -xOffsetVertical;
            xOffsetVertical2 = -xOffsetVertical2;
        }

        // The collider covers the combined widths plus 5, and the staff line height plus 20. It is
        // centred at the mirrored dot offset, so it shifts to the same side as the dots.
        collider.size = new Vector2(sheetConfig.ThinVerticalBarXScale + sheetConfig.ThickVerticalBarXScale + sheetConfig.RepeatDotScale + extraWidth, sheetConfig.HeightOfLinesSection + extraHeight);
        collider.offset = new Vector2(xOffsetVertical2, 0);
        
        UpperDot.SetLocalScaleXAndKeepAspect2D(sheetConfig.RepeatDotScale);
        UpperDot.localPosition = new Vector3(xOffset, sheetConfig.RepeatDotYOffset, 0f);

        LowerDot.SetLocalScaleXAndKeepAspect2D(sheetConfig.RepeatDotScale);
        LowerDot.localPosition = new Vector3(xOffset, -sheetConfig.RepeatDotYOffset, 0f);

        ThinVerticalBar.localScale = new Vector3(sheetConfig.ThickVerticalBarXScale, sheetConfig.HeightOfLinesSection, 1);
        ThinVerticalBar.localPosition = new Vector3(0, 0, 0);
        
        ThickVerticalBar.localScale = new Vector3(sheetConfig.ThinVerticalBarXScale, sheetConfig.HeightOfLinesSection, 1);
        ThickVerticalBar.localPosition = new Vector3(xOffsetVertical, 0, 0);
    }


    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        // The outline is centred on the collider horizontally and takes its size directly, with no
        // scale correction.
        highlight.transform.localPosition = new Vector3(collider.offset.x,0f,3f);
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        highlight.SpriteRenderer.size = collider.size;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.SheetRepeatSign;
    }
}
