/*
 * Gives static access to the sheet's prefab assets, each loaded from a Resources path the first
 * time its property is read. Every property checks its private static field with ?? and, when the
 * field is null, calls Resources.Load and stores the result, so each prefab is loaded once and the
 * same reference is returned after that. If a path finds nothing, Resources.Load returns null, the
 * field stays null and the next read tries again. Properties typed as a component return that
 * component from the loaded prefab, or null when it has none.
 */
using UnityEngine;

public static class ScorePrefabs {
    /// <summary>
    /// Backing caches, one per property; being private, they are written only by the properties
    /// below and nothing here clears them, so they hold their references for as long as the static
    /// state lives.
    /// </summary>
    private static GameObject _note;
    private static GameObject _noteChord;
    private static GameObject _rest;
    private static Transform _restQuaverTops;
    private static DecoratorObject _flat;
    private static DecoratorObject _sharp;
    private static DecoratorObject _natural;
    private static DecoratorObject _dot;
    private static DecoratorObject _tie;
    private static DecoratorObject _slur;
    private static GameObject _lineBehind;
    private static GameObject _tuplet;
    private static GameObject _beam;
    private static GameObject _animatedNotesBodies;
    private static GameObject _horizontalLine;
    private static GameObject _measureBar;
    private static GameObject _repeatSign;
    private static GameObject _scoreEndSign;
    private static GameObject _repeatEnding;
    private static GameObject _bracket;
    private static GameObject _measureHighlight;
    private static GameObject _SoftHighlight;
    private static GameObject _text; 
    private static ClefObject _clef;
    private static GameObject _octaveChange;
    private static BpmObject _bpm;
    private static KeySignatureObject _keySignature;
    private static KeySignatureDecorator _keySignatureFlat; 
    private static KeySignatureDecorator _keySignatureSharp; 
    private static KeySignatureDecorator _keySignatureNatural; 
    private static TimeSignatureObject _timeSignature;
    private static PartObject _partObject;
    private static GameObject _repeatDot;
    private static GameObject _horizontalThinLine;
    private static GameObject _sheetBackground;
    private static GameObject _measure;
    private static GameObject _staff;
    private static GameObject _staffTexture;
    private static GeneralHighlightObject _generalHighlight;
    private static GameObject _noteHighlight;

