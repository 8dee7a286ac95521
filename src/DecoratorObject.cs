/*
 * Loads the sprite for a note decorator by its type and fits a highlight outline around it.
 */
using UnityEngine;

public class DecoratorObject : ClickableSheetElement {
    [SerializeField] private SpriteRenderer spriteRenderer;

    public DecoratorType Type;

    public NoteObject NoteObject;

    /// <summary>
    /// Each type has its own loader on the skinner; a type outside these six throws.
    /// </summary>
    public void Skin(SheetSkinner skinner) {
        switch (Type) {
            case DecoratorType.Sharp:
                skinner.LoadSharp(spriteRenderer);
                break;
            case DecoratorType.Flat:
                skinner.LoadFlat(spriteRenderer);
                break;
            case DecoratorType.Natural:
                skinner.LoadNatural(spriteRenderer);
                break;
            case DecoratorType.Dot:
                skinner.LoadDot(spriteRenderer);
                break;
            case DecoratorType.Tie:
                skinner.LoadTie(spriteRenderer);
                break;
            case DecoratorType.Slur:
                skinner.LoadSlur(spriteRenderer);
                break;
            default:
                throw new System.Exception("Called Skin with unknown " + typeof(DecoratorType) + ": " + Type);
        }
    }

    /// <summary>
    /// The highlight is scaled by the inverse of this object's scale combined with its parent's,
    /// and sizes are divided by that inverse, which multiplies them by the combined scale.
    /// </summary>
    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig) {
        // A dot is measured from its circle collider, using the diameter on both axes, and keeps
        // whatever sprite the highlight already has.
        if (Type == DecoratorType.Dot) {
            Vector3 localScale =
                Vector3.Scale(transform.localScale, transform.parent.localScale);
            localScale.x = 1 / localScale.x;
            localScale.y = 1 / localScale.y;
            highlight.transform.localScale = localScale;

            var collider = GetComponent<CircleCollider2D>();

            Vector2 colliderSize = new Vector2(collider.radius * 2 / localScale.x,
                collider.radius * 2 / localScale.y);

            highlight.SpriteRenderer.size = colliderSize;
        }
        else if (Type == DecoratorType.Slur || Type == DecoratorType.Tie) {
            // Ties and slurs don't follow their collider: they get the tie sprite drawn as-is at
            // unit scale with no rotation.
            highlight.SpriteRenderer.drawMode = SpriteDrawMode.Simple;
            highlight.SpriteRenderer.sprite = highlight.Tie;
            highlight.transform.localScale = Vector3.one;
            highlight.transform.localRotation = Quaternion.identity;
            highlight.SpriteRenderer.size = Vector2.one;
        }
        else {
            // Every other type gets the straight outline fitted to its box collider.
            highlight.SpriteRenderer.sprite = highlight.StraightOutline;

            Vector3 localScale =
                Vector3.Scale(transform.localScale, transform.parent.localScale);
            localScale.x = 1 / localScale.x;
            localScale.y = 1 / localScale.y;
            highlight.transform.localScale = localScale;

            var boxCollider = GetComponent<BoxCollider2D>();

            Vector2 boxColliderSize = boxCollider.size;
            boxColliderSize.x /= localScale.x;
            boxColliderSize.y /= localScale.y;

            highlight.SpriteRenderer.size = boxColliderSize;
        }
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType() {
        return SheetActionsUtils.PointerHitType.SheetDecorator;
    }
}
