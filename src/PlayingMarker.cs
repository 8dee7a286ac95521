/*
 * A draggable marker for where playback starts or ends, linked to a note through NoteIndex.
 * SetPosition puts it beside that note and halfway between the first and last staff rows of the
 * note's measure line. It caches a horizontal offset that depends on IsStart and on the score's
 * scale. CreateDragObject clones the marker as a highlighted copy with its collider switched off.
 */
using UnityEngine;

public class PlayingMarker : ClickableSheetElement
{
    [SerializeField] private BoxCollider2D boxCollider = null;
    [SerializeField] private SpriteRenderer spriteRenderer = null;

    public bool IsStart = false;

    public GlobalNoteIndex NoteIndex;

    private float offset = 0;
    private ScoreObject scoreObj = null;

    /// <summary>
    /// These are in score units; the start marker sits left of its note and the end marker sits
    /// right of it.
    /// </summary>
    private const float playingStickStartOffset = -25;
    private const float playingStickEndOffset = 30;

    public override SheetActionsUtils.PointerHitType GetPointerHitType()
    {
        return SheetActionsUtils.PointerHitType.PlayStartEndMarker;
    }

    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig)
    {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;
        // The highlight is shrunk to 0.01 and its sprite size is enlarged by 100, so the outline
        // matches the collider. For example, a collider 0.3 wide gives a sprite size of 30, which
        // is shown as 0.3.
        Vector3 scale = Vector3.one * 0.01f;
        highlight.transform.localScale = scale;

        Vector2 size = boxCollider.size;
        size.x /= scale.x;
        size.y /= scale.y;
        highlight.SpriteRenderer.size = size;
        highlight.transform.localPosition = boxCollider.offset;
    }

    public PlayingMarker CreateDragObject()
    {
        PlayingMarker marker = Instantiate(this);
        // IsStart is set before SetPosition because the cached offset is chosen from it.
        marker.IsStart = IsStart;
        marker.boxCollider.enabled = false;
        marker.transform.localScale = transform.localScale;

        marker.SetPosition(NoteIndex, scoreObj);

        Material highlightMaterial = Resources.Load<Material>("Materials/General Highlight");
        marker.spriteRenderer.sprite = spriteRenderer.sprite;
        marker.spriteRenderer.material = highlightMaterial;
        marker.spriteRenderer.color = ScoreConsts.HIGHLIGHT_COLOR;
        return marker;
    } 

    public void SetPosition(GlobalNoteIndex noteIndex, ScoreObject scoreObj)
    {
        NoteIndex = noteIndex;
        // The offset is only recomputed when the score changes. IsStart must therefore be final
        // before the first SetPosition call with a given score.
        if (this.scoreObj != scoreObj)
        {
            this.scoreObj = scoreObj;
            CacheOffset();
        }

        int measureLineIndex = scoreObj[noteIndex.StaffIndexInScore, noteIndex.MeasureIndex].IndexOfMeasureLine;
        float yPos = scoreObj.StaffObjects[scoreObj.StaffObjects.Count - 1].StaffBackgroundsParent.GetChild(measureLineIndex).position.y;
        float lowestYPos = scoreObj.StaffObjects[0].StaffBackgroundsParent.GetChild(measureLineIndex).position.y;
        // The y position is the midpoint between the last staff's row and the first staff's row
        // for this measure line.
        yPos = (yPos + lowestYPos) / 2;

        transform.position = new Vector3(scoreObj[noteIndex].transform.position.x + offset, yPos, 0f);
    }

    private void CacheOffset()
    {
        offset = IsStart ? playingStickStartOffset : playingStickEndOffset;
        // Scaled by the score's x scale; for example, a scale of 0.5 turns the start offset of -25
        // into -12.5.
        offset *= scoreObj.transform.localScale.x;
    }
}
