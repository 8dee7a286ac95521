/*
 * Finds notes under a pointer in the measure's local space. Both binary searches assume
 * NoteObjects is ordered by ascending local x. They narrow min and max until the two are
 * neighbours, return early on an exact x match, then settle the result from mid and its neighbour.
 * The chord search compares squared distances to each chord note.
 */
using UnityEngine;

public partial class MeasureObject {
    private int BinarySearchClosestNoteX(float val) {
        int min = 0;
        int max = NoteObjects.Count - 1;
        int mid = NoteObjects.Count / 2;

        // Example with notes at x 0, 10 and 20 and val 14: mid starts at 1, 14 > 10 so min becomes
        // 1, and the loop ends with mid 1.
        while (min < max - 1) {
            if (val > NoteObjects[mid].transform.localPosition.x) {
                min = mid;
            }
            else if (val < NoteObjects[mid].transform.localPosition.x) {
                max = mid;
            }
            else {
                return mid;
            }
            mid = (max + min) / 2;
        }

        if (val > NoteObjects[mid].transform.localPosition.x) {
            if (mid >= NoteObjects.Count - 1) {
                return NoteObjects.Count - 1;
            }
            // Continuing the example, |14-10| is less than |14-20|, so index 1 is returned. Equal
            // distances choose mid + 1.
            if (Mathf.Abs(val - NoteObjects[mid].transform.localPosition.x) < Mathf.Abs(val - NoteObjects[mid + 1].transform.localPosition.x)) {
                return mid;
            }
            return mid + 1;
        }
        else {
            if (mid <= 0) {
                return 0;
            }
            if (Mathf.Abs(val - NoteObjects[mid].transform.localPosition.x) < Mathf.Abs(val - NoteObjects[mid - 1].transform.localPosition.x)) {
                return mid;
            }
            return mid - 1;
        }
    }

    private int LinearSearchClosestNoteInChord(Vector2 pos, NoteObject chordParent) {
        int closestNoteIndex = -1;
        float shortestDist = float.PositiveInfinity;

        // Chord notes are positioned relative to their chord parent, so the parent's local
        // position is added to compare them with pos.
        Vector2 chordPos = chordParent.transform.localPosition;
        for (int i = 0; i < chordParent.ChordNoteObjects.Count; i++) {
            Vector2 newPoint = (Vector2)chordParent.ChordNoteObjects[i].transform.localPosition + chordPos;
            float dist = (pos - newPoint).sqrMagnitude;
            // The strict comparison keeps the earlier chord note on a tie. The result is -1 when
            // the chord has no notes.
            if (shortestDist > dist) {
                shortestDist = dist;
                closestNoteIndex = i;
            }
        }
        return closestNoteIndex;
    }

    private int BinarySearchClosestNoteToLeftX(float val) {
        int min = 0;
        int max = NoteObjects.Count - 1;
        int mid = NoteObjects.Count / 2;

        while (min < max - 1) {
            if (val > NoteObjects[mid].transform.localPosition.x) {
                min = mid;
            }
            else if (val < NoteObjects[mid].transform.localPosition.x) {
                max = mid;
            }
            else {
                return mid;
            }
            mid = (max + min) / 2;
        }

        if (val > NoteObjects[mid].transform.localPosition.x) {
            if (mid >= NoteObjects.Count - 1) { //if it was the last note
                return NoteObjects.Count - 1;
            }
            // The bound checked here is the last note's x, not the next note's x. With notes 0,
            // 10, 20 and val 25 the result is 2; with val 14 it is 1.
            if (val < NoteObjects[NoteObjects.Count - 1].transform.localPosition.x) {
                return mid;
            }
            return mid + 1;
        }
        else {
            if (mid <= 0) return 0; //if it is the first note
            // When val is not right of mid, the note on its left is mid - 1, or 0 at the start.
            return mid - 1;
        }
    }
}
