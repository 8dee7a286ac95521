/*
 * Instantiate and position helpers for the pieces drawn around a measure's notes: clef, octave
 * change, time and key signatures, highlight, bars, repeat and score-end signs, and text. Each
 * Instantiate method takes an object from its ScorePools pool and parents it with
 * SetParent(parent, false), so the object keeps its local values. Its Position partner places it
 * later from the shared cursor dynamicValuesConfig.Position and from sheetConfig. The Instantiate
 * calls run from InstantiateMeasureContents and the Position calls from PositionMeasure. Both read
 * sheetConfig and dynamicValuesConfig, so those fields must be set first.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MeasureObject {
    /// <summary>
    /// Only takes and parents the clef; it is placed later through positionClef once the cursor has
    /// reached the clef's slot.
    /// </summary>
    public ClefObject InstantiateClef(Transform parent) {
        ClefObject clefObj = ScorePools.Clefs.GetWithoutActivating();
        clefObj.transform.SetParent(parent, false);

        return clefObj;
    }

    private void positionClef(ClefObject clefObj, ClefType clefType) {
        // The clef positions itself from the current cursor, so its x depends on how far the
        // earlier positioning steps have moved dynamicValuesConfig.Position.
        clefObj.Position(dynamicValuesConfig.Position, clefType, sheetConfig);
    }

    public SpriteRenderer InstantiateOctaveChange(ClefObject clefObj) {
        var octave = ScorePools.OctaveChanges.GetWithoutActivating();
        // The octave-change sprite is a child of the clef, so it moves with the clef when
        // positionClef runs.
        octave.transform.SetParent(clefObj.transform, false);
        return octave;
    }

    private void PositionOctaveChange(ClefObject clefObj, int octaveChangeValue) {
        // Placement and scale of the octave sprite come from the clef object, driven by the signed
        // octave change value.
        clefObj.PositionAndScaleOctaveChange(octaveChangeValue, sheetConfig);
    }

    private TimeSignatureObject InstantiateTimeSignature(Transform parent, int nBeats, int beat) {
        TimeSignatureObject tsObj = ScorePools.TimeSignatures.GetWithoutActivating();
        tsObj.transform.SetParent(parent, false);
        // Setup receives the beat count and beat value at creation, so positioning later only
        // needs the cursor.
        tsObj.Setup(nBeats, beat);
        return tsObj;
    }

    private void PositionTimeSignature(TimeSignatureObject obj) {
        obj.Position(dynamicValuesConfig.Position, sheetConfig);
    }

    private KeySignatureObject InstantiateKeySignature(Transform parent, int fifths, int previousFifths) {
        var ksObj = ScorePools.KeySignatures.GetWithoutActivating();
        ksObj.transform.SetParent(parent, false);

        // With no fifths the signature cancels the previous key, so it draws one natural per
        // previous accidental. Example: fifths 0 after -3 gives 3 naturals; fifths 2 gives 2
        // sharps; fifths -4 gives 4 flats.
        int numberOfAccidentals = fifths == 0 ? Mathf.Abs(previousFifths) : Mathf.Abs(fifths);
        for (int i = 0; i < numberOfAccidentals; i++) {
            KeySignatureDecorator accidental;
            if (fifths == 0) {
                accidental = ScorePools.KeySignatureNaturals.GetWithoutActivating();
            }
            else if (fifths > 0) {
                accidental = ScorePools.KeySignatureSharps.GetWithoutActivating();
            }
            else {
                accidental = ScorePools.KeySignatureFlats.GetWithoutActivating();
            }

            accidental.transform.SetParent(ksObj.transform, false);
            // Scaling also multiplies z, so after one pass z equals NoteScale. A pooled accidental
            // that was already scaled is therefore not scaled again, as long as NoteScale is not
            // 1.
            if (accidental.transform.localScale.z == 1) {
                accidental.transform.localScale *= sheetConfig.NoteScale;
                accidental.transform.localPosition *= sheetConfig.NoteScale;
            }
            // The signature keeps its accidentals so ApplySkinToKeySignature can skin them and
            // DestroyAccidentals can return them.
            ksObj.Accidentals.Add(accidental);
        }

        return ksObj;
    }

    private void PositionKeySignature(KeySignatureObject ksObj, List<float> positions, KeySignature keySignature) {
        // The y offsets per accidental are computed by the caller, ProcessKeySignaturePosition,
        // which may take the accidental order from the previous measure.
        ksObj.Position(positions, keySignature, dynamicValuesConfig, sheetConfig);
    }

    private SpriteRenderer InstantiateMeasureHighlight(Transform parent) {
        SpriteRenderer spriteRenderer = ScorePools.MeasureHighlights.GetWithoutActivating();
        spriteRenderer.transform.SetParent(parent, false);
        return spriteRenderer;
    }

    private void PositionMeasureHighlight(SpriteRenderer spriteRenderer, float scaleX) {
        // The height covers the staff plus a margin above and below. Example: StaffHeight 4 and
        // StaffVerticalMargin 1 give 6.
        float scaleY = sheetConfig.StaffHeight + 2 * sheetConfig.StaffVerticalMargin;
        Vector2 scale = new Vector2(scaleX, scaleY);
        spriteRenderer.size = scale;
        // The collider is resized to the same size as the sprite, so pointer hits match the drawn
        // highlight.
        spriteRenderer.GetComponent<BoxCollider2D>().size = scale;
    }

    private Transform InstantiateSimpleMeasureBar(Transform parent) {
        return InstantiateMeasureBar(parent);
    }

    private void PositionSimpleMeasureBar(Transform t) {
        // PositionMeasureBar sets the thin-bar width and the staff-line height. Its x is then
        // replaced by the cursor on the next line.
        PositionMeasureBar(t, sheetConfig.ThinVerticalBarXScale);
        t.localPosition = dynamicValuesConfig.Position;
    }

    //#RepeatSign

    private Transform InstantiateRepeatSign(Transform parent, RepeatSignType repeatSignType) {
        RepeatSignObject obj = ScorePools.RepeatSigns.GetWithoutActivating();
        // Setup runs before parenting, with the repeat direction and sheet configuration.
        obj.Setup(sheetConfig, repeatSignType);
        Transform t = obj.transform;
        t.SetParent(parent, false);
        return t;
    }

    private void PositionRepeatSign(Transform t) {
        // Only the position is set here; the sign's shape comes from Setup at instantiation.
        t.localPosition = dynamicValuesConfig.Position;
    }

    //#ScoreEndSign

    private Transform InstantiateScoreEndSign(Transform parent) {
        ScoreEndSignObject obj = ScorePools.ScoreEndSigns.GetWithoutActivating();
        obj.Setup(sheetConfig);
        Transform t = obj.transform;
        t.SetParent(parent, false);
        return t;
    }

    private void PositionScoreEndSign(Transform t) {
        t.localPosition = dynamicValuesConfig.Position;
    }

    private BpmObject InstantiateBpm(Transform parent, string text) {
        var bpmObj = ScorePools.Bpms.GetWithoutActivating();
        // The bpm label shares the plain text setup, so it gets the same parenting and black
        // colour.
        SetupText(bpmObj.transform, parent, text);
        return bpmObj;
    }

    private Transform InstantiateText(Transform parent, string text) {
        Transform t = ScorePools.Texts.GetWithoutActivating();
        SetupText(t, parent, text);
        return t;
    }

    private void SetupText(Transform t, Transform parent, string text) {
        t.SetParent(parent, false);
        var tmp = t.GetComponent<TMPro.TextMeshPro>();
        tmp.text = text;
        // The colour is written only when it differs from TEXT_BLACK_COLOR.
        if (tmp.color != ScoreConsts.TEXT_BLACK_COLOR) tmp.color = ScoreConsts.TEXT_BLACK_COLOR;
    }

    private void PositionText(Transform t, float scale, Vector3 leftEdgePos, float yOffset, float xOffset = 0) {
        t.localScale = new Vector3(scale, scale, 1);
        // The z of 1 is added to the given edge position on top of the x and y offsets; scale is
        // uniform in x and y.
        t.localPosition = leftEdgePos + new Vector3(xOffset, yOffset, 1f);
    }

    private Transform InstantiateMeasureBar(Transform parent) {
        Transform t = ScorePools.SimpleMeasureBars.GetWithoutActivating();
        t.SetParent(parent, false);
        return t;
    }

    private void PositionMeasureBar(Transform t, float scale, float xOffset = 0) {
        // The x scale sets the bar thickness and the y scale spans the whole lines section. The
        // bar sits at xOffset on the measure's local x axis.
        t.localScale = new Vector3(scale, sheetConfig.HeightOfLinesSection, 1);
        t.localPosition = new Vector3(xOffset, 0, 0);
    }
}
