/*
 * Builds and lays out the Unity objects that draw notes, rests, accidentals, dots, beams, tuplets
 * and the short extra lines behind notes. Pieces come from ScorePools, are skinned through a
 * SheetSkinner, and are tagged and layered together. The palette path (CreateNotesInMenu,
 * CreateDecoratorsInMenu) copies sample notes and decorators into UI layout slots, swaps their
 * SpriteRenderers for UI Images and removes their colliders. The sheet path first runs
 * InstantiateNotesInMeasure, which makes note objects, accidentals and beam and tuplet groups for
 * one measure. PositionNotesInMeasure then places them, using the beam groups stored on the
 * MeasureObject and the offsets it is given. Both paths read the global flags in
 * ScoreSettings.Active, above all the rhythmic-sheet mode.
 */
using System.Collections.Generic;
using Functional;
using UnityEngine;
using UnityEngine.UI;

public static class FiguresInstantiator
{
    /// <summary>
    /// Fills a palette parent with one draggable group per sequence type, in array order. A single
    /// separator goes in front of the first rest sequence only. Notes are spaced 25 units apart
    /// around the group centre and sized by whether they are beamed singles, tuplets or rests.
    /// After all notes of a group exist, beams and tuplets are added to that group.
    /// </summary>
    public static void CreateNotesInMenu(NoteSequenceType[] notesType, Transform parent, SheetConfig sheetConfig, DynamicValuesConfig dynamicConfig)
    {
        var layerStr = "Menu Figures";
        var layer = LayerMask.NameToLayer("UI");
        // Cleared after the first separator, so later rest sequences get none.
        var doCreateSeparator = true;
        var draggableNotePrefab = Resources.Load<GameObject>("Prefabs/Draggable Menu Note");

        foreach (var sequenceType in notesType) {
            if (doCreateSeparator && sequenceType.IsRest()) {
                CreateSeparatorInMenu(parent);
                doCreateSeparator = false;
            }

            var notes = sequenceType.GetNote();
            var go = UnityEngine.Object.Instantiate(draggableNotePrefab);
            var draggableNoteGroup = go.GetComponent<DraggableMenuNoteGroup>();
            draggableNoteGroup.transform.SetParent(parent, false);
            var layoutElement = go.GetComponent<LayoutElement>();

            // Widths per note: 25 by default, 33 for a lone beamed note, 28 for a tuplet. For
            // example, a three-note tuplet gets minWidth 28 * 3 = 84.
            var width = 25f;
            // Non-rest notes whose length is shorter than a quarter, standing alone, still go
            // through beam setup below, so they need the wider slot.
            var isSingleNoteWithBeam = notes.Count == 1 && (int)notes[0].Length.Type < (int)LengthType.Quarter && !notes[0].IsRest;
            // Only the first note is checked; the whole group is treated as a tuplet if it is one.
            var hasTimeModification = notes[0].Length.TimeModification != null;

            if (isSingleNoteWithBeam) {
                width = 33f;
            }
            else if (hasTimeModification) {
                width = 28f;
            }

            layoutElement.minWidth = width * notes.Count;
            layoutElement.minHeight = layoutElement.preferredHeight = 57f;

            // Rest groups get 10 extra units on top of the per-note width.
            if (sequenceType.IsRest()) {
                layoutElement.minWidth += 10f;
            }

            foreach (var note in notes) {
                // Offsets are centred on middleIndex. For 3 notes, middleIndex is 1 and x is -25,
                // 0, 25. For 2 notes, middleIndex is 1 and the +12.5 shift gives -12.5 and 12.5.
                var middleIndex = notes.Count / 2;
                var widthAdjustment = notes.Count % 2 == 0 ? 12.5f : 0f;

                if (isSingleNoteWithBeam) {
                    widthAdjustment = -5.5f;
                }
                else if (hasTimeModification) {
                    widthAdjustment -= 3f;
                }

                // Notes sit at y -18 with scale 9. Rests are scaled 1.4 times (12.6) and sit at y
                // -2 for a quarter or -5 otherwise.
                float localPositionY, multiplier;

                if (!note.IsRest) {
                    localPositionY = -18f;
                    multiplier = 1f;
                }
                else {
                    localPositionY = note.Length.Type == LengthType.Quarter ? -2 : -5;
                    multiplier = 1.4f;
                }

                var noteScale = new Vector3(9, 9, 1) * multiplier;
                // The note's slot index is NoteObjects.Count before this note is added. So the Add
                // below must come after this line, or every note would shift one slot.
                var localPosition = new Vector3(25 * (draggableNoteGroup.NoteObjects.Count - middleIndex) + widthAdjustment, localPositionY, 0);
                var noteObj = CreateNoteForDraggableNoteGroup(note, draggableNoteGroup.transform, localPosition, noteScale, sheetConfig, dynamicConfig, layer, layerStr);

                // Rests shorter than a quarter are re-laid with the palette constants (spot height
                // 10, scale 15.6, x step 0.18). CopyNote uses the same constants.
                if (note.IsRest && (int)note.Length.Type < (int)LengthType.Quarter) {
                    CalculateRestQuaverPosition(noteObj, 10, 15.6f, 0.18f);
                }

                draggableNoteGroup.NoteObjects.Add(noteObj);
                ReplaceSpriteRenderersWithImages_Note(noteObj);

                // Palette notes are dragged through the UI, so the 2D collider from the pooled
                // note is removed.
                GameObject.Destroy(noteObj.GetComponent<Collider2D>());
            }

            // The beams are parented to the group transform and converted to Images, matching the
            // notes.
            if (draggableNoteGroup.NoteObjects.Count > 1 || isSingleNoteWithBeam) {
                SetupBeamsInDraggableNoteGroup(draggableNoteGroup.NoteObjects, dynamicConfig.Skinner,
                    layer, layerStr, draggableNoteGroup.transform, true);
            }

            // The tuplet is built with no parent, so it stays under whatever FiguresTupletizer
            // gives it.
            if (draggableNoteGroup.NoteObjects[0].Note.Length.TimeModification != null) {
                SetupTupletsInDraggableNoteGroup(draggableNoteGroup.NoteObjects, dynamicConfig.Skinner, layer, layerStr, null, true);
            }
        }
    }

    /// <summary>
    /// Empty layout slot, 35 by 57, that only adds spacing between palette sections.
    /// </summary>
    private static void CreateSeparatorInMenu(Transform parent) {
        var separatorGo = new GameObject("Separator");
        separatorGo.transform.SetParent(parent, false);
        var layoutElement = separatorGo.AddComponent<LayoutElement>();

        layoutElement.minWidth = 35f;
        layoutElement.minHeight = 57f;
    }

    /// <summary>
    /// Copies sourceNote into a pooled note object under parent, then applies position, tilt, rest
    /// scaling, tag, layer, a raised sorting order and the note face. The tag and layer reach the
    /// note and its direct children only, not deeper descendants.
    /// </summary>
    public static NoteObject CreateNoteForDraggableNoteGroup(Note sourceNote, Transform parent, Vector3 localPosition, Vector3 localScale, SheetConfig sheetConfig, DynamicValuesConfig dynamicConfig, int layer, string tag = null) {
        var noteObj = CopyNote(sourceNote, parent, localScale, dynamicConfig.Skinner, dynamicConfig.SkinType);
        noteObj.transform.localPosition = localPosition;

        // The rotation is passed by ref, so TiltNote may change the local variable; the result is
        // not read again here.
        var rot = dynamicConfig.DoTiltNotes ? sheetConfig.NoteTiltRotation : Quaternion.identity;
        noteObj.TiltNote(ref rot);

        if (sourceNote.IsRest) {
            ScaleRest(noteObj);
        }

        var go = noteObj.gameObject;

        if (tag != null) {
            go.tag = tag;
        }

        go.layer = layer;

        for (int i = 0; i < go.transform.childCount; i++) {
            var childGo = go.transform.GetChild(i).gameObject;

            if (tag != null) {
                childGo.tag = tag;
            }

            childGo.layer = layer;
        }

        // Raised by 100 so palette figures sort above other sprites with the same sorting
        // settings.
        IncreaseSpriteRenderersDepth(noteObj);
        noteObj.SetNoteFace(ScoreSettings.Active.UseNoteFaces, ScoreSettings.Active.UseNoteAnimations,
            !ScoreSettings.Active.UseNoteColors, forceNoteFace: true);

        return noteObj;
    }

