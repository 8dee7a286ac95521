/*
 * Keeps one shared set of score display settings in the static Active instance and moves it to and
 * from a JSON file. Load replaces Active with the parsed file or, on any exception, with
 * LoadDefault's values, so Active is set after any Load call. Save stamps the program version and
 * writes indented JSON. ScoreSettingsConverter handles only instrument values, mapping legacy
 * names such as "Piano" before falling back to plain enum-name parsing.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Instrument = PartInstrumentType;

public class ScoreSettings {
    public int ProgramVersion = 0;
    /// <summary>
    /// Shared instance read by the rest of the program; it stays null until LoadDefault or Load
    /// runs.
    /// </summary>
    public static ScoreSettings Active;

    private bool useNoteColors;
    public bool UseNoteColors {
        get { return useNoteColors; }
        set { useNoteColors = value; }
    }
    private bool useNoteFaces;
    public bool UseNoteFaces {
        get { return useNoteFaces; }
        set { useNoteFaces = value; }
    }
    private bool useNoteAnimations;
    public bool UseNoteAnimations {
        get { return useNoteAnimations; }
        set { useNoteAnimations = value; }
    }
    private bool useRhythmicSheet;
    public bool UseRhythmicSheet {
        get { return useRhythmicSheet; }
        set { useRhythmicSheet = value; }
    }
    public bool? UseSolfegeVoices = null;

    public Instrument? Instrument = null;

    /// <summary>
    /// Json.NET calls ShouldSerialize methods by name, so Instrument and UseSolfegeVoices are never
    /// written by Save, though Load can still read them.
    /// </summary>
    public bool ShouldSerializeInstrument() {
        return false;
    }

    public bool ShouldSerializeUseSolfegeVoices() {
        return false;
    }

    public static void LoadDefault() {
        Active = new ScoreSettings() {
            UseNoteColors = true,
            UseNoteFaces = true,
            UseNoteAnimations = true,
            UseRhythmicSheet = false
        };
    }

    public static bool Exists(string settingsPath) {
        return File.Exists(settingsPath);
    }

    /// <summary>
    /// Returns false when reading or parsing fails, for example a missing file, and in that case
    /// Active holds the defaults instead.
    /// </summary>
    public static bool Load(string settingsPath) {
        try {
            string json = File.ReadAllText(settingsPath);
            Active = JsonConvert.DeserializeObject<ScoreSettings>(json, new ScoreSettingsConverter());
            Active.RunCompatibilityUpdates();
        } catch (Exception e) {
            Debug.LogWarning(e.ToString());
            LoadDefault();
            return false;
        }
        return true;
    }

    public bool Save(string settingsPath) {
        // The version is set before serializing so the written file records the version that saved
        // it.
        ProgramVersion = Cyrolia.Version.AsInt;
        try {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented, new ScoreSettingsConverter());
            // Creates any missing parent folders, since WriteAllText would otherwise throw for a
            // new settings location.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            File.WriteAllText(settingsPath, json);
        } catch (Exception e) {
            Debug.LogWarning(e.ToString());
            return false;
        }
        return true;
    }

    void RunCompatibilityUpdates() {
    }
}

public class ScoreSettingsConverter : StringEnumConverter {
    public override bool CanConvert(Type objectType) {
        return (objectType == typeof(Instrument) || objectType == typeof(Instrument?));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        // A JSON null is accepted only for Instrument?, and Instrument? is the type of the
        // Instrument field; a plain Instrument target rejects it.
        if (reader.TokenType == JsonToken.Null) {
            if (Nullable.GetUnderlyingType(objectType) == null) {
                throw new JsonSerializationException();
            } else {
                return null;
            }
        }

        string jStr = JToken.Load(reader).ToString();
        Instrument instrument;
        if (ConvertInstrument(jStr, out instrument)) {
            return instrument;
        }

        // Names that are not legacy names are left to the StringEnumConverter handling.
        return base.ReadJson(reader, objectType, existingValue, serializer);
    }

    /// <summary>
    /// Maps legacy names case-insensitively. For example, "saxophone" becomes tenor_sax. It
    /// returns false for any other name.
    /// </summary>
    bool ConvertInstrument(string value, out Instrument instrument) {
        const StringComparison cmp = StringComparison.OrdinalIgnoreCase;
        if (value.Equals("Piano", cmp)) {
            instrument = Instrument.acoustic_grand_piano;
            return true;
        }
        else if (value.Equals("Saxophone", cmp)) {
            instrument = Instrument.tenor_sax;
            return true;
        }
        // The out value must be assigned even on failure; callers ignore it when false is
        // returned.
        instrument = Instrument.acoustic_grand_piano;
        return false;
    }
}
