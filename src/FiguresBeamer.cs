using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates beam objects for beamed note groups and then positions them; a BeamGroup is indexed from
/// level 1, and level 1's first range spans the whole group.
/// </summary>
public class FiguresBeamer {
    /// <summary>
    /// Create blank Beam Objects, they are placed at the center of their note with no scale
    /// </summary>
    public static void CreateBeams(List<NoteObject> noteObjects, List<BeamGroup> beamGroups, bool enableColliders = true) {
        foreach (var beamGroup in beamGroups) {
            // All beams of a group hang off one note, the one farthest from the tail tip of the
            // group's first note, so PositionBeams must look up the same holder.
            NoteObject lastNoteObj = noteObjects[beamGroup[1][0].First].GetNoteFarthestFromTailTip();
            if (lastNoteObj.Beams == null) {
                lastNoteObj.Beams = new List<BeamObject>();
            }
            int levels = beamGroup.Count;
            // Beams are added level by level and range by range, and PositionBeams reads them back
            // in exactly this order through a running index.
            for (int beamLevel = 1; beamLevel <= levels; beamLevel++) {
                foreach (var range in beamGroup[beamLevel]) {
                    instantiateBeam(lastNoteObj, noteObjects, range, beamLevel, enableColliders);
                }
            }
        }
    }

    private static BeamObject instantiateBeam(NoteObject noteObj, List<NoteObject> notes, IndexRange range, int beamLevel, bool allowEnablingColliders) {
        BeamObject newBeam = ScorePools.Beams.GetWithoutActivating();

        newBeam.transform.SetParent(noteObj.transform, false);
        // Only first-level beams get a collider, and only when the caller allows it, so each group
        // has a single clickable beam.
        newBeam.BoxCollider.enabled = allowEnablingColliders && beamLevel == 1;
        newBeam.Range = range;
        newBeam.Level = beamLevel;

        // Add to note's beam list
        noteObj.Beams.Add(newBeam);
        return newBeam;
    }

    /// <summary>
    /// Note: Stems are considered up by default. If we detect that all notes are to be positioned above the stave,
    /// the beams will invert themselves. This invert check can be skipped if the price of computing it is not worth it.
    /// </summary>
    public static void PositionBeams(List<NoteObject> noteObjects, List<BeamGroup> beamGroups, List<Note> notes = null, Clef clef = null, bool allowInvert = true) {
        foreach (var beamGroup in beamGroups) {
            IndexRange mainGroup = beamGroup[1][0];

            bool inverted;
            if (clef != null && notes != null) {
                // Inversion is decided for the whole main range so every stem in a group points
                // the same way; rests are left untouched.
                inverted = allowInvert && Staff.AreStemsDown(notes, mainGroup.First, mainGroup.Last, clef);

                // Invert!
                for (int i = mainGroup.First; i <= mainGroup.Last; i++) {
                    var noteObj = noteObjects[i];
                    if (!noteObj.Note.IsRest) {
                        // SetInverted reports a change, and only then do a chord's beams move
                        // between its first and last chord notes.
                        if (noteObj.SetInverted(inverted) && noteObj.IsChord) {
                            // If any of its notes went from starting top to end bottom or vice versa, we must change its
                            // beam usage (otherwise we need one beam per section of a note which is not good)
                            noteObj.SwitchBeamsBetweenChordNotes(0, noteObj.ChordNoteObjects.Count - 1);
                        }
                    }
                }
            } else {
                // Without notes and a clef the direction cannot be worked out, so stems stay up.
                inverted = false;
            }
            GetFarthestNoteObjects(noteObjects, mainGroup.First, mainGroup.Last, out NoteObject topmostObj, out NoteObject bottommostObj);
            // Beams sit beyond the farthest note on the stem side: the lowest when stems point
            // down, the highest otherwise.
            var farthestNoteObj = inverted ? bottommostObj : topmostObj;
            var anchorBeam = noteObjects[mainGroup.First].GetNoteFarthestFromTailTip(); // Get note in query farthest from tail tip
            int levels = beamGroup.Count;

            int beamHolderIndex = 0;
            for (int beamLevel = 1; beamLevel <= levels; beamLevel++) {
                var groupOfBeamLevel = beamGroup[beamLevel];
                for (int j = 0; j < groupOfBeamLevel.Count; j++) {
                    var beamGroupRange = groupOfBeamLevel[j];
                    // A range counts as a single note only when it holds one index and that index
                    // starts the main group.
                    bool isSingleNote = beamGroupRange.First == beamGroupRange.Last && beamGroup[1][0].First == beamGroupRange.First;
                    // The running index relies on the beams being stored in the same level and
                    // range order that CreateBeams used.
                    var anchorBeamObject = anchorBeam.Beams[beamHolderIndex++];
                    anchorBeamObject.PositionBeam(noteObjects, beamGroupRange.First, beamGroupRange.Last,
                        farthestNoteObj.transform.position.y, beamLevel, levels, inverted, isSingleNote);
                }
            }

            // Tails are scaled once per group, after every beam is placed, so they reach the final
            // beam height.
            anchorBeam.Beams[0].ScaleTails(noteObjects, mainGroup.First, mainGroup.Last);
        }
    }

    /// <summary>
    /// Scans notes from startIndex to endIndex inclusive. For chords, the first chord note is
    /// treated as the top and the last as the bottom. Both outputs stay null when the range is
    /// empty.
    /// </summary>
    public static void GetFarthestNoteObjects(List<NoteObject> noteObjects, int startIndex, int endIndex, out NoteObject topmostObj, out NoteObject bottommostObj) {
        topmostObj = null;
        bottommostObj = null;

        for (int i = startIndex; i <= endIndex; i++) {
            NoteObject noteObj = noteObjects[i];
            NoteObject firstChordNote, lastChordNote;
            if (noteObj.IsChord) {
                firstChordNote = noteObj.ChordNoteObjects[0];
                lastChordNote = noteObj.ChordNoteObjects[noteObj.ChordNoteObjects.Count - 1];
            } else {
                lastChordNote = firstChordNote = noteObj;
            }

            // Strict comparisons mean that on equal heights the earlier note wins.
            if (topmostObj == null || topmostObj.transform.localPosition.y < firstChordNote.transform.localPosition.y) {
                topmostObj = firstChordNote;
            }
            if (bottommostObj == null || bottommostObj.transform.localPosition.y > lastChordNote.transform.localPosition.y) {
                bottommostObj = lastChordNote;
            }
        }
    }
}