    /// <summary>
    /// Computes beam groups for the given notes as one run, creates the beams and lays them out. It
    /// then tags, layers and skins every beam object hanging off the first note. Without a time
    /// signature, 4/4 is used for the grouping.
    /// </summary>
    public static void SetupBeamsInDraggableNoteGroup(List<NoteObject> noteObjects, SheetSkinner skinner, int layer, string tag = null, Transform parent = null, bool replaceSpriteRenderers = false, TimeSignature timeSignature = null) {
        if (timeSignature == null) {
            timeSignature = new TimeSignature(4, 4);
        }

        // The Note list is built from the note objects in their list order, so the beam groups'
        // indices match noteObjects.
        var beamGroups = Measure.CalculateBeams(new List<Note>(noteObjects.Map(n => n.Note)), timeSignature);
        FiguresBeamer.CreateBeams(noteObjects, beamGroups, false);
        FiguresBeamer.PositionBeams(noteObjects, beamGroups, null, null, true);

        if (parent != null) {
            // Only noteObjects[0].Beams is walked, both here and below. Beams stored on other
            // notes are neither reparented nor skinned.
            foreach (var beamObj in noteObjects[0].Beams) {
                beamObj.transform.SetParent(parent);
            }
        }

        foreach (var beamObj in noteObjects[0].Beams) {
            if (tag != null) {
                beamObj.gameObject.tag = tag;
            }

            beamObj.gameObject.layer = layer;

            // Tag and layer are pushed down the full child tree, unlike
            // CreateNoteForDraggableNoteGroup, which stops at direct children.
            foreach (var childTransform in beamObj.transform.IterateChildrenRecursively()) {
                if (tag != null) {
                    childTransform.gameObject.tag = tag;
                }

                childTransform.gameObject.layer = layer;
            }

            beamObj.Skin(skinner);

            // UI palettes need Images; world-space uses keep the SpriteRenderers and only raise
            // their sorting order.
            if (replaceSpriteRenderers) {
                ReplaceSpriteRenderersWithImages_Beam(beamObj);
            }
            else {
                IncreaseSpriteRenderersDepth(beamObj);
            }
        }
    }

