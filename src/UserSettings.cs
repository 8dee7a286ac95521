/*
 * Holds one user's preferences and keeps them as indented JSON in Users/<name>/settings.json, with
 * the static Active holding the profile in use. Json.NET writes the public fields and properties
 * plus the color strings marked with JsonProperty. On load it assigns through the property
 * setters, so reading a profile raises the same change events and language load as editing a
 * setting. Serialization callbacks turn the custom note colors into hex strings before a write and
 * back into a seven-entry Color array after a read. Initialize and Load set Active, while Create
 * only builds and saves a new profile.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnifiedIO;
using System.Collections.Generic;

[Serializable]
public class UserSettings {
  /// <summary>
  /// Initialize looks for and creates this profile, so its folder is Users/Default.
  /// </summary>
  public const string DEFAULT_USER_NAME = "Default";
  public const string USERS_FOLDER = "Users";
  public const string USER_FILE = "settings.json";

  /// <summary>
  /// The profile in use; Load sets it to null when reading or parsing fails.
  /// </summary>
  [NonSerialized]
  public static UserSettings Active;

  /// <summary>
  /// Also names the profile's folder, so Save writes to Users/&lt;Name&gt;/settings.json.
  /// </summary>
  public string Name;

  /// <summary>
  /// Save overwrites this with the running program's version number just before each write.
  /// </summary>
  public int ProgramVersion;

  // General
  public bool AutoOpenPlaybackLibrary = false;

  // Paths
  public string LastImportPath;
  public string LastExportPath;

  /// <summary>
  /// Starts empty, so a profile file without this entry still gives a usable set.
  /// </summary>
  public System.Collections.Generic.HashSet<string> UniqueEvents = new System.Collections.Generic.HashSet<string>();

  private LanguageZone language;
  /// <summary>
  /// The setter calls the global Language class to load the texts, so any assignment switches the
  /// loaded language, including one made while a profile is being read; global:: is needed because
  /// this property has the same name as that class.
  /// </summary>
  public LanguageZone Language {
    get { return this.language; }
    set {
      this.language = value;
      global::Language.Load(this.language, false);
    }
  }

  /// <summary>
  /// The volume fields themselves are not written, but their public properties are, so volumes
  /// are saved and loaded (through the setters, which raise their events).
  /// </summary>
  [NonSerialized]
  private float notesVolume;
  /// <summary>
  /// Clamps to the range 0 to 1 and raises the event only on a real change; for example, 1.5
  /// becomes 1 and raises nothing if the volume was already 1. Since the field starts at 0, loading
  /// a 0 raises no event.
  /// </summary>
  public float NotesVolume {
    get { return this.notesVolume; }
    set {
      value = Mathf.Clamp01(value);
      if (this.notesVolume != value) {
        this.notesVolume = value;
        Events.Raise(new NotesVolumeChangeEvent { Volume = value });
      }
    }
  }

  [NonSerialized]
  private float metronomeVolume;
  /// <summary>
  /// Same clamp-and-compare rule as NotesVolume, but it raises the metronome event.
  /// </summary>
  public float MetronomeVolume {
    get { return this.metronomeVolume; }
    set {
      value = Mathf.Clamp01(value);
      if (this.metronomeVolume != value) {
        this.metronomeVolume = value;
        Events.Raise(new MetronomeVolumeChangeEvent { Volume = value });
      }
    }
  }

  [NonSerialized]
  private float menusVolume;
  /// <summary>
  /// Same rule again, for menu sounds; ResetSettings puts 0.5 here against 0.8 for the other two
  /// volumes.
  /// </summary>
  public float MenusVolume {
    get { return this.menusVolume; }
    set {
      value = Mathf.Clamp01(value);
      if (this.menusVolume != value) {
        this.menusVolume = value;
        Events.Raise(new MenusVolumeChangeEvent { Volume = value });
      }
    }
  }

  private bool isZoomBarActive;
  /// <summary>
  /// Unlike the volume setters, this setter and the SolfegeVoice and NoteNames setters raise their
  /// event on every assignment, even when the value is unchanged.
  /// </summary>
  public bool IsZoomBarActive {
    get { return this.isZoomBarActive; }
    set {
      this.isZoomBarActive = value;
      Events.Raise(new ZoomBarChangeEvent { isZoomBarActive = value });
    }
  }

  private SolfegeVoiceType solfegeVoice;
  public SolfegeVoiceType SolfegeVoice {
    get { return this.solfegeVoice; }
    set {
      this.solfegeVoice = value;
      Events.Raise(new SolfegeVoiceChangeEvent { SolfegeVoice = value });
    }
  }

  private NoteNames noteNames;
  /// <summary>
  /// The value also decides which key table GetLocalizedSemitoneNameOf uses.
  /// </summary>
  public NoteNames NoteNames {
    get { return this.noteNames; }
    set {
      this.noteNames = value;
      Events.Raise(new NoteNamesChangeEvent { NoteNames = value });
    }
  }

  /// <summary>
  /// The field is not written, but the public property is, so the setter, which fills
  /// activeNoteColors, runs on load.
  /// </summary>
  [NonSerialized]
  private NoteColorsPreset noteColorsPreset;
  public NoteColorsPreset NoteColorsPreset {
    get { return this.noteColorsPreset; }
    set {
      this.noteColorsPreset = value;

      // Each of the three named presets gets a freshly generated array; any other value makes
      // activeNoteColors the same array object as customNoteColors, so later SetCustomNoteColor
      // edits show in the active colors without reassigning.
      switch (value) {
        case NoteColorsPreset.Cyrolia:
          this.activeNoteColors = NoteColors.GenerateCyroliaPresetNoteColors();
          break;
        case NoteColorsPreset.Tubes:
          this.activeNoteColors = NoteColors.GenerateTubesPresetNoteColors();
          break;
        case NoteColorsPreset.Colorblind:
          this.activeNoteColors = NoteColors.GenerateColorblindPresetNoteColors();
          break;
        default:
          // During a load this may run before OnDeserialized fills customNoteColors; the alias
          // still holds because OnDeserializing already created that array and it is filled in
          // place.
          this.activeNoteColors = this.customNoteColors;
          break;
      }

      Events.Raise(new ActiveNoteColorsChangeEvent { NoteColorsPreset = value });
    }
  }

  // LEGACY: Not in use
  public bool ColorBlindMode {
    get { return this.colorBlindMode; }
    set {
      this.colorBlindMode = value;
    }
  }
  /// <summary>
  /// Stored and restored in JSON through the public ColorBlindMode property; nothing else in this
  /// class reads it.
  /// </summary>
  private bool colorBlindMode;

  /// <summary>
  /// Written to JSON under the key CustomNoteColors; it holds data only during a write or a read
  /// and is set back to null afterwards.
  /// </summary>
  [JsonProperty(PropertyName = "CustomNoteColors")]
  private string[] customNoteColorsString;

  /// <summary>
  /// Seven colors, one per tone index from 0 to 6; the serialization callbacks rely on this length.
  /// </summary>
  [NonSerialized]
  private Color[] customNoteColors;

  /// <summary>
  /// Not written to JSON and set only by the NoteColorsPreset setter, so it stays null until that
  /// setter runs.
  /// </summary>
  private Color[] activeNoteColors;


  /// <summary>
  /// True means the Default profile file existed and was passed to Load. False means Active is a
  /// new default profile, which is written to disk unless doSave is false.
  /// </summary>
  public static bool Initialize(bool doSave = true) {
    if (Exists(DEFAULT_USER_NAME)) {
      Load(DEFAULT_USER_NAME);
      return true;
    }

    Active = GetDefault();
    if (doSave) {
      Active.Save();
    }
    return false;
  }

  public static UserSettings GetDefault() {
    // customNoteColors must be set in the initializer because ResetCustomNoteColors loops over its
    // length; every setter used here and in the resets raises its event, so listeners hear a
    // default profile being built.
    UserSettings userSettings = new UserSettings {
      Name = DEFAULT_USER_NAME,
      Language = LanguageZone.en_gb,
      customNoteColors = NoteColors.GenerateCyroliaPresetNoteColors(),
      ColorBlindMode = false,
      NoteColorsPreset = NoteColorsPreset.Cyrolia,
      SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSi,
      IsZoomBarActive = true
    };

    // ResetSettings runs after the initializer, overriding its preset and choosing note names and
    // solfege voice from Language; for en_gb the solfege voice ends up DoReMiFaSolLaTi.
    userSettings.ResetSettings();
    // Overwrites the generated custom colors with NoteColors.Colors entry by entry, raising one
    // ActiveNoteColorsChangeEvent per tone.
    userSettings.ResetCustomNoteColors();

    return userSettings;
  }
  /// <summary>
  /// toneInOctave is a step from 0, the first note, to 6, the seventh, and only the sign of alter
  /// counts. For example, with CDEFGAH, tone 6 and alter -1, the key passed to Language.Get is
  /// note-b-h-flat.
  /// </summary>
  public string GetLocalizedSemitoneNameOf(int toneInOctave, int alter = 0) {
    switch (this.noteNames) {
      case NoteNames.CDEFGAB:
        return SemitoneToLocalizedSemitoneNameCDEB(toneInOctave, alter);
      case NoteNames.CDEFGAH:
        return SemitoneToLocalizedSemitoneNameCDEH(toneInOctave, alter);
      case NoteNames.DoReMiFaSolLaSi:
        return SemitoneToLocalizedSemitoneNameDoReMiSi(toneInOctave, alter);
      case NoteNames.DoReMiFaSolLaTi:
        return SemitoneToLocalizedSemitoneNameDoReMiTi(toneInOctave, alter);
      default:
        throw new Exception("Unknown " + this.noteNames.GetType() + " " + this.noteNames);
    }
  }

  /// <summary>
  /// Resets the volumes, the color preset and then the language-based note names and voice; custom
  /// note colors and the zoom bar are left unchanged.
  /// </summary>
  public void ResetSettings() {
    this.NotesVolume = 0.8f;
    this.MetronomeVolume = 0.8f;
    this.MenusVolume = 0.5f;
    this.NoteColorsPreset = NoteColorsPreset.Cyrolia;
    this.ColorBlindMode = false;

    LoadLocalizedDefaultSettings();
  }

  /// <summary>
  /// Reads the current Language, so set Language before calling this.
  /// </summary>
  public void LoadLocalizedDefaultSettings() {
    switch (this.Language) {
      case LanguageZone.de_de:
        this.NoteNames = NoteNames.CDEFGAH;
        this.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSi;
        break;
      case LanguageZone.en_gb:
      case LanguageZone.zh_cn:
        this.NoteNames = NoteNames.CDEFGAB;
        this.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaTi;
        break;
      case LanguageZone.pt_pt:
        this.NoteNames = NoteNames.DoReMiFaSolLaSi;
        this.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSi;
        break;
      case LanguageZone.es_es:
        this.NoteNames = NoteNames.DoReMiFaSolLaSi;
        this.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSi;
        break;
      default:
        // Only de_de, en_gb, zh_cn, pt_pt and es_es are handled; any other language makes a reset throw.
        throw new Exception(string.Format("Unknown {0} {1}", this.Language.GetType(), this.Language));
    }
  }

  /// <summary>
  /// Needs customNoteColors to be set and NoteColors.Colors to have at least as many entries.
  /// </summary>
  public void ResetCustomNoteColors() {
    for (int i = 0; i < this.customNoteColors.Length; i++) {
      SetCustomNoteColor(i, NoteColors.Colors[i]);
    }
  }

  public Color GetCustomNoteColor(int tone) {
    return this.customNoteColors[tone];
  }

  /// <summary>
  /// Raises ActiveNoteColorsChangeEvent even when the color did not change, and leaves the event's
  /// preset field at its default value.
  /// </summary>
  public void SetCustomNoteColor(int tone, Color color) {
    if (this.customNoteColors[tone] != color) {
      this.customNoteColors[tone] = color;
    }

    Events.Raise(new ActiveNoteColorsChangeEvent());
  }

  /// <summary>
  /// tone indexes whichever array the NoteColorsPreset setter last chose.
  /// </summary>
  public Color GetActiveNoteColor(int tone) {
    return this.activeNoteColors[tone];
  }

  /// <summary>
  /// Before a write, turns each of the seven custom colors into #RRGGBBAA hex; for example, opaque
  /// white becomes #FFFFFFFF.
  /// </summary>
  [OnSerializing]
  private void OnSerializing(StreamingContext context) {
    this.customNoteColorsString = new string[7];
    for (int i = 0; i < this.customNoteColorsString.Length; i++) {
      this.customNoteColorsString[i] = "#" + ColorUtility.ToHtmlStringRGBA(this.customNoteColors[i]);
    }
  }

  /// <summary>
  /// Clears the strings after the write so the field holds data only while serializing.
  /// </summary>
  [OnSerialized]
  private void OnSerialized(StreamingContext context) {
    this.customNoteColorsString = null;
  }

  /// <summary>
  /// Creates the array before any member is assigned, so the NoteColorsPreset setter can take this
  /// same array as the active colors during the read.
  /// </summary>
  [OnDeserializing]
  private void OnDeserializing(StreamingContext context) {
    this.customNoteColors = new Color[7];
  }

  /// <summary>
  /// A profile without CustomNoteColors gets the default colors. Otherwise each hex string is
  /// parsed into the matching index of the array made in OnDeserializing, which keeps any alias
  /// held by activeNoteColors.
  /// </summary>
  [OnDeserialized]
  private void OnDeserialized(StreamingContext context) {
    if (this.customNoteColorsString == null) {
      ResetCustomNoteColors();
      return;
    }

    for (int i = 0; i < this.customNoteColorsString.Length; i++) {
      ColorUtility.TryParseHtmlString(this.customNoteColorsString[i], out this.customNoteColors[i]);
    }

    this.customNoteColorsString = null;
  }

  /// <summary>
  /// Checks for the settings file, not the folder, so a folder without settings.json counts as
  /// missing.
  /// </summary>
  public static bool Exists(string username) {
    return UnifiedIO.File.Exists(USERS_FOLDER + "/" + username + "/" + USER_FILE);
  }

  /// <summary>
  /// Returns null when the name is taken or the save fails; the returned profile is not made
  /// Active.
  /// </summary>
  public static UserSettings Create(string username, LanguageZone languageZone) {
    if (Exists(username)) {
      return null;
    }

    UserSettings userSettings = GetDefault();
    userSettings.Name = username;
    // The note names and voice that GetDefault chose for en_gb follow the chosen language.
    userSettings.Language = languageZone;
    userSettings.LoadLocalizedDefaultSettings();

    if (!userSettings.Save()) {
      return null;
    }

    return userSettings;
  }

  /// <summary>
  /// Deletes the whole user folder; returns false when there is no settings file.
  /// </summary>
  public static bool Delete(string username) {
    if (!Exists(username)) {
      return false;
    }

    UnifiedIO.Directory.Delete(USERS_FOLDER + "/" + username);
    return true;
  }

  /// <summary>
  /// Any read or parse failure is logged, leaves Active null and returns false. The name is written
  /// to Internal/last_user.txt only after a successful read.
  /// </summary>
  public static bool Load(string username) {
    try {
      string jsonString = UnifiedIO.File.ReadText(USERS_FOLDER + "/" + username + "/" + USER_FILE);
      Active = JsonConvert.DeserializeObject<UserSettings>(jsonString, new LanguageEnumConverter());
    } catch (Exception exception) {
      Debug.LogWarning(exception.ToString());
      Active = null;
      return false;
    }

    UnifiedIO.Directory.Create(Consts.INTERNAL_FOLDER);
    var tempPath = Consts.INTERNAL_FOLDER + "/" + Consts.INTERNAL_LAST_USER_FILE;
    UnifiedIO.File.WriteText(tempPath, username);

    return true;
  }

  /// <summary>
  /// Reopens the user that Load recorded; returns false when there is no record or Load fails.
  /// </summary>
  public static bool LoadLastUser() {
    var tempPath = Consts.INTERNAL_FOLDER + "/" + Consts.INTERNAL_LAST_USER_FILE;
    if (UnifiedIO.File.Exists(tempPath)) {
      string username = UnifiedIO.File.ReadText(tempPath);
      if (username != null) {
        return Load(username);
      }
    }

    return false;
  }

  /// <summary>
  /// Enums are written as their names through StringEnumConverter, and the user folder is created
  /// before the file is written; any exception is logged and gives false.
  /// </summary>
  public bool Save() {
    try {
      ProgramVersion = Cyrolia.Version.AsInt;

      string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
      string userDirectory = USERS_FOLDER + "/" + Name;
      string filePath = userDirectory + "/" + USER_FILE;

      UnifiedIO.Directory.Create(userDirectory);
      UnifiedIO.File.WriteText(filePath, jsonString);
      return true;
    } catch (Exception exception) {
      Debug.LogWarning(exception.ToString());
      return false;
    }
  }

  /// <summary>
  /// Builds a letter-name key; for example, tone 3 with alter 1 gives note-f-sharp, and any tone
  /// outside 0 to 6 throws ArgumentException.
  /// </summary>
  private static string SemitoneToLocalizedSemitoneNameCDEB(int toneInOctave, int alter = 0) {
    var semitoneName = toneInOctave switch {
      0 => "note-c",
      1 => "note-d",
      2 => "note-e",
      3 => "note-f",
      4 => "note-g",
      5 => "note-a",
      6 => "note-b",
      _ => throw new ArgumentException("SemitoneToLocalizedSemitoneNameCDEB called with " + toneInOctave)
    };

    // Modifier if any.
    if (alter != 0) {
      // Only the sign matters, so alter 2 still adds a single -sharp.
      if (alter > 0) {
        semitoneName += "-sharp";
      } else {
        semitoneName += "-flat";
      }
    }

    return global::Language.Get(semitoneName);
  }

  /// <summary>
  /// Same as the CDEB table, but every base key carries -h before any accidental; for example, tone
  /// 0 with alter -1 gives note-c-h-flat.
  /// </summary>
  private static string SemitoneToLocalizedSemitoneNameCDEH(int toneInOctave, int alter = 0) {
    var semitoneName = toneInOctave switch {
      0 => "note-c-h",
      1 => "note-d-h",
      2 => "note-e-h",
      3 => "note-f-h",
      4 => "note-g-h",
      5 => "note-a-h",
      6 => "note-b-h",
      _ => throw new ArgumentException("SemitoneToLocalizedSemitoneNameCDEH called with " + toneInOctave)
    };

    // Modifier if any.
    if (alter != 0) {
      if (alter > 0) {
        semitoneName += "-sharp";
      } else {
        semitoneName += "-flat";
      }
    }

    return global::Language.Get(semitoneName);
  }

  /// <summary>
  /// Solfege keys; tone 6 maps to note-si.
  /// </summary>
  private static string SemitoneToLocalizedSemitoneNameDoReMiSi(int toneInOctave, int alter = 0) {
    var semitoneName = toneInOctave switch {
      0 => "note-do",
      1 => "note-re",
      2 => "note-mi",
      3 => "note-fa",
      4 => "note-sol",
      5 => "note-la",
      6 => "note-si",
      _ => throw new ArgumentException("SemitoneToLocalizedSemitoneNameDoReMiSi called with " + toneInOctave)
    };

    // Modifier if any.
    if (alter != 0) {
      if (alter > 0) {
        semitoneName += "-sharp";
      } else {
        semitoneName += "-flat";
      }
    }

    return global::Language.Get(semitoneName);
  }

  /// <summary>
  /// Differs from the DoReMiSi table only at tone 6, which maps to note-ti.
  /// </summary>
  private static string SemitoneToLocalizedSemitoneNameDoReMiTi(int toneInOctave, int alter = 0) {
    var semitoneName = toneInOctave switch {
      0 => "note-do",
      1 => "note-re",
      2 => "note-mi",
      3 => "note-fa",
      4 => "note-sol",
      5 => "note-la",
      6 => "note-ti",
      _ => throw new ArgumentException("SemitoneToLocalizedSemitoneNameDoReMiTi called with " + toneInOctave)
    };

    // Modifier if any.
    if (alter != 0) {
      if (alter > 0) {
        semitoneName += "-sharp";
      } else {
        semitoneName += "-flat";
      }
    }

    return global::Language.Get(semitoneName);
  }
}
