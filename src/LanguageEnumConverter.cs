/*
 * Reads LanguageZone values from JSON and accepts the compact codes enGB, ptPT and deDE as well as
 * the enum names that the base StringEnumConverter parses. UserSettings.Load passes it in when it
 * reads a profile.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class LanguageEnumConverter : StringEnumConverter {
  private readonly LanguageZone[] languageZones = null;

  public LanguageEnumConverter() {
    this.languageZones = LanguageConfiguration.GetEnabledLanguages();
  }

  /// <summary>
  /// This converter claims only the exact LanguageZone type, not its nullable form.
  /// </summary>
  public override bool CanConvert(Type objectType) {
    return objectType == typeof(LanguageZone);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
    // A JSON null throws for a non-nullable target and otherwise yields null.
    if (reader.TokenType == JsonToken.Null) {
      if (Nullable.GetUnderlyingType(objectType) == null) {
        throw new JsonSerializationException();
      }
      return null;
    }

    string value = JToken.Load(reader).ToString();

    LanguageZone languageZone;
    if (MatchLanguageZones(value, out languageZone)) {
      return languageZone;
    }

    // Other strings, such as en_gb, fall through to StringEnumConverter's name matching.
    return base.ReadJson(reader, objectType, existingValue, serializer);
  }

  /// <summary>
  /// When no compact code matches, this returns false and sets en_gb as a placeholder, which the
  /// caller then ignores.
  /// </summary>
  private bool MatchLanguageZones(string value, out LanguageZone languageZone) {
    switch (value) {
      case "enGB":
        languageZone = LanguageZone.en_gb;
        return true;

      case "ptPT":
        languageZone = LanguageZone.pt_pt;
        return true;

      case "deDE":
        languageZone = LanguageZone.de_de;
        return true;
    }

    languageZone = LanguageZone.en_gb;
    return false;
  }
}
