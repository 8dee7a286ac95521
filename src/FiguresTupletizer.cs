/*
 * Creates tuplet markers for runs of notes and places them above or below those runs.
 * InstantiateTuplets takes one tuplet object per index range from ScorePools.Tuplets, parents it
 * to the first note of the range and stores its transform on that note's Tuplet field.
 * PositionTuplets later reads that stored transform back through notes[range.First], so it must
 * run after InstantiateTuplets with the same ranges. For placement it finds the extreme note of
 * each range, the highest one when the tuplet goes on top and the lowest one otherwise, and passes
 * that note and its y extent to TupletObject.PositionTuplet.
 */
using System.Collections.Generic;
using UnityEngine;

public class FiguresTupletizer
{
    public static void InstantiateTuplets(List<NoteObject> notes, List<IndexRange> noteRanges)
    {
        foreach (IndexRange noteRange in noteRanges)
        {
            // PositionTuplets finds the tuplet only through this field on the range's first note,
            // so the two methods must use the same ranges.
            notes[noteRange.First].Tuplet = InstantiateTuplet(notes, noteRange).transform;
        }
    }

    public static TupletObject InstantiateTuplet(List<NoteObject> noteObjects, IndexRange range)
    {
        // The object comes through GetWithoutActivating rather than an activating call, so its
        // active state is whatever it was when it was pooled.
        TupletObject tupletObj = ScorePools.Tuplets.GetWithoutActivating();
        Transform t = tupletObj.transform;

        // Only the first note's time-modification denominator is read; the other notes of the
        // range are not checked against it.
        tupletObj.SetNumber(noteObjects[range.First].Note.Length.TimeModification.Denominator);

        // A one-note range shows only the number with no brackets. Pooled objects keep the bracket
        // state from their last use, so both branches check activeSelf and switch the brackets
        // only when the state must change.
        if (range.First == range.Last)
        {
            if (tupletObj.LeftBracket.gameObject.activeSelf)
            {
                tupletObj.LeftBracket.gameObject.SetActive(false);
                tupletObj.RightBracket.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!tupletObj.LeftBracket.gameObject.activeSelf)
            {
                tupletObj.LeftBracket.gameObject.SetActive(true);
                tupletObj.RightBracket.gameObject.SetActive(true);
            }
        }

        NoteObject parentNote = noteObjects[range.First];

        // worldPositionStays is false, so the tuplet keeps its local pose and is placed relative
        // to the note instead of being left at a world position.
        t.SetParent(parentNote.transform, false);
        // A chord takes the local scale of its first chord note; a single note takes unit scale
        // relative to the note.
        if (parentNote.IsChord)
        {
            t.localScale = parentNote.ChordNoteObjects[0].transform.localScale;
        } else
        {
            t.localScale = Vector3.one;
        }

        return tupletObj;
    }

    public static void PositionTuplets(
        MeasureObject measureObj, List<IndexRange> noteRanges, bool allowInvert = true)
    {
        List<NoteObject> notes = measureObj.NoteObjects;
        
        foreach (IndexRange range in noteRanges)
        {
            // When allowInvert is false the stems count as up, so isTopmost is true and the tuplet
            // is always placed on top.
            bool isStemDown = allowInvert && Staff.AreStemsDown(
                measureObj.Measure.Notes, range.First, range.Last, measureObj.Measure.Clef);

            calculateOutmostNoteObject(notes, range.First, range.Last, 
                !isStemDown, out NoteObject outmostNoteObj, out float outmostPoint);

            notes[range.First].Tuplet.GetComponent<TupletObject>().PositionTuplet(
                notes, range, outmostNoteObj, !isStemDown, outmostPoint);
        }
    }

