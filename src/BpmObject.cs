/*
 * Shows a tempo text and fits a click collider around it once the text has been laid out.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class BpmObject : ClickableSheetElement {

    [SerializeField] private TextMeshPro text;
    [SerializeField] private BoxCollider2D boxCollider;

    public string Text {
        get => text.text;
    }

    public BoxCollider2D Collider {
        get => boxCollider;
    }

    public void Setup() {
        StartCoroutine(SetupCollider());
    }

    /// <summary>
    /// Waits two frames for the text bounds, then centers the box half the text width to the right
    /// and grows it by 80 on each axis.
    /// </summary>
    private IEnumerator SetupCollider() {
        yield return null;
        yield return null;
        Vector2 a = text.bounds.size; //super wasteful but have to wait
        Vector2 offset = new Vector2(a.x / 2, 0);
        a += new Vector2(80, 80);
        boxCollider.size = a;
        boxCollider.offset = offset;
    }

    /// <summary>
    /// The highlight takes the inverse of this object's scale and a size of collider times that
    /// scale, so the outline matches the collider.
    /// </summary>
    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig) {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        var s = transform.localScale;
        s.x = 1 / s.x;
        s.y = 1 / s.y;
        highlight.transform.localScale = s;

        var clefBoxColliderSize = boxCollider.size;
        clefBoxColliderSize.x /= s.x;
        clefBoxColliderSize.y /= s.y;
        highlight.SpriteRenderer.size = clefBoxColliderSize;
        highlight.transform.localPosition = boxCollider.offset;
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType() {
        return SheetActionsUtils.PointerHitType.Bpm;
    }
}