    /// <summary>
    /// Treats the whole list, index 0 to Count-1, as one tuplet: it creates it, positions it from
    /// the first note, nudges it, then tags, layers and skins it and removes its collider. The
    /// tuplet transform is stored on the first note's Tuplet field.
    /// </summary>
    public static void SetupTupletsInDraggableNoteGroup(List<NoteObject> noteObjects, SheetSkinner skinner, int layer, string tag = null, Transform parent = null, bool replaceSpriteRenderers = false) {
        IndexRange indexRange = new IndexRange(0, noteObjects.Count - 1);

        var tupletObj = FiguresTupletizer.InstantiateTuplet(noteObjects, indexRange);
        // The first note gets an all-zero GlobalNoteIndex before PositionTuplet receives it as its
        // reference note.
        noteObjects[0].NoteIndex = new GlobalNoteIndex(0, 0, 0, 0);
        tupletObj.PositionTuplet(noteObjects, indexRange, noteObjects[0], true);

        var noteObj = noteObjects[0];
        var tupletTransform = tupletObj.transform;
        // Fixed nudge of -0.5 in y and +0.45 in x from where PositionTuplet placed it.
        tupletTransform.AddToLocalPositionY(-0.5f);
        tupletTransform.AddToLocalPositionX(0.45f);
        noteObj.Tuplet = tupletTransform;

        // SetParent with worldPositionStays false keeps the local position just set, relative to
        // the new parent.
        if (parent != null) {
            noteObj.Tuplet.SetParent(parent, false);
        }

        foreach (var childTransform in tupletTransform.IterateChildrenRecursively()) {
            if (tag != null) {
                childTransform.gameObject.tag = tag;
            }

            childTransform.gameObject.layer = layer;
        }

        tupletObj.Skin(skinner);

        if (replaceSpriteRenderers) {
            ReplaceSpriteRenderersWithImages_InChildren(tupletObj.gameObject);
        }
        else {
            IncreaseSpriteRenderersDepth(tupletObj);
        }

        GameObject.Destroy(tupletObj.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Adds a separator, then one draggable palette slot per decorator type in array order. Ties
    /// are skipped. Each slot gets a decorator built by CreateDecoratorObject, whose sprite is then
    /// shown as a UI Image.
    /// </summary>
    public static void CreateDecoratorsInMenu(DecoratorType[] decoratorTypes, Transform parent, DynamicValuesConfig config) {
        var prefab = Resources.Load<GameObject>("Prefabs/Draggable Menu Decorator");
        CreateSeparatorInMenu(parent);

        var layerStr = "Menu Figures";
        var layer = LayerMask.NameToLayer("UI");

        foreach (var type in decoratorTypes) {
            if (type == DecoratorType.Tie) {
                continue;
            }

            // Naturals use scale 33, dots 36, and every other type 48.
            var scale = type switch {
                DecoratorType.Natural => new Vector3(33, 33, 1),
                DecoratorType.Dot => new Vector3(36, 36, 1),
                _ => new Vector3(48, 48, 1),
            };

            // Declared as Vector2, so the z of each Vector3 is dropped. It is passed on as a
            // Vector3 with z 0.
            Vector2 localPosition = type switch {
                DecoratorType.Flat => new Vector3(0, 0, 0),
                DecoratorType.Sharp => new Vector3(0, -7, 0),
                DecoratorType.Natural => new Vector3(0, -9, 0),
                DecoratorType.Dot => new Vector3(0, -9, 0),
                DecoratorType.Slur => new Vector3(0, -3, 0),
                _ => Vector3.zero,
            };

            var go = UnityEngine.Object.Instantiate(prefab);
            var draggableDecorator = go.GetComponent<DraggableMenuDecorator>();
            draggableDecorator.transform.SetParent(parent, false);
            draggableDecorator.Type = type;
            draggableDecorator.Decorator = CreateDecoratorObject(type, config.Skinner,
                draggableDecorator.transform, localPosition, scale, layer, layerStr);

            var layoutElement = go.GetComponent<LayoutElement>();
            // Slurs take a wider slot (55) than the other decorators (35).
            layoutElement.minWidth = layoutElement.preferredWidth = (type == DecoratorType.Slur) ? 55f : 35f;
            layoutElement.minHeight = layoutElement.preferredHeight = 57f;

            // Only the decorator's own SpriteRenderer is converted, not any renderers on its
            // children.
            ReplaceSpriteRendererWithImage(draggableDecorator.Decorator.GetComponent<SpriteRenderer>());
            GameObject.Destroy(draggableDecorator.Decorator.GetComponent<Collider2D>());
        }
    }

    /// <summary>
    /// Dims and blocks only the decorators whose type is in the set; all others are left as they
    /// are. Passing isEnabled true undoes an earlier disable for the same set.
    /// </summary>
    public static void SetEnabledMenuDecorators(Transform parent, HashSet<DecoratorType> decoratorsToDisableInRhythmicSheetMode, bool isEnabled) {
        var draggableDecorators = parent.GetComponentsInChildren<DraggableMenuDecorator>();
        foreach (var dec in draggableDecorators) {
            if (decoratorsToDisableInRhythmicSheetMode.Contains(dec.Type)) {
                var canvasGroup = dec.GetComponent<CanvasGroup>();

                // A CanvasGroup is added the first time a matching decorator is toggled and reused
                // afterwards.
                if (canvasGroup == null) {
                    canvasGroup = dec.gameObject.AddComponent<CanvasGroup>();
                }

                canvasGroup.blocksRaycasts = isEnabled;
                canvasGroup.interactable = isEnabled;
                // Disabled decorators stay visible at 30% opacity, and raycasts and interaction
                // are off.
                canvasGroup.alpha = isEnabled ? 1f : 0.3f;
            }
        }
    }

    /// <summary>
    /// Builds a draggable decorator on a fresh GameObject, not the palette prefab. It keeps
    /// SpriteRenderers, raised by 100 in sorting order, and gives no layout element, so it suits
    /// world-space use.
    /// </summary>
    public static DraggableMenuDecorator CreateDraggableDecorator(DecoratorType type, string name, Transform parent,
        SheetSkinner skinner, Vector3 position, Vector3 scale, int layer, string tag = null) {
        var go = new GameObject(name);
        var draggableDec = go.AddComponent<DraggableMenuDecorator>();
        draggableDec.transform.SetParent(parent, false);

        if (tag != null) {
            draggableDec.gameObject.tag = tag;
        }

        draggableDec.gameObject.layer = layer;

        draggableDec.Type = type;
        draggableDec.Decorator = CreateDecoratorObject(type, skinner, draggableDec.transform, position, scale, layer, tag);
        IncreaseSpriteRenderersDepth(draggableDec);

        return draggableDec;
    }

    /// <summary>
    /// Takes a decorator of the given type from its pool, loads its skin sprite, and parents,
    /// scales and positions it. The position is shifted so an off-centre sprite pivot still lines
    /// up. Tie, or any type without a case, throws ArgumentException.
    /// </summary>
    private static DecoratorObject CreateDecoratorObject(DecoratorType type, SheetSkinner skinner, Transform parent, Vector3 position, Vector3 scale, int layer, string tag = null) {
        DecoratorObject decObj;
        SpriteRenderer spriteRenderer;

        switch (type) {
            case DecoratorType.Sharp:
                decObj = ScorePools.Sharps.GetWithoutActivating();
                spriteRenderer = decObj.GetComponent<SpriteRenderer>();
                skinner.LoadSharp(spriteRenderer);
                break;
            case DecoratorType.Flat:
                decObj = ScorePools.Flats.GetWithoutActivating();
                spriteRenderer = decObj.GetComponent<SpriteRenderer>();
                skinner.LoadFlat(spriteRenderer);
                break;
            case DecoratorType.Natural:
                decObj = ScorePools.Naturals.GetWithoutActivating();
                spriteRenderer = decObj.GetComponent<SpriteRenderer>();
                skinner.LoadNatural(spriteRenderer);
                break;
            case DecoratorType.Dot:
                decObj = ScorePools.Dots.GetWithoutActivating();
                spriteRenderer = decObj.GetComponent<SpriteRenderer>();
                skinner.LoadDot(spriteRenderer);
                break;
            case DecoratorType.Slur:
                decObj = ScorePools.Slurs.GetWithoutActivating();
                spriteRenderer = decObj.GetComponent<SpriteRenderer>();
                skinner.LoadSlur(spriteRenderer);
                // Slurs have their world rotation reset, so any rotation left on a pooled slur is
                // cleared.
                decObj.transform.rotation = Quaternion.identity;
                break;
            default:
                throw new System.ArgumentException("Called CreateDecorator with invalid type " + type.ToString());
        }

        decObj.transform.SetParent(parent, false);
        decObj.transform.localScale = scale;
        // Moves x by how far the pivot is from the sprite's horizontal middle, times the scale.
        // For example, a pivot at x 0 on a 100-pixel-wide sprite at scale 48 moves x by -(0.5 - 0)
        // * 48 = -24. A centred pivot moves nothing.
        position.x -= (0.5f - spriteRenderer.sprite.pivot.x / spriteRenderer.sprite.rect.width) * scale.x;
        decObj.transform.localPosition = position;

        if (tag != null) {
            decObj.tag = tag;
        }

        decObj.gameObject.layer = layer;

        return decObj;
    }

    /// <summary>
    /// Creates one note object per entry in measure.Notes, keeping that order, and returns them.
    /// Entries are single notes, rests or chord containers holding one child per chord note.
    /// Accidentals are decided in reading order through one shared dictionary, so a sign appears
    /// only when the alter differs from the one in effect. When the sheet config asks for them,
    /// beam and tuplet groups are computed and stored on measureObj, and their objects created.
    /// </summary>
    public static List<NoteObject> InstantiateNotesInMeasure(MeasureObject measureObj, int measureIndex, SheetConfig sheetConfig, DynamicValuesConfig config) {
        var measure = measureObj.Measure;
        List<NoteObject> thisMeasureNoteObjects = new List<NoteObject>();
        var previousAlterForPitch = CreatePreviousAlterForPitchDictionary(measure);

        for (int i = 0; i < measure.Notes.Count; i++) {
            var note = measure.Notes[i];

            if (note.IsChord) {
                var chordNote = ScorePools.ChordNotes.GetWithoutActivating();
                chordNote.transform.SetParent(config.Parent, false);
                chordNote.Note = note;
                // A chord container uses -1 as its in-chord index; its children use 0 upward.
                chordNote.NoteIndex = new GlobalNoteIndex(measureObj.StaffIndexInScore, measureIndex, i, -1);
                chordNote.ChordNoteObjects = new List<NoteObject>();
                thisMeasureNoteObjects.Add(chordNote);

                var noteCount = note.ChordNotes.Count;
                for (int j = 0; j < noteCount; j++) {
                    var singleNote = note.ChordNotes[j];
                    // Each chord member updates the shared dictionary in turn. A later member of
                    // the same step and octave is compared against the earlier member's alter.
                    int lastAlter = CalculateLastAlterForPitch(measure, previousAlterForPitch, singleNote.Pitch);

                    var newNoteObj = InstantiateNote(chordNote.transform, singleNote, measureObj.StaffIndexInScore,
                        measureIndex, i, j, lastAlter, config);
                    newNoteObj.transform.SetLocalScaleXAndKeepAspect2D(sheetConfig.NoteScale);

                    chordNote.ChordNoteObjects.Add(newNoteObj);

                    var isFinalChordNote = j == noteCount - 1;
                    // In rhythmic-sheet mode only the last chord member stays active, so a chord
                    // shows as one figure.
                    if (ScoreSettings.Active.UseRhythmicSheet && !isFinalChordNote) {
                        newNoteObj.gameObject.SetActive(false);
                    }
                }
            }
            else {
                int lastAlter;

                if (note.IsRest) {
                    // Rests never touch the dictionary, and InstantiateNote ignores the alter for
                    // rests.
                    lastAlter = 0;
                }
                else {
                    lastAlter = CalculateLastAlterForPitch(measure, previousAlterForPitch, note.Pitch);
                }

                var newNoteObj = InstantiateNote(config.Parent, measure.Notes[i], measureObj.StaffIndexInScore,
                    measureIndex, i, -1, lastAlter, config);
                newNoteObj.transform.SetLocalScaleXAndKeepAspect2D(sheetConfig.NoteScale);
                thisMeasureNoteObjects.Add(newNoteObj);
            }
        }

        // Beams and tuplets are built after the loop because their groups index into the complete
        // list.
        if (sheetConfig.DrawBeams) {
            measureObj.BeamGroups = measure.CalculateBeams();
            FiguresBeamer.CreateBeams(thisMeasureNoteObjects, measureObj.BeamGroups, true);
        }

        if (sheetConfig.DrawTuplets) {
            measureObj.TupletGroups = measure.CalculateTuplets();
            FiguresTupletizer.InstantiateTuplets(thisMeasureNoteObjects, measureObj.TupletGroups);
        }

        return thisMeasureNoteObjects;
    }

    /// <summary>
    /// Recomputes accidentals for a measure whose note objects already exist, walking notes in the
    /// same order as InstantiateNotesInMeasure with a fresh dictionary. Rests are skipped.
    /// measureObj.NoteObjects must line up index for index with measure.Notes.
    /// </summary>
    public static void ReloadAccidentalsInMeasure(MeasureObject measureObj) {
        var measure = measureObj.Measure;
        var previousAlterForPitch = CreatePreviousAlterForPitchDictionary(measure);

        for (int i = 0; i < measure.Notes.Count; i++) {
            if (measure[i].IsRest) {
                continue;
            }
            else if (measure[i].IsChord) {
                var chordNoteObj = measureObj.NoteObjects[i];
                for (int j = 0; j < chordNoteObj.ChordNoteObjects.Count; j++) {
                    ReloadAccidentalsInMeasure_Auxiliar(chordNoteObj.ChordNoteObjects[j], measure, previousAlterForPitch);
                }
            }
            else {
                ReloadAccidentalsInMeasure_Auxiliar(measureObj.NoteObjects[i], measure, previousAlterForPitch);
            }
        }
    }

    /// <summary>
    /// If the note's alter differs from the alter in effect, it keeps an existing sign of the
    /// matching type or replaces it. Otherwise any sign is removed. AlterToDecoratorType throws for
    /// alters other than -1, 0 and 1.
    /// </summary>
    private static void ReloadAccidentalsInMeasure_Auxiliar(NoteObject noteObj, Measure measure, Dictionary<Pitch, int> previousAlterForPitch) {
        var currentLastAlter = CalculateLastAlterForPitch(measure, previousAlterForPitch, noteObj.Note.Pitch);
        var noteAlter = noteObj.Note.Pitch.Alter;

        if (currentLastAlter != noteAlter) {
            if (noteObj.Alter == null || noteObj.Alter.Type != AlterToDecoratorType(noteAlter)) {
                noteObj.DestroyAlter();
                CreateAlterSignForNote(noteObj, noteAlter);
            }
        }
        else {
            noteObj.DestroyAlter();
        }
    }

    /// <summary>
    /// Places every note object in the measure. First it builds a flat list of positions: one entry
    /// per single note, and one per chord member. x comes from config.Position plus NoteOffsets[j],
    /// and y takes the next value from noteOffsetsInY. So noteOffsetsInY needs one value per single
    /// note, counting each chord member. It then sets stems, tails, colliders, dots and extra
    /// lines, and positions beams and tuplets last.
    /// </summary>
    public static void PositionNotesInMeasure(MeasureObject measureObj, List<float> noteOffsetsInY, SheetConfig sheetConfig, DynamicValuesConfig config) {
        List<Vector3> noteObjectsPositions = new List<Vector3>();
        int noteOffsetsInYIndex = 0;

        for (int j = 0; j < measureObj.NoteObjects.Count; j++) {
            Vector3 position = config.Position;
            position.x += measureObj.NoteOffsets[j];

            int notesInChord = measureObj.NoteObjects[j].Note.GetNoteCount();

            // A chord with 3 notes pushes 3 positions that share x and consume 3 consecutive y
            // offsets.
            while (notesInChord-- > 0) {
                Vector3 posForNoteObject = position;
                posForNoteObject.y += noteOffsetsInY[noteOffsetsInYIndex++];
                noteObjectsPositions.Add(posForNoteObject);
            }
        }

        // BeamGroups must have been set by InstantiateNotesInMeasure; a null value fails in the
        // foreach.
        var beamGroups = measureObj.BeamGroups;
        var noteObjectBeams = new IndexRange[measureObj.NoteObjects.Count];

        // Each note covered by a sub-beam under key 1 is mapped to that range. A note with an
        // entry there counts as beamed and keeps the stem and tail chosen by the beam code.
        foreach (var beam in beamGroups) {
            if (beam.Contains(1)) {
                foreach (var subBeam in beam[1]) {
                    for (int noteIndex = subBeam.First; noteIndex <= subBeam.Last; noteIndex++) {
                        noteObjectBeams[noteIndex] = subBeam;
                    }
                }
            }
        }

        bool useRhythmicSheet = ScoreSettings.Active.UseRhythmicSheet;
        // Index into the flat positions list; it advances once per single note or chord member,
        // not once per note object.
        int chordIndex = 0;

        for (int i = 0; i < measureObj.NoteObjects.Count; i++) {
            var noteObj = measureObj.NoteObjects[i];
            bool hasBeam = noteObjectBeams[i] != null;

            if (noteObj.IsChord) {
                // The chord container takes the x of its first member and y 0; members carry their
                // own y with x 0 relative to it.
                Vector3 baseNotePos = noteObjectsPositions[chordIndex];
                baseNotePos.y = 0;
                noteObj.transform.localPosition = baseNotePos;

                var noteCount = noteObj.ChordNoteObjects.Count;
                for (int j = 0; j < noteCount; j++) {
                    Vector3 position = noteObjectsPositions[chordIndex];
                    position.x = 0;
                    if (useRhythmicSheet) {
                        position.y = 0;
                    }

                    NoteObject chordNoteObject = noteObj.ChordNoteObjects[j];
                    PositionNote(chordNoteObject, position, sheetConfig, config, false);
                    chordNoteObject.SetUpSimpleNoteCollider(0f);
                    chordIndex++;
                }

                if (!hasBeam) {
                    bool inverted = !useRhythmicSheet && Staff.IsStemDown(noteObj.Note, measureObj.Measure.Clef);
                    noteObj.SetInverted(inverted);
                    // Tail length 4 * 0.665 = 2.66, negated when the stem points down. Stems
                    // always point up in rhythmic mode.
                    const float A2_STEPS = 4 * 0.665f;
                    var tailPos = noteObj.ScaleChordTail(A2_STEPS * (inverted ? -1 : 1), true);
                    noteObj.PositionChordNotes();
                    noteObj.SetUpChordCollider(tailPos);
                }

                // Called with the container's y. placeLinesBehindNotes handles chords through each
                // member's own y.
                placeLinesBehindNotes(noteObj, noteObj.transform.localPosition.y, sheetConfig, config);

                if (noteObj.Note.Length.IsDotted) {
                    CalculateAndSetChordNotesDotsPositions(noteObj, sheetConfig, useRhythmicSheet);
                }
            }
            else {
                Vector3 position = noteObjectsPositions[chordIndex];
                if (useRhythmicSheet) {
                    position.y = 0;
                }

                // Only non-beamed notes on a pitched sheet have their direction set from their
                // height. Beamed notes are left for PositionBeams.
                PositionNote(noteObj, position, sheetConfig, config, !useRhythmicSheet && !hasBeam);

                if (noteObj.Note.Length.IsDotted) {
                    // Placed after PositionNote because the dot's y depends on the note's final
                    // local y.
                    noteObj.Dot.transform.SetLocalPositionXY(sheetConfig.DotObjectOffsetX, CalculateNoteDotPositionY(noteObj, sheetConfig));
                }

                placeLinesBehindNotes(noteObj, noteObj.transform.localPosition.y, sheetConfig, config);
                chordIndex++;

                if (noteObj.Note.IsRest) {
                    noteObj.SetUpRestCollider();
                }

                if (!hasBeam && !noteObj.Note.IsRest) {
                    // The collider always gets the signed tail length. The tail is only rescaled
                    // on a pitched sheet; in rhythmic mode the length stays +2.66.
                    float A2_STEPS = 2.66f;
                    if (!useRhythmicSheet) {
                        if (Staff.IsStemDown(noteObj.Note, measureObj.Measure.Clef)) {
                            A2_STEPS *= -1;
                        }

                        noteObj.ScaleSimpleTail(A2_STEPS, true);
                    }

                    noteObj.SetUpSimpleNoteCollider(A2_STEPS);
                }
            }
        }

        if (sheetConfig.DrawBeams) {
            FiguresBeamer.PositionBeams(measureObj.NoteObjects, beamGroups, measureObj.Measure.Notes, measureObj.Measure.Clef, !useRhythmicSheet);
        }

        if (sheetConfig.DrawTuplets) {
            FiguresTupletizer.PositionTuplets(measureObj, measureObj.TupletGroups, !useRhythmicSheet);
        }
    }

    /// <summary>
    /// Gives the dot's local y in the note's own scaled space. For a rest, the result is one note
    /// spot above the note's origin, minus the rest's y. For a note, it is 0 when the note's spot
    /// index round(y / HeightOfNoteSpots) is odd. When the index is even, the dot moves one spot
    /// up, or down if asked. For example, with spot height 10 and y 20 the index is 2, so the
    /// result is ±10 / scale.y; with y 10 the index is 1, so the result is 0.
    /// </summary>
    public static float CalculateNoteDotPositionY(NoteObject noteObj, SheetConfig sheetConfig, bool shouldPositionBelowNote = false) {
        var noteObjTransform = noteObj.transform;
        var unitySpaceNoteSpotHeight = sheetConfig.HeightOfNoteSpots / noteObjTransform.localScale.y;
        var unitySpaceNoteObjLocalPositionY = noteObjTransform.localPosition.y;

        if (noteObj.Note.IsRest) {
            return unitySpaceNoteSpotHeight - unitySpaceNoteObjLocalPositionY / noteObjTransform.localScale.y;
        }

        // For negative y, C# % keeps the sign (for example -1 % 2 is -1), so odd negative indices
        // also return 0.
        var mod = Mathf.Round(unitySpaceNoteObjLocalPositionY / sheetConfig.HeightOfNoteSpots) % 2;

        if (mod != 0) {
            return 0;
        }

        return shouldPositionBelowNote ? -unitySpaceNoteSpotHeight : unitySpaceNoteSpotHeight;
    }

    /// <summary>
    /// Picks dot x offsets for chord members that sit in the main column and for those moved
    /// sideways. They default to D and 2 * D, where D is DotObjectOffsetX. Members at x 0 are
    /// skipped. If the first member off that column is at positive x, the two offsets swap, so
    /// main-column dots clear the moved notes. If it is at negative x, the defaults stay.
    /// </summary>
    public static void CalculateValuesForDotOffsetX(NoteObject noteObj, SheetConfig sheetConfig, bool dotAlwaysAboveNote, out float dotOffsetForBaseNotes, out float dotOffsetForMovedNotes) {
        if (dotAlwaysAboveNote) {
            dotOffsetForBaseNotes = sheetConfig.DotObjectOffsetX;
            dotOffsetForMovedNotes = sheetConfig.DotObjectOffsetX;
        }
        else {
            var noteCount = noteObj.ChordNoteObjects.Count;
            dotOffsetForBaseNotes = sheetConfig.DotObjectOffsetX;
            dotOffsetForMovedNotes = 2 * sheetConfig.DotObjectOffsetX;

            for (int j = 0; j < noteCount; j++) {
                var childPos = (Vector2)noteObj.ChordNoteObjects[j].transform.localPosition;

                if (childPos.x < 0) {
                    break;
                }
                else if (childPos.x > 0) {
                    dotOffsetForBaseNotes = dotOffsetForMovedNotes;
                    dotOffsetForMovedNotes = sheetConfig.DotObjectOffsetX;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets each chord member's dot position. The y comes from CalculateNoteDotPositionY, and a set
    /// of spot indices already used by dots lets a clashing dot drop below its note. With
    /// calculatePositionForOneNote, nothing is moved: the y for indexToReturn is returned once
    /// reached, and 0 is returned if it never is. Members before that index still claim spots, so
    /// the same clashes apply.
    /// </summary>
    public static float CalculateAndSetChordNotesDotsPositions(NoteObject noteObj, SheetConfig sheetConfig, bool dotAlwaysAboveNote, bool calculatePositionForOneNote = false, int indexToReturn = -1) {
        var dotOffsetForBaseNotes = 0f;
        var dotOffsetForMovedNotes = 0f;
        bool calculatedOffsets = false;

        var noteCount = noteObj.ChordNoteObjects.Count;
        var hashSet = new HashSet<float>();

        for (int i = 0; i < noteCount; i++) {
            var note = noteObj.ChordNoteObjects[i];
            var positionY = CalculateNoteDotPositionY(note, sheetConfig);

            if (!dotAlwaysAboveNote) {
                var currentIndex = Mathf.Round(note.transform.localPosition.y / sheetConfig.HeightOfNoteSpots);
                var indexToTest = currentIndex;

                // A non-zero y means the dot moved one spot up, so it occupies currentIndex + 1.
                if (positionY != 0) {
                    indexToTest += 1;
                }

                if (!hashSet.Contains(indexToTest)) {
                    hashSet.Add(indexToTest);
                }
                else if (currentIndex % 2 == 0) {
                    positionY = CalculateNoteDotPositionY(note, sheetConfig, shouldPositionBelowNote: true);
                    var realIndex = indexToTest - 2;
                    hashSet.Add(realIndex);
                }
            }

            if (!calculatePositionForOneNote) {
                if (!calculatedOffsets) {
                    CalculateValuesForDotOffsetX(noteObj, sheetConfig, dotAlwaysAboveNote,
                        out dotOffsetForBaseNotes, out dotOffsetForMovedNotes);
                    calculatedOffsets = true;
                }

                // Members off x 0 get the moved offset and the rest get the base offset. The x
                // offsets are computed once, on the first member.
                note.Dot.transform.SetLocalPositionXY(note.transform.localPosition.x != 0 ?
                    dotOffsetForMovedNotes : dotOffsetForBaseNotes, positionY);
            }
            else if (indexToReturn == i) {
                return positionY;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the local y for a rest by length. A whole rest gets 1.85 * -0.20810 * noteScale,
    /// plus two spots on a pitched sheet. A half rest gets 1.85 * 0.21081 * noteScale. Rests
    /// shorter than a quarter have their tops laid out first. Any other length gives 0.
    /// </summary>
    public static float CalculateRestPosition(NoteObject restObj, float heightOfNoteSpots, float noteScale) {
        if (restObj.Note.Length.Type == LengthType.Whole) {
            var resultingY = CalculateScaleRest(restObj.Note).y * -0.20810f * noteScale;
            if (!ScoreSettings.Active.UseRhythmicSheet) {
                resultingY += 2 * heightOfNoteSpots;
            }
            return resultingY;
        }
        else if (restObj.Note.Length.Type == LengthType.Half) {
            return CalculateScaleRest(restObj.Note).y * 0.21081f * noteScale;
        }
        else if ((int)restObj.Note.Length.Type < (int)LengthType.Quarter) {
            CalculateRestQuaverPosition(restObj, heightOfNoteSpots, noteScale, 0.23f);
            // Unary minus binds before the integer division. With 3 tops, -3 / 2 = -1, giving -2
            // spots; with 2 tops also -2 spots; with 1 top, 0.
            return -restObj.RestQuaverTopRenderers.Count / 2 * 2 * heightOfNoteSpots;
        }

        return 0;
    }

    /// <summary>
    /// Puts the rest body at y -1.008 and steps each top by xOffset in x and two note spots,
    /// converted by noteScale, in y. With the palette values (10, 15.6, 0.18), top 1 lands at x
    /// 0.18 and y 0.19 + 20 / 15.6 ≈ 1.47.
    /// </summary>
    private static void CalculateRestQuaverPosition(NoteObject restObj, float heightOfNoteSpots, float noteScale, float xOffset) {
        restObj.BodyTransform.SetLocalPositionY(-1.008f);
        var topSpriteRect = restObj.RestQuaverTopRenderers[0].sprite.bounds;

        for (int i = 0; i < restObj.RestQuaverTopRenderers.Count; i++) {
            restObj.RestQuaverTopRenderers[i].transform.SetLocalPositionXY(xOffset * i, 0.19f +
                ((2 * heightOfNoteSpots) / noteScale) * i);
        }
    }

    /// <summary>
    /// Takes a pooled rest or note and gives it a copy of noteToCopy built with the Note copy
    /// constructor. Short rests get their tops built and laid out with the palette constants, then
    /// the object is scaled, parented and skinned.
    /// </summary>
    private static NoteObject CopyNote(Note noteToCopy, Transform parent, Vector3 scale, SheetSkinner skinner, SheetSkinType skinType) {
        NoteObject noteObj = noteToCopy.IsRest ? ScorePools.Rests.GetWithoutActivating()
            : ScorePools.Notes.GetWithoutActivating();
        noteObj.Note = new Note(noteToCopy);

        if (noteObj.Note.IsRest && (int)noteObj.Note.Length.Type < (int)LengthType.Quarter) {
            InstantiateRestQuaver(noteObj, noteObj.Note);
            CalculateRestQuaverPosition(noteObj, 10, 15.6f, 0.18f);
        }

        // The scale is set before SetParent; with worldPositionStays false it is kept as the local
        // scale.
        noteObj.transform.localScale = scale;
        noteObj.transform.SetParent(parent, false);
        noteObj.Skin(skinner, skinType, true);
        return noteObj;
    }

    /// <summary>
    /// Keeps the SpriteRenderer component but disables it, and shows the same sprite and colour
    /// through a UI Image. The Image takes no raycasts, so it does not catch pointer events itself.
    /// </summary>
    private static Image ReplaceSpriteRendererWithImage(SpriteRenderer spriteRenderer) {
        var savedSprite = spriteRenderer.sprite;
        spriteRenderer.enabled = false;
        var image = spriteRenderer.gameObject.AddComponent<Image>();
        image.sprite = savedSprite;
        image.color = spriteRenderer.color;
        image.raycastTarget = false;
        return image;
    }

    private static void ReplaceSpriteRenderersWithImages_InChildren(GameObject go) {
        var spritesRenderers = go.GetComponentsInChildren<SpriteRenderer>();

        foreach (var spriteRenderer in spritesRenderers) {
            ReplaceSpriteRendererWithImage(spriteRenderer);
        }
    }

    /// <summary>
    /// After the renderers are converted, re-reads the note's direct child transforms by name into
    /// its cached fields. Eyes and tail fields are only set for non-rests.
    /// </summary>
    private static void ReplaceSpriteRenderersWithImages_Note(NoteObject noteObj) {
        var spritesRenderers = noteObj.GetComponentsInChildren<SpriteRenderer>();

        foreach (var spriteRenderer in spritesRenderers) {
            ReplaceSpriteRendererWithImage(spriteRenderer);

            noteObj.BodyTransform = noteObj.transform.Find("Body");

            if (!noteObj.Note.IsRest) {
                noteObj.EyesTransform = noteObj.transform.Find("Eyes");
                noteObj.TailTransform = noteObj.transform.Find("Tail");
                noteObj.TailTopTransform = noteObj.transform.Find("TailTop");
            }
        }
    }

    private static void ReplaceSpriteRenderersWithImages_Beam(BeamObject beamObj) {
        ReplaceSpriteRenderersWithImages_InChildren(beamObj.gameObject);
        beamObj.BodyTransform = beamObj.transform.Find("Beam");
        beamObj.LeftTransform = beamObj.transform.Find("Beam Left");
        beamObj.RightTransform = beamObj.transform.Find("Beam Right");
    }

    /// <summary>
    /// Returns the alter in effect for this step and octave before the note, then records the
    /// note's alter as the new one. The first time a step is seen, the key signature gives +1 for
    /// sharp keys or -1 for flat keys if it affects that step, else 0. Example: with Fifths 2 and
    /// the key affecting F, a first F with alter 1 returns 1 (no sign). A following F with alter 0
    /// returns 1 (a natural is drawn) and stores 0.
    /// </summary>
    private static int CalculateLastAlterForPitch(Measure measure, Dictionary<Pitch, int> previousAlterForPitch, Pitch pitch) {
        if (!previousAlterForPitch.ContainsKey(pitch)) {
            if (measure.KeySignature.AffectsStep(pitch.Step)) {
                previousAlterForPitch[pitch] = measure.KeySignature.Fifths > 0 ? 1 : -1;
            }
            else {
                previousAlterForPitch[pitch] = 0;
            }
        }

        var prevPrevAlter = previousAlterForPitch[pitch];

        if (previousAlterForPitch[pitch] != pitch.Alter) {
            previousAlterForPitch[pitch] = pitch.Alter;
        }

        return prevPrevAlter;
    }

    /// <summary>
    /// Keys compare by octave and step only, so a sharp and a natural on the same staff position
    /// share one entry.
    /// </summary>
    public static Dictionary<Pitch, int> CreatePreviousAlterForPitchDictionary(Measure measure) {
        var measurePitchComparer = new FuncEqualityComparer<Pitch>(
            (p1, p2) => { return p1.Octave == p2.Octave && p1.Step == p2.Step; },
            (p) => { return Pitch.SpecialHashCode(p); }
        );
        return new Dictionary<Pitch, int>(measure.Notes.Count, measurePitchComparer);
    }

    /// <summary>
    /// Adds, moves or removes the extra lines behind a note that lies past ±6 note spots. For a
    /// single note, lines are rebuilt when it is at or past the edge. They are also rebuilt when it
    /// is up to one spot inside while holding exactly one line, which removes that line. Otherwise
    /// all its lines are dropped. For a chord, one sweep runs forward from the first member and one
    /// backward from the last. Members between where the two sweeps stop lose their lines.
    /// </summary>
    public static void placeLinesBehindNotes(NoteObject noteObj, float noteObjLocalPositionY, SheetConfig sheetConfig, DynamicValuesConfig config) {
        if (!noteObj.IsChord) {
            bool noteIsOutsideBounds = CalculateDistanceFromEdges(noteObj, noteObjLocalPositionY, sheetConfig,
                out float distFromEdges, out int numExistingLines);

            // The 0.001 margins absorb float error, so a note exactly on the edge still counts as
            // at it.
            if (distFromEdges >= -0.001 || (distFromEdges >= (-sheetConfig.HeightOfNoteSpots - 0.001) && numExistingLines == 1)) {
                CreateAndDeleteSingleLinesBehindNotes(noteObj, noteObjLocalPositionY, sheetConfig, config, distFromEdges,
                    numExistingLines);
            }
            else if (distFromEdges < 0.001 && numExistingLines > 0) {
                DestroyExtraLines(noteObj, numExistingLines);
            }
        }
        else {
            int upperIndex = noteObj.ChordNoteObjects.Count - 1;
            int lowerIndex = 0;

            SweepChordNotesBeyondEdges(noteObj.ChordNoteObjects, sheetConfig, config, 0, 1, (int i) => {
                return i <= (noteObj.ChordNoteObjects.Count - 1);
            }, ref upperIndex);

            SweepChordNotesBeyondEdges(noteObj.ChordNoteObjects, sheetConfig, config,
                noteObj.ChordNoteObjects.Count - 1, -1, (int i) => {
                    // The backward sweep stops at upperIndex, so it never revisits members the
                    // forward sweep already handled.
                    return i >= upperIndex;
                }, ref lowerIndex);

            for (int j = upperIndex; j <= lowerIndex; j++) {
                CalculateDistanceFromEdges(noteObj.ChordNoteObjects[j], noteObj.ChordNoteObjects[j].transform.localPosition.y, sheetConfig, out _, out int numExistingLines);

                if (numExistingLines > 0) {
                    DestroyExtraLines(noteObj.ChordNoteObjects[j], numExistingLines);
                }
            }
        }
    }

    /// <summary>
    /// Adds 100 to the sorting order of every SpriteRenderer and SortingGroup on comp and its
    /// children. The change is relative, so calling it twice adds 200.
    /// </summary>
    public static void IncreaseSpriteRenderersDepth(Component comp) {
        SpriteRenderer[] spriteRenderers = comp.GetComponentsInChildren<SpriteRenderer>();

        foreach (var spriteRenderer in spriteRenderers) {
            spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 100;
        }

        var sortingGroups = comp.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>();

        foreach (var sortingGroup in sortingGroups) {
            sortingGroup.sortingOrder += 100;
        }
    }

    /// <summary>
    /// Takes a pooled rest or note, links it to note and to its index in the score, and adds pieces
    /// as needed. Short rests get their tops and every rest is scaled. A non-rest gets an
    /// accidental when its alter differs from previousAlter, and a dotted note gets a pooled dot
    /// linked both ways.
    /// </summary>
    private static NoteObject InstantiateNote(Transform parent, Note note, int staffIndexInScore, int measureIndex, int noteIndex, int noteIndexInChord, int previousAlter, DynamicValuesConfig config) {
        NoteObject noteObj = null;

        if (note.IsRest) {
            noteObj = ScorePools.Rests.GetWithoutActivating();

            if ((int)note.Length.Type < (int)LengthType.Quarter) {
                InstantiateRestQuaver(noteObj, note);
            }
        }
        else {
            noteObj = ScorePools.Notes.GetWithoutActivating();
        }

        noteObj.transform.SetParent(parent, false);
        noteObj.Note = note;
        noteObj.NoteIndex = new GlobalNoteIndex(staffIndexInScore, measureIndex, noteIndex, noteIndexInChord);

        if (note.IsRest) {
            ScaleRest(noteObj);
        }
        else if (previousAlter != note.Pitch.Alter) {
            CreateAlterSignForNote(noteObj, note.Pitch.Alter);
        }

        if (note.Length.IsDotted) {
            var dotObj = ScorePools.Dots.GetWithoutActivating();
            dotObj.transform.SetParent(noteObj.transform, false);
            noteObj.Dot = dotObj;
            dotObj.NoteObject = noteObj;
        }

        noteObj.SetNoteFace(ScoreSettings.Active.UseNoteFaces, ScoreSettings.Active.UseNoteAnimations,
            !ScoreSettings.Active.UseNoteColors, forceNoteFace: false);

        return noteObj;
    }

    private static void InstantiateRestQuaver(NoteObject noteObj, Note note) {
        noteObj.RestQuaverTopRenderers = new List<SpriteRenderer>();
        var quavers = ScorePools.RestQuaverTopsParents.GetWithoutActivating();
        quavers.SetParent(noteObj.transform, false);
        noteObj.BodyTransform.SetParent(quavers, false);

        // One top per enum step below Quarter; for example, a length two steps below Quarter gets
        // two tops.
        int count = (int)LengthType.Quarter - (int)note.Length.Type;

        for (int i = 0; i < count; i++) {
            var quaver = ScorePools.RestQuaverTops.GetWithoutActivating();
            var spriteRenderer = quaver.GetComponent<SpriteRenderer>();
            // Sorting orders run -1, 0, 1 and so on, so later tops draw over earlier ones.
            spriteRenderer.sortingOrder = i - 1;
            noteObj.RestQuaverTopRenderers.Add(spriteRenderer);

            quaver.transform.SetParent(quavers, false);
        }
    }

    /// <summary>
    /// Attaches a pooled natural for alter 0, a sharp for any positive alter, or a flat for any
    /// negative one. Rhythmic sheets never get accidentals.
    /// </summary>
    private static void CreateAlterSignForNote(NoteObject noteObj, int noteAlter) {
        if (ScoreSettings.Active.UseRhythmicSheet) {
            return;
        }

        DecoratorObject alterObj;

        if (noteAlter == 0) {
            alterObj = ScorePools.Naturals.GetWithoutActivating();
        }
        else if (noteAlter > 0) {
            alterObj = ScorePools.Sharps.GetWithoutActivating();
        }
        else {
            alterObj = ScorePools.Flats.GetWithoutActivating();
        }

        alterObj.transform.SetParent(noteObj.transform, false);
        noteObj.Alter = alterObj;
        alterObj.NoteObject = noteObj;
    }

    /// <summary>
    /// Sets the local position. Notes get a body rotation of 20 degrees when tilting, else none,
    /// and are flipped when at or above config.Position.y and shouldSetInverted is set. Rests may
    /// instead get a y from CalculateRestPosition.
    /// </summary>
    private static void PositionNote(NoteObject noteObj, Vector3 localPosition, SheetConfig sheetConfig, DynamicValuesConfig config, bool shouldSetInverted) {
        if (!noteObj.Note.IsRest) {
            noteObj.transform.localPosition = localPosition;

            if (config.DoTiltNotes) {
                // rotation is world space, so the tilt ignores any rotation on the parents.
                noteObj.BodyTransform.rotation = Quaternion.Euler(0, 0, 20);
            }
            else {
                noteObj.BodyTransform.rotation = Quaternion.identity;
            }

            if (shouldSetInverted) {
                bool invertNote = noteObj.transform.localPosition.y >= config.Position.y;
                noteObj.SetInverted(invertNote);
            }
        }
        else {
            noteObj.transform.localPosition = localPosition;

            if (sheetConfig.DoRepositionRests) {
                float restPosition = CalculateRestPosition(noteObj, sheetConfig.HeightOfNoteSpots, sheetConfig.NoteScale);
                noteObj.transform.SetLocalPositionY(restPosition);
            }
        }
    }


    /// <summary>
    /// Walks chord members from initialIndex by valueToIncrement while conditionToStop holds. On
    /// the forward pass it continues while members are at y ≥ 0; on the backward pass, while they
    /// are at y &lt; 0. In both it also needs distFromEdges &gt; -1. Lines are drawn for the first
    /// member. They are also drawn for the first member whose x differs from the one before, which
    /// then ends the sweep. Members in the same column as the one before only drop their own lines.
    /// indexToStop is left just past the last member handled, or on the member that failed the
    /// test.
    /// </summary>
    private static void SweepChordNotesBeyondEdges(List<NoteObject> chordNoteObjects, SheetConfig sheetConfig,
        DynamicValuesConfig config, int initialIndex, int valueToIncrement, System.Func<int, bool> conditionToStop, ref int indexToStop) {
        var previousX = chordNoteObjects[initialIndex].transform.localPosition.x;

        for (int j = initialIndex; conditionToStop(j); j += valueToIncrement) {
            var currentX = chordNoteObjects[j].transform.localPosition.x;
            var noteIsOutsideBounds = CalculateDistanceFromEdges(chordNoteObjects[j],
                chordNoteObjects[j].transform.localPosition.y, sheetConfig, out float distFromEdges,
                out int numExistingLines);

            if ((valueToIncrement == 1 ? noteIsOutsideBounds : !noteIsOutsideBounds) && distFromEdges > -1f) {
                if (j == initialIndex || previousX != currentX) {
                    CreateAndDeleteSingleLinesBehindNotes(chordNoteObjects[j], chordNoteObjects[j].transform.localPosition.y, sheetConfig, config, distFromEdges, numExistingLines);

                    if (previousX != currentX) {
                        indexToStop = j + valueToIncrement;
                        break;
                    }
                }
                else if (numExistingLines > 0) {
                    DestroyExtraLines(chordNoteObjects[j], numExistingLines);
                }
            }
            else {
                indexToStop = j;
                break;
            }

            indexToStop = j + valueToIncrement;
            previousX = currentX;
        }
    }

    /// <summary>
    /// Returns true when y ≥ 0, and gives how far y lies beyond 6 note spots on its own side:
    /// positive outside, negative inside. For example, with spot height 10, y 70 gives 10 and y -50
    /// gives -10. It also reports how many lines the note holds, 0 when its list is null.
    /// </summary>
    private static bool CalculateDistanceFromEdges(NoteObject noteObject, float noteObjectPositionY,
        SheetConfig sheetConfig, out float distFromEdges, out int numExistingLines) {
        distFromEdges = -1f;
        var noteIsOutsideBounds = false;

        if (noteObjectPositionY >= 0) {
            noteIsOutsideBounds = true;
            distFromEdges = noteObjectPositionY - 6 * sheetConfig.HeightOfNoteSpots;
        }
        else if (noteObjectPositionY < 0) {
            distFromEdges = -6 * sheetConfig.HeightOfNoteSpots - noteObjectPositionY;
        }

        numExistingLines = (noteObject.LinesBehind == null) ? 0 : noteObject.LinesBehind.Count;
        return noteIsOutsideBounds;
    }

    /// <summary>
    /// Makes the line count match 1 + round(dist / spot height) / 2, then positions the lines. With
    /// spot height 10: dist 0 gives 1 line, dist 20 gives 2, dist 10 gives 1. A note just inside
    /// the edge that holds exactly one line loses it and returns.
    /// </summary>
    private static void CreateAndDeleteSingleLinesBehindNotes(NoteObject noteObj, float noteObjPositionY, SheetConfig sheetConfig, DynamicValuesConfig config, float distFromEdges, int numExistingLines) {
        if (distFromEdges < 0 && numExistingLines == 1) {
            DestroyExtraLines(noteObj, 1);
            return;
        }

        int interval = Mathf.RoundToInt(distFromEdges / sheetConfig.HeightOfNoteSpots);
        int numLinesToAdd = 1 + interval / 2 - numExistingLines;

        if (numLinesToAdd < 0) {
            DestroyExtraLines(noteObj, -numLinesToAdd);
        }
        else if (numLinesToAdd > 0) {
            InstantiateExtraLines(noteObj, numLinesToAdd, sheetConfig);
        }

        if (noteObj.LinesBehind != null) {
            var directionMult = noteObjPositionY < 0f ? 1 : -1;
            PositionExtraLines(noteObj, interval, directionMult, sheetConfig.HeightOfNoteSpots,
                noteObj.transform.localScale.y);
        }
    }

    /// <summary>
    /// Returns lines from the end of the list to the pool. An emptied list is set back to null,
    /// which other code reads as no lines. The list must not be null when lines are to be removed.
    /// </summary>
    private static void DestroyExtraLines(NoteObject noteObj, int nLinesToDestroy) {
        while (nLinesToDestroy-- > 0) {
            Transform lastChild = noteObj.LinesBehind.Last();
            noteObj.LinesBehind.RemoveLast();
            ScorePools.LinesBehind.AddWithoutDeactivating(lastChild);
        }

        if (noteObj.LinesBehind.Count == 0) {
            noteObj.LinesBehind = null;
        }
    }

    private static void InstantiateExtraLines(NoteObject noteObj, int nLinesToCreate, SheetConfig sheetConfig) {
        if (noteObj.LinesBehind == null) {
            noteObj.LinesBehind = new List<Transform>();
        }

        while (nLinesToCreate-- > 0) {
            var lineTransform = ScorePools.LinesBehind.GetWithoutActivating();
            lineTransform.SetParent(noteObj.transform, false);
            lineTransform.GetComponent<SpriteRenderer>().color = sheetConfig.StaffLineColor;
            noteObj.LinesBehind.Add(lineTransform);
        }
    }

    /// <summary>
    /// Stacks lines two spots apart, moving toward the staff: up (+1) for notes below 0, down (-1)
    /// for notes at or above 0. An odd interval starts one spot off. Each y is divided by the
    /// note's scale because the lines are its children. For example, interval 3, direction -1 and
    /// spot height 10 give -10 and -30 before scaling.
    /// </summary>
    private static void PositionExtraLines(NoteObject noteObj, int interval, int directionMult, float noteSpotHeight, float scale) {
        float posCorrectionY = 0;

        if (interval % 2 == 1) {
            posCorrectionY += directionMult * noteSpotHeight;
        }

        for (int i = 0; i < noteObj.LinesBehind.Count; i++) {
            noteObj.LinesBehind[i].SetLocalPositionY(posCorrectionY / scale);
            posCorrectionY += directionMult * 2 * noteSpotHeight;
        }
    }

    /// <summary>
    /// Applies the length-based rest scale to the body and, for rests shorter than a quarter, to
    /// each top.
    /// </summary>
    private static void ScaleRest(NoteObject restObj) {
        var scaleRest = CalculateScaleRest(restObj.Note);
        restObj.BodyTransform.localScale = scaleRest;

        if ((int)restObj.Note.Length.Type < (int)LengthType.Quarter) {
            foreach (var sp in restObj.RestQuaverTopRenderers) {
                sp.transform.localScale = scaleRest;
            }
        }
    }

    /// <summary>
    /// Whole and half rests use 1.85, quarters 3.6, and every shorter length 4, with z always 1.
    /// </summary>
    private static Vector3 CalculateScaleRest(Note note) {
        Vector2 vec;

        if (note.Length.Type == LengthType.Whole) {
            vec = new Vector2(1.85f, 1.85f);
        }
        else if (note.Length.Type == LengthType.Half) {
            vec = new Vector2(1.85f, 1.85f);
        }
        else if (note.Length.Type == LengthType.Quarter) {
            vec = new Vector2(3.6f, 3.6f);
        }
        else {
            vec = new Vector2(4, 4);
        }

        return new Vector3(vec.x, vec.y, 1);
    }

    private static DecoratorType AlterToDecoratorType(int alter) {
        switch (alter) {
            case (-1):
                return DecoratorType.Flat;

            case (0):
                return DecoratorType.Natural;

            case (1):
                return DecoratorType.Sharp;

            default:
                throw new System.Exception("AlterToDecoratorType called with invalid value: " + alter);
        }
    }
}