    /// <summary>
    /// Scans the inclusive range and returns the chord element or note that reaches furthest up
    /// (isTopmost) or down, plus that extent in local y. If startIndex is greater than endIndex,
    /// the result is null and the starting infinity. In a chord, index 0 is taken when looking up
    /// and the last element when looking down.
    /// </summary>
    private static void calculateOutmostNoteObject(
        List<NoteObject> noteObjects, int startIndex, int endIndex, bool isTopmost,
        out NoteObject outmostNoteObj, out float outmostPoint)
    {
        outmostNoteObj = null;
        // Starting from the opposite infinity lets the first real point always win.
        outmostPoint = isTopmost ? float.NegativeInfinity : float.PositiveInfinity;

        for (int i = startIndex; i <= endIndex; ++i)
        {
            NoteObject noteObj = noteObjects[i];
            NoteObject childObj = noteObj.IsChord ? noteObj.ChordNoteObjects[isTopmost ? 0 : noteObj.ChordNoteObjects.Count - 1] : noteObj;
            float scaleY = childObj.transform.localScale.y;

            // How far from the center of the staff line this point is currently at
            float point;
            // For a rest the extent is its centre, plus on the top side the offset of the last
            // quaver top, plus 0.2 of the body height, all scaled by the rest's y scale.
            if (childObj.Note.IsRest)
            {
                point = childObj.transform.localPosition.y;

                // Rest quaver tops are located as children of the rests, but
                // their bounds need to be taken into account, since the 
                // notes are scaled already when the renderer boundaries are 
                // calculated here. When the quaver tops are not scaled down,
                // they are huge.
                if (childObj.RestQuaverTopRenderers != null && isTopmost)
                {
                    int quaverTopCount = childObj.RestQuaverTopRenderers.Count;
                    if (quaverTopCount > 0)
                    {
                        // Take only the topmost node's percentual position within the rest quaver tops.
                        // The rest of quaver tops should fall either equally high, or lower than the topmost node.
                        point += childObj.RestQuaverTopRenderers[quaverTopCount - 1].transform.localPosition.y * scaleY;
                    }
                }

                point += (isTopmost ?
                    childObj.BodyTransform.localScale.y : -childObj.BodyTransform.localScale.y) * 0.2f * scaleY;
            }
            else
            {
                // When the direction matches IsInverted, the note head faces that side and a
                // quarter of the body height is added. Otherwise the stem faces it and the tail
                // height times 0.665 is used. For example, with isTopmost true and a note that is
                // not inverted, the tail branch runs. The tail's element scales with childObj's
                // scaleY, not its own.
                if (isTopmost == noteObj.IsInverted)
                {
                    point = childObj.transform.localPosition.y + 
                        (isTopmost ? childObj.BodyTransform.localScale.y : -childObj.BodyTransform.localScale.y) * 0.25f * scaleY;

                }
                else
                {
                    NoteObject no2;
                    if (noteObj.IsChord)
                    {
                        if (noteObj.IsInverted)
                        {
                            no2 = noteObj.ChordNoteObjects[0];
                        }
                        else
                        {
                            no2 = noteObj.ChordNoteObjects[noteObj.ChordNoteObjects.Count - 1];
                        }
                    }
                    else
                    {
                        no2 = noteObj;
                    }
                    point = no2.transform.localPosition.y + 
                        no2.TailTransform.localScale.y * 0.665f * scaleY;
                }
            }

            // A new point replaces the current one only if it goes past it by more than 0.001.
            // Within that margin, the note with the more extreme centre wins. For example, looking
            // up with the current point at 1.0, a point of 1.0005 is not above 1.001 but is above
            // 0.999, so it wins only if childObj's local y is greater.
            if (outmostNoteObj == null || (isTopmost ?
                point > outmostPoint + 0.001f || (
                    point > outmostPoint - 0.001f && childObj.transform.localPosition.y > outmostNoteObj.transform.localPosition.y) :
                point < outmostPoint - 0.001f || (
                    point < outmostPoint + 0.001f && childObj.transform.localPosition.y < outmostNoteObj.transform.localPosition.y)))
            {
                outmostPoint = point;
                outmostNoteObj = childObj;
            }
        }
    }
}
