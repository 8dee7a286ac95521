/*
 * Shows a time signature as two TextMeshPro numbers, upper and lower. Setup writes the numbers,
 * and Position scales and places them and then starts a coroutine that sizes the collider from the
 * rendered text bounds. The collider in turn gives the soft highlight its size and position.
 * Position must run on an active object, because Unity cannot start a coroutine on an inactive
 * one.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TimeSignatureObject : ClickableSheetElement
{
    [SerializeField] private TextMeshPro upper = null;

    [SerializeField] private TextMeshPro lower = null;

    [SerializeField] private BoxCollider2D boxCollider;

    public string Upper
    {
        get { return upper.text; }
    }

    public string Lower
    {
        get { return lower.text; }
    }

    public BoxCollider2D Collider
    {
        get { return boxCollider; }
    }

    /// <summary>
    /// The arguments are written as text unchanged, so any int is accepted, including zero or
    /// negative values.
    /// </summary>
    public void Setup(int nBeats, int beat)
    {
        upper.text = nBeats.ToString();
        lower.text = beat.ToString();
    }

    public void Position(Vector3 position, SheetConfig sheetConfig)
    {
        Vector3 scale = new Vector3(sheetConfig.TimeSignatureTextScale, sheetConfig.TimeSignatureTextScale, 1f);
        upper.transform.localScale = scale;
        lower.transform.localScale = scale;

        upper.transform.localPosition = new Vector3(0f, sheetConfig.TimeSignatureUpperOffset, 1f);
        lower.transform.localPosition = new Vector3(0f, sheetConfig.TimeSignatureLowerOffset, 1f);

        transform.localPosition = position;

        StartCoroutine(SetupCollider());
    }

    private IEnumerator SetupCollider()
    {
        // The coroutine waits two frames before reading the text bounds, so the bounds are read
        // after the text set in Setup and Position has been updated.
        yield return null;
        yield return null;

        Vector2 minUpper = upper.bounds.min;
        Vector2 maxUpper = upper.bounds.max;
            
        Vector2 minLower = lower.bounds.min;
        Vector2 maxLower = lower.bounds.max;

        Vector2 offUpper = upper.transform.localPosition;
        Vector2 offLower = lower.transform.localPosition;

        float xMin, xMax;
        // Horizontally, the collider spans from the leftmost edge to the rightmost edge of the two
        // texts. Vertically, it spans from the bottom of the lower text to the top of the upper
        // text.
        if (minUpper.x <= minLower.x)
        {
            xMin = minUpper.x + offUpper.x;
        }
        else
        {
            xMin = minLower.x + offLower.x;
        }
        
        if (maxUpper.x >= maxLower.x)
        {
            xMax = maxUpper.x + offUpper.x;
        }
        else
        {
            xMax = maxLower.x + offLower.x;
        }
        
        float yMin = minLower.y + offLower.y;
        float yMax = maxUpper.y + offUpper.y;
        
        Vector2 size = new Vector2(xMax - xMin, yMax - yMin);
        // The offset is a quarter of the width before the cap. For example, a width of 120 gives
        // an offset of 30, and the width is then capped at 95.
        Vector2 offset = new Vector2(size.x / 4, 0);

        const float cutOff = 95;
        if (size.x > cutOff)
        {
            size.x = cutOff;
        }
        
        boxCollider.size = size;
        boxCollider.offset = offset;
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        // The highlight gets the inverse of this object's scale, and the collider size is
        // multiplied by that scale, in the same way as the other sheet elements.
        Vector3 scale = transform.localScale;
        scale.x = 1 / scale.x;
        scale.y = 1 / scale.y;
        highlight.transform.localScale = scale;

        Vector2 size = boxCollider.size;
        size.x /= scale.x;
        size.y /= scale.y;
        highlight.SpriteRenderer.size = size;
        highlight.transform.localPosition = boxCollider.offset;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.TimeSignature;
    }
}
