/*
 * Base for clickable sheet parts: each reports its hit type and fits its highlight.
 */
using UnityEngine;

public abstract class ClickableSheetElement : MonoBehaviour {
    public abstract SheetActionsUtils.PointerHitType GetPointerHitType();
    public abstract void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig);
}
