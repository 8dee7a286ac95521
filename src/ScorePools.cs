/*
 * Keeps one global object pool for each kind of score element. Initialize makes the shared "Pool"
 * parent object once and then builds every pool through ResetPools. Each pool gets a factory that
 * clones a ScorePrefabs prefab, plus the same generic activate and deactivate delegates;
 * deactivating hides the object and moves it under the pool parent. The Disable and Deactivate
 * methods run DeactivateUnusedObjects on groups of pools, and the tie and slur pools are kept
 * apart from the main sweep so they can be handled separately.
 */
using UnityEngine;
using System;

public static class ScorePools
{
    /// <summary>
    /// Shared parent for deactivated pooled objects; it is also the flag that Initialize checks to
    /// see whether setup has already run.
    /// </summary>
    private static Transform poolParent;
    public static ObjectPool<StaffObject> StaffObjects;
    public static ObjectPool<Transform> StavesTextures;
    public static ObjectPool<MeasureObject> MeasureObjects;
    public static ObjectPool<Transform> SheetBackgrounds;
    public static ObjectPool<Transform> Texts;
    public static ObjectPool<BracketObject> Brackets;
    public static ObjectPool<PartObject> PartObjects;
    public static ObjectPool<NoteObject> Notes;
    public static ObjectPool<NoteObject> Rests;
    public static ObjectPool<Transform> RestQuaverTops;
    public static ObjectPool<Transform> RestQuaverTopsParents;
    public static ObjectPool<NoteObject> ChordNotes;
    public static ObjectPool<SpriteRenderer> MeasureHighlights;
    public static ObjectPool<ClefObject> Clefs;
    public static ObjectPool<SpriteRenderer> OctaveChanges;
    public static ObjectPool<BpmObject> Bpms;
    public static ObjectPool<TimeSignatureObject> TimeSignatures;
    public static ObjectPool<KeySignatureObject> KeySignatures;
    public static ObjectPool<KeySignatureDecorator> KeySignatureSharps;
    public static ObjectPool<KeySignatureDecorator> KeySignatureFlats;
    public static ObjectPool<KeySignatureDecorator> KeySignatureNaturals;
    public static ObjectPool<RepeatEndingObject> RepeatEndings;
    public static ObjectPool<RepeatSignObject> RepeatSigns;
    public static ObjectPool<ScoreEndSignObject> ScoreEndSigns;
    public static ObjectPool<Transform> SimpleMeasureBars;
    public static ObjectPool<TupletObject> Tuplets;
    public static ObjectPool<BeamObject> Beams;
    public static ObjectPool<Transform> LinesBehind;
    public static ObjectPool<DecoratorObject> Sharps;
    public static ObjectPool<DecoratorObject> Flats;
    public static ObjectPool<DecoratorObject> Naturals;
    public static ObjectPool<DecoratorObject> Dots;
    public static ObjectPool<DecoratorObject> Ties;
    public static ObjectPool<DecoratorObject> Slurs;
    public static ObjectPool<NoteObjectAnimatedBody> AnimatedNotesBodies;

    /// <summary>
    /// Safe to call more than once: after the first call, later calls return without rebuilding the
    /// pools.
    /// </summary>
    public static void Initialize()
    {
        // Unity's overloaded comparison also treats a destroyed parent as null, so in that case a
        // new parent and new pools are created.
        if (poolParent != null)
        {
            // Already initialized
            return;
        }
        poolParent = new GameObject("Pool").transform;
        // The parent is created before the pools so the deactivate delegate has somewhere to move
        // objects.
        ResetPools();
    }