    /// <summary>
    /// Note-level prefabs come from Sheet/Note Prefabs, and the chord variant is a separate prefab
    /// from the single note. Moving or renaming an asset breaks only the property holding its path,
    /// which then returns null.
    /// </summary>
    public static GameObject Note => _note ?? (_note = Resources.Load<GameObject>("Sheet/Note Prefabs/Note Object"));
    public static GameObject NoteChord => _noteChord ?? (_noteChord = Resources.Load<GameObject>("Sheet/Note Prefabs/Note Object (Chord)"));
    public static GameObject Rest => _rest ?? (_rest = Resources.Load<GameObject>("Sheet/Note Prefabs/Rest Object"));
    /// <summary>
    /// Loaded as a Transform, so callers get the prefab's transform rather than its GameObject.
    /// </summary>
    public static Transform RestQuaverTops => _restQuaverTops ?? (_restQuaverTops = Resources.Load<Transform>("Sheet/Note Prefabs/Rest Quaver Top"));
    /// <summary>
    /// Decorator prefabs are typed as DecoratorObject, so instantiating one gives back the
    /// component without a GetComponent call.
    /// </summary>
    public static DecoratorObject Flat => _flat ?? (_flat = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Flat"));
    public static DecoratorObject Sharp => _sharp ?? (_sharp = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Sharp"));
    public static DecoratorObject Natural => _natural ?? (_natural = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Natural"));
    public static DecoratorObject Dot => _dot ?? (_dot = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Dot"));
    public static DecoratorObject Tie => _tie ?? (_tie = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Tie"));
    public static DecoratorObject Slur => _slur ?? (_slur = Resources.Load<DecoratorObject>("Sheet/Note Prefabs/Slur"));
    public static GameObject LineBehind => _lineBehind ?? (_lineBehind = Resources.Load<GameObject>("Sheet/Note Prefabs/Line Behind"));
    public static GameObject Tuplet => _tuplet ?? (_tuplet = Resources.Load<GameObject>("Sheet/Note Prefabs/Tuplet"));
    public static GameObject Beam => _beam ?? (_beam = Resources.Load<GameObject>("Sheet/Note Prefabs/Beam"));
    public static GameObject AnimatedNotesBodies => _animatedNotesBodies ?? (_animatedNotesBodies = Resources.Load<GameObject>("Sheet/Note Prefabs/Animated Note Body"));

    /// <summary>
    /// Staff, measure and layout prefabs are loaded from Sheet/Sheet Prefabs.
    /// </summary>
    public static GameObject HorizontalLine => _horizontalLine ?? (_horizontalLine = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Horizontal Thin Line Prefab"));
    public static GameObject MeasureBar => _measureBar ?? (_measureBar = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Measure Bar Prefab"));
    public static GameObject RepeatSign => _repeatSign ?? (_repeatSign = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Repeat Sign Prefab"));
    public static GameObject ScoreEndSign => _scoreEndSign ?? (_scoreEndSign = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Score End Sign Prefab"));
    public static GameObject RepeatEnding => _repeatEnding ?? (_repeatEnding = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Repeat Ending Prefab"));
    public static GameObject Bracket => _bracket ?? (_bracket = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Bracket Prefab"));
    public static GameObject MeasureHighlight => _measureHighlight ?? (_measureHighlight = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Measure Highlight Prefab"));
    public static GameObject SoftHighlight => _SoftHighlight ?? (_SoftHighlight = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Soft Highlight Prefab"));
    public static GameObject Text => _text ?? (_text = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Text Prefab"));
    /// <summary>
    /// Clef and Bpm are typed loads, like the decorators, and return ClefObject and BpmObject
    /// directly.
    /// </summary>
    public static ClefObject Clef => _clef ?? (_clef = Resources.Load<ClefObject>("Sheet/Sheet Prefabs/Clef Prefab"));
    public static GameObject OctaveChange => _octaveChange ?? (_octaveChange = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Octave Change Prefab"));
    public static BpmObject Bpm => _bpm ?? (_bpm = Resources.Load<BpmObject>("Sheet/Sheet Prefabs/Bpm Prefab"));
    /// <summary>
    /// The key signature container is typed as KeySignatureObject, apart from its per-accidental
    /// symbols below.
    /// </summary>
    public static KeySignatureObject KeySignature => _keySignature ?? (_keySignature = Resources.Load<KeySignatureObject>("Sheet/Sheet Prefabs/Key Signature Prefab"));
    /// <summary>
    /// Three key signature symbol prefabs, one per accidental, each typed as KeySignatureDecorator.
    /// </summary>
    public static KeySignatureDecorator KeySignatureFlat => _keySignatureFlat ?? (_keySignatureFlat = Resources.Load<KeySignatureDecorator>("Sheet/Sheet Prefabs/Key Signature Flat"));
    public static KeySignatureDecorator KeySignatureSharp => _keySignatureSharp ?? (_keySignatureSharp = Resources.Load<KeySignatureDecorator>("Sheet/Sheet Prefabs/Key Signature Sharp"));
    public static KeySignatureDecorator KeySignatureNatural => _keySignatureNatural ?? (_keySignatureNatural = Resources.Load<KeySignatureDecorator>("Sheet/Sheet Prefabs/Key Signature Natural"));
    /// <summary>
    /// TimeSignature and PartObject are typed loads as well; the other sheet prefabs here are plain
    /// GameObjects.
    /// </summary>
    public static TimeSignatureObject TimeSignature => _timeSignature ?? (_timeSignature = Resources.Load<TimeSignatureObject>("Sheet/Sheet Prefabs/Time Signature Prefab"));
    public static PartObject PartObject => _partObject ?? (_partObject = Resources.Load<PartObject>("Sheet/Sheet Prefabs/Part Object Prefab"));
    public static GameObject RepeatDot => _repeatDot ?? (_repeatDot = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Repeat Dot Prefab"));
    public static GameObject HorizontalThinLine => _horizontalThinLine ?? (_horizontalThinLine = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Horizontal Thin Line Prefab"));
    public static GameObject SheetBackground => _sheetBackground ?? (_sheetBackground = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Sheet Background Prefab"));
    public static GameObject Measure => _measure ?? (_measure = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Measure Object Prefab"));
    public static GameObject Staff => _staff ?? (_staff = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Staff Prefab"));
    public static GameObject StaffTexture => _staffTexture ?? (_staffTexture = Resources.Load<GameObject>("Sheet/Sheet Prefabs/Staff Texture Prefab"));

    /// <summary>
    /// Both highlight prefabs come from the note prefab folder, not the sheet folder.
    /// </summary>
    public static GeneralHighlightObject GeneralHighlight => _generalHighlight ?? (_generalHighlight = Resources.Load<GeneralHighlightObject>("Sheet/Note Prefabs/General Highlight"));
    public static GameObject NoteHighlight => _noteHighlight ?? (_noteHighlight = Resources.Load<GameObject>("Sheet/Note Prefabs/Note Highlight"));
}
