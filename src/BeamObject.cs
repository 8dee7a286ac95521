/*
 * Places and sizes one beam of a beamed note group, then stretches the group's stems to meet it.
 * PositionBeam sets the beam's world position from the first and last notes, scales the body and
 * its two end caps, and, while the box collider is enabled, fits the collider around the stack of
 * beam levels. ScaleTails reads the beam's resulting local y, so it gives stem lengths that match
 * only after PositionBeam has run; each note then rebuilds its own collider from its new tail
 * length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BeamObject : ClickableSheetElement {
    public Transform BodyTransform;
    public Transform LeftTransform;
    public Transform RightTransform;
    public BoxCollider2D BoxCollider;

    public IndexRange Range;
    public int Level;

    private const float positionYSpacing = 1f;
    /// <summary>
    /// x is a sideways shift toward the stem side and y the distance of the first beam level from
    /// farthestNoteY, both multiplied by the note scale.
    /// </summary>
    private static readonly Vector3 positionAdd = new Vector3(0.65f, 3f, 0f);

    private const float iniBeamX = 0.3f;
    private const float endBeamX = 0.63f;

    private const float beamColliderBaseSize = 1f;
    private const float beamColliderMargin = 1.5f;

    public void PositionBeam(List<NoteObject> noteObjects, int first, int last,
        float farthestNoteY, int beamLevel, int numberBeams, bool areStemsDown, bool reverseSingleBeam) {
        var firstNoteTransform = noteObjects[first].GetNoteClosestToTailTip().transform;
        var lastNoteTransform = noteObjects[last].GetNoteClosestToTailTip().transform;

        // Vertical distance of this level from the farthest note: level 1 gives 3 and level 2
        // gives 2, so each deeper level sits one unit nearer the notes.
        var ystuff = positionAdd.y - beamColliderBaseSize * (beamLevel - 1);

        var scale = firstNoteTransform.lossyScale.x;
        float size, offset;

        // A single note gets a fixed stub 1.5 times the scale wide, and the offset picks the side
        // it sticks out to. With scale 1, stems up and no reverse, offset is -0.75, so the stub's
        // center starts 0.375 left of the note, before the stem-side shift below.
        if (first == last) {
            size = beamColliderMargin * scale;
            if (reverseSingleBeam) {
                offset = size * (areStemsDown ? 1 : 0.95f);
            }
            else {
                offset = -size * (areStemsDown ? 0.85f : 0.5f);
            }
        }
        else {
            // Several notes: the beam spans from the first to the last note plus 0.33 scaled
            // units, and offset equals size, so its center lands at the middle of that span.
            size = lastNoteTransform.position.x - firstNoteTransform.position.x
                   + (endBeamX - iniBeamX) * scale;

            offset = size;
        }

        var beamPos = new Vector3(firstNoteTransform.position.x + offset / 2,
            farthestNoteY, firstNoteTransform.position.z);

        if (areStemsDown) {
            beamPos.x -= positionAdd.x * beamColliderMargin * scale;
            beamPos.y -= ystuff * scale;
        }
        else {
            beamPos.x += positionAdd.x * scale;
            beamPos.y += ystuff * scale;
        }

        transform.position = beamPos;

        var bodyScale = BodyTransform.localScale;
        BodyTransform.localScale = new Vector3(size / scale, bodyScale.y, 1f);
        LeftTransform.SetLocalScaleYAndKeepAspect2D(bodyScale.y / 8f);
        RightTransform.SetLocalScaleYAndKeepAspect2D(bodyScale.y / 8f);

        LeftTransform.SetLocalPositionX(-
            BodyTransform.localScale.x / 2 - LeftTransform.localScale.x / 4);
        RightTransform.SetLocalPositionX(
            BodyTransform.localScale.x / 2 + RightTransform.localScale.x / 4);

        // The collider is left untouched while disabled. Its height covers every level plus the
        // margin, and its offset leans toward the deeper levels: 3 beams with stems up give height
        // 4.5 and offset -1.
        if (BoxCollider.enabled) {
            var zz = areStemsDown ? 1 : -1;

            BoxCollider.size =
                new Vector2(
                    BodyTransform.localScale.x + LeftTransform.localScale.x,
                    beamColliderBaseSize * numberBeams + beamColliderMargin);

            BoxCollider.offset = new Vector2(0, zz * beamColliderBaseSize * (numberBeams - 1) / 2f);
        }
    }

    /// <summary>
    /// For a chord at the start, its height is taken off the beam position and its highest note
    /// becomes the reference; a share of the beam's y scale is then added, negated when that
    /// reference is at or below 0.
    /// </summary>
    public void ScaleTails(List<NoteObject> noteObjects, int first, int last) {
        var beamPosition = transform.localPosition.y;
        float firstNotePositionY;

        if (noteObjects[first].IsChord) {
            NoteObject highestNote;
            NoteObject lowestnote;
            var chordHeight = noteObjects[first].CalculateChordHeight(out highestNote, out lowestnote);
            beamPosition -= chordHeight;
            firstNotePositionY = highestNote.transform.localPosition.y;
        }
        else {
            firstNotePositionY = noteObjects[first].transform.localPosition.y;
        }

        var beamContinuousTailToFullScaleTailPercentage = transform.localScale.y * 0.34f;
        if (firstNotePositionY <= 0) beamContinuousTailToFullScaleTailPercentage *= -1;

        beamPosition += beamContinuousTailToFullScaleTailPercentage;

        for (var i = first; i <= last; i++) {
            var noteObj = noteObjects[i];

            var noteClosestToTailTip = noteObj.GetNoteClosestToTailTip();

            // Tail length is this note's distance below the reference note in units of its own y
            // scale, plus the adjusted beam position.
            var scale = ((firstNotePositionY - noteClosestToTailTip.transform.localPosition.y)
                         / noteClosestToTailTip.transform.localScale.y) + beamPosition;

            if (noteObj.IsChord) {
                var sick = noteObj.ScaleChordTail(scale, false);

                sick.y -= 1.3f;
                noteObj.PositionChordNotes();
                noteObj.SetUpChordCollider(sick);
            }
            else {
                noteObj.ScaleSimpleTail(scale, false);
                // The collider gets the tail length moved 2 toward zero: 5 gives 3 and -5 gives
                // -3.
                noteObj.SetUpSimpleNoteCollider(scale - (scale > 0 ? 1 : -1) * 2);
            }
        }
    }

    public void Skin(SheetSkinner skinner) {
        skinner.LoadBeam(BodyTransform.GetComponent<SpriteRenderer>(), LeftTransform.GetComponent<SpriteRenderer>(),
            RightTransform.GetComponent<SpriteRenderer>());
    }

    /// <summary>
    /// Size times scale equals the collider size: with NoteScale 0.5 the highlight scale is 2 and
    /// its sprite size is half the collider.
    /// </summary>
    public override void SetUpSoftHighlight(SoftHighlightObject highlight, SheetConfig sheetConfig) {
        highlight.SpriteRenderer.sprite = highlight.StraightOutline;

        var localScale = new Vector2(1 / sheetConfig.NoteScale, 1 / sheetConfig.NoteScale);
        highlight.transform.localScale = localScale;

        var beamBoxColliderSize = BoxCollider.size;
        beamBoxColliderSize.x /= localScale.x;
        beamBoxColliderSize.y /= localScale.y;

        highlight.SpriteRenderer.size = beamBoxColliderSize;
        highlight.transform.SetLocalPositionY(BoxCollider.offset.y);
    }

    public override SheetActionsUtils.PointerHitType GetPointerHitType() {
        return SheetActionsUtils.PointerHitType.SheetBeam;
    }
}