    /// <summary>
    /// Every pool field is replaced with a new pool. Objects held by the previous pools are neither
    /// destroyed nor deactivated here. If this runs before Initialize, poolParent is null, and
    /// deactivated objects are moved to the scene root instead.
    /// </summary>
    public static void ResetPools()
    {
        // Each pool gets a factory lambda that clones one prefab and returns the wanted component,
        // plus the shared activate and deactivate methods, whose type argument is inferred from
        // the pool's element type.
        StaffObjects = new ObjectPool<StaffObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Staff).GetComponent<StaffObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        StavesTextures = new ObjectPool<Transform>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.StaffTexture).transform;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        MeasureObjects = new ObjectPool<MeasureObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Measure).GetComponent<MeasureObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        SheetBackgrounds = new ObjectPool<Transform>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.SheetBackground).transform;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Texts = new ObjectPool<Transform>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Text).transform;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Brackets = new ObjectPool<BracketObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Bracket).GetComponent<BracketObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        PartObjects = new ObjectPool<PartObject>(() =>
        {
            // The prefab field is already typed, so Instantiate returns a PartObject clone
            // directly and GetComponent is not needed. The same holds for clefs, BPM, time and key
            // signatures, key-signature decorators and the decorator pools.
            return UnityEngine.Object.Instantiate(ScorePrefabs.PartObject);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Notes = new ObjectPool<NoteObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Note).GetComponent<NoteObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Rests = new ObjectPool<NoteObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Rest).GetComponent<NoteObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        RestQuaverTops = new ObjectPool<Transform>(() =>
        {
            // This prefab is a Transform, so the clone is returned as it is.
            return UnityEngine.Object.Instantiate(ScorePrefabs.RestQuaverTops);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        RestQuaverTopsParents = new ObjectPool<Transform>(() =>
        {
            // No prefab is used: each parent is an empty GameObject, named so it can be picked out
            // in the hierarchy.
            var t = new GameObject().transform;
            t.name = "Rest Quaver Tops Parent";
            return t;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        ChordNotes = new ObjectPool<NoteObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.NoteChord).GetComponent<NoteObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        MeasureHighlights = new ObjectPool<SpriteRenderer>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.MeasureHighlight).GetComponent<SpriteRenderer>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Clefs = new ObjectPool<ClefObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Clef);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        OctaveChanges = new ObjectPool<SpriteRenderer>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.OctaveChange).GetComponent<SpriteRenderer>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Bpms = new ObjectPool<BpmObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Bpm);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        TimeSignatures = new ObjectPool<TimeSignatureObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.TimeSignature);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        KeySignatures = new ObjectPool<KeySignatureObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.KeySignature);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        KeySignatureSharps = new ObjectPool<KeySignatureDecorator>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.KeySignatureSharp);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        KeySignatureFlats = new ObjectPool<KeySignatureDecorator>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.KeySignatureFlat);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        KeySignatureNaturals = new ObjectPool<KeySignatureDecorator>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.KeySignatureNatural);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        RepeatEndings = new ObjectPool<RepeatEndingObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.RepeatEnding).GetComponent<RepeatEndingObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        RepeatSigns = new ObjectPool<RepeatSignObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.RepeatSign).GetComponent<RepeatSignObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        ScoreEndSigns = new ObjectPool<ScoreEndSignObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.ScoreEndSign).GetComponent<ScoreEndSignObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        SimpleMeasureBars = new ObjectPool<Transform>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.MeasureBar).transform;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Tuplets = new ObjectPool<TupletObject>(() =>
        {
            // A tuplet is built as a composite. Two brackets are cloned straight from the Bracket
            // prefab instead of taken from the Brackets pool, so they stay with this tuplet for
            // its whole pooled life and are the ones InstantiateTuplet switches on and off.
            TupletObject obj = UnityEngine.Object.Instantiate(ScorePrefabs.Tuplet).GetComponent<TupletObject>();
            Transform t = obj.transform;
            obj.LeftBracket = UnityEngine.Object.Instantiate(ScorePrefabs.Bracket).GetComponent<BracketObject>();
            // The left bracket is set up with the tuplet transform and the flags true, false, and
            // the right bracket with false, true.
            obj.LeftBracket.Setup(t, true, false);
            obj.RightBracket = UnityEngine.Object.Instantiate(ScorePrefabs.Bracket).GetComponent<BracketObject>();
            obj.RightBracket.Setup(t, false, true);
            return obj;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Beams = new ObjectPool<BeamObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Beam).GetComponent<BeamObject>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        LinesBehind = new ObjectPool<Transform>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.LineBehind).transform;
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Sharps = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Sharp);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Flats = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Flat);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Naturals = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Natural);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Dots = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Dot);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Ties = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Tie);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        Slurs = new ObjectPool<DecoratorObject>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.Slur);
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
        AnimatedNotesBodies = new ObjectPool<NoteObjectAnimatedBody>(() =>
        {
            return UnityEngine.Object.Instantiate(ScorePrefabs.AnimatedNotesBodies).GetComponent<NoteObjectAnimatedBody>();
        }, GenericActivateObjectFunc, GenericDeactivateObjectFunc);
    }

    /// <summary>
    /// Sweeps every pool except Ties and Slurs. The clef, key-signature and accidental pools go
    /// through their group helpers below, so adding a pool means adding it here or to a helper.
    /// </summary>
    public static void DisableUnusedObjectsExceptTiesAndSlurs()
    {
        StaffObjects.DeactivateUnusedObjects();
        StavesTextures.DeactivateUnusedObjects();
        MeasureObjects.DeactivateUnusedObjects();
        SheetBackgrounds.DeactivateUnusedObjects();
        Texts.DeactivateUnusedObjects();
        Brackets.DeactivateUnusedObjects();
        PartObjects.DeactivateUnusedObjects();
        Notes.DeactivateUnusedObjects();
        Rests.DeactivateUnusedObjects();
        RestQuaverTops.DeactivateUnusedObjects();
        RestQuaverTopsParents.DeactivateUnusedObjects();
        ChordNotes.DeactivateUnusedObjects();
        MeasureHighlights.DeactivateUnusedObjects();
        DeactivateUnusedClefObjects();
        Bpms.DeactivateUnusedObjects();
        TimeSignatures.DeactivateUnusedObjects();
        DeactivateUnusedKeySignatureObjects();
        RepeatEndings.DeactivateUnusedObjects();
        RepeatSigns.DeactivateUnusedObjects();
        ScoreEndSigns.DeactivateUnusedObjects();
        SimpleMeasureBars.DeactivateUnusedObjects();
        Tuplets.DeactivateUnusedObjects();
        Beams.DeactivateUnusedObjects();
        LinesBehind.DeactivateUnusedObjects();
        DisableUnusedAlterObjects();
        Dots.DeactivateUnusedObjects();
        AnimatedNotesBodies.DeactivateUnusedObjects();
    }

    /// <summary>
    /// Ties and slurs are swept only by this method, so a caller that wants them cleared must call
    /// it as well as the main sweep.
    /// </summary>
    public static void DisableUnusedTieAndSlurObjects()
    {
        Ties.DeactivateUnusedObjects();
        Slurs.DeactivateUnusedObjects();
    }

    /// <summary>
    /// Groups the three accidental pools (sharps, flats and naturals) so they can be swept without
    /// touching the others.
    /// </summary>
    public static void DisableUnusedAlterObjects()
    {
        Sharps.DeactivateUnusedObjects();
        Flats.DeactivateUnusedObjects();
        Naturals.DeactivateUnusedObjects();
    }

    /// <summary>
    /// A clef and its octave-change marks are swept together.
    /// </summary>
    public static void DeactivateUnusedClefObjects()
    {
        Clefs.DeactivateUnusedObjects();
        OctaveChanges.DeactivateUnusedObjects();
    }

    /// <summary>
    /// Covers the key-signature objects and all three of their decorator pools.
    /// </summary>
    public static void DeactivateUnusedKeySignatureObjects()
    {
        KeySignatures.DeactivateUnusedObjects();
        KeySignatureSharps.DeactivateUnusedObjects();
        KeySignatureFlats.DeactivateUnusedObjects();
        KeySignatureNaturals.DeactivateUnusedObjects();
    }

    /// <summary>
    /// T is limited to Component so the method can reach gameObject. The same generic method serves
    /// every pool.
    /// </summary>
    private static void GenericActivateObjectFunc<T>(T obj)
        where T : Component
    {
        obj.gameObject.SetActive(true);
    }

    private static void GenericDeactivateObjectFunc<T>(T obj)
        where T : Component
    {
        // The object is deactivated first and then moved under poolParent. worldPositionStays is
        // false, so its local position, rotation and scale are kept for the next use.
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(poolParent, false);
    }
}
