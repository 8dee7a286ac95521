using System;
using System.Collections.Generic;
using Ideafixxxer.CsvParser;
using UnityEngine;

/// <summary>
/// The languages of the app's texts. The names are not saved as ints: user settings write them as
/// names (LanguageEnumConverter also reads the older spellings).
/// </summary>
public enum LanguageZone
{
	de_de,
	en_gb,
	es_es,
	ja_jp,
	pt_pt,
	zh_cn
}

public static class LanguageZoneExtensions
{
	/// <summary>
	/// The language's name in that language, as a language chooser shows it.
	/// </summary>
	public static string ToNativeName(this LanguageZone zone)
	{
		switch (zone)
		{
			case LanguageZone.de_de: return "Deutsch";
			case LanguageZone.en_gb: return "English";
			case LanguageZone.es_es: return "Español";
			case LanguageZone.ja_jp: return "日本語";
			case LanguageZone.pt_pt: return "Português";
			case LanguageZone.zh_cn: return "中文";
			default: throw new Exception($"Unknown {zone.GetType()} {zone}");
		}
	}

	/// <summary>
	/// The zone's code, as the translation files and the licence check name it (e.g. "en_gb").
	/// </summary>
	public static string ToZoneName(this LanguageZone zone) => zone.ToString();
}

/// <summary>
/// The app's texts by key, from the CSV at LanguageConfiguration.TranslationFilePath in Resources:
/// a header row "key,zone..." and one row per key, fields comma-separated, quoted where they hold
/// commas, quotes (doubled) or line breaks. With separate files per language, each zone has its own
/// file, the path followed by "_" and the zone's code.
/// </summary>
public static class Language
{
	/// <summary>
	/// The zone whose texts stand in for those another zone lacks.
	/// </summary>
	public const LanguageZone FallbackZone = LanguageZone.en_gb;

	public static event Action OnLanguageChanged;

	public static LanguageZone CurrentZone { get; private set; } = FallbackZone;

	private static Dictionary<string, string> texts;
	private static Dictionary<string, string> fallbackTexts;
	private static readonly HashSet<string> reportedMissingKeys = new HashSet<string>();

	/// <summary>
	/// Makes the zone's texts current; the same zone again is read anew only when forceReload is
	/// set. Listeners of OnLanguageChanged are told whenever texts were read.
	/// </summary>
	public static void Load(LanguageZone zone, bool forceReload)
	{
		if (texts != null && zone == CurrentZone && !forceReload)
			return;
		texts = ReadTexts(zone);
		CurrentZone = zone;
		reportedMissingKeys.Clear();
		OnLanguageChanged?.Invoke();
	}

	/// <summary>
	/// The key's text in the current zone; where the zone has none (no row or an empty one), the
	/// fallback zone's; where that has none either, the key itself, and the log names it once.
	/// </summary>
	public static string Get(string key)
	{
		if (texts == null)
			Load(CurrentZone, false);
		if (texts.TryGetValue(key, out string text) && text.Length > 0)
			return text;
		if (CurrentZone != FallbackZone)
		{
			if (fallbackTexts == null)
				fallbackTexts = ReadTexts(FallbackZone);
			if (fallbackTexts.TryGetValue(key, out text) && text.Length > 0)
				return text;
		}
		if (reportedMissingKeys.Add(key))
			Debug.LogWarning($"Language: no text for \"{key}\" in {CurrentZone.ToZoneName()}");
		return key;
	}

	private static Dictionary<string, string> ReadTexts(LanguageZone zone)
	{
		var result = new Dictionary<string, string>();
		string path = LanguageConfiguration.UseSeparateFilesPerLanguage
			? LanguageConfiguration.TranslationFilePath + "_" + zone.ToZoneName()
			: LanguageConfiguration.TranslationFilePath;
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			Debug.LogWarning($"Language: no translation file \"{path}\" in Resources");
			return result;
		}

		string[][] rows = CsvParser.Parse(asset.text);
		if (rows.Length == 0)
			return result;
		int column = Array.IndexOf(rows[0], zone.ToZoneName());
		if (column < 1)
		{
			Debug.LogWarning($"Language: \"{path}\" has no column for {zone.ToZoneName()}");
			return result;
		}
		for (int i = 1; i < rows.Length; i++)
		{
			if (rows[i][0].Length > 0)
				result[rows[i][0]] = column < rows[i].Length ? rows[i][column] : "";
		}
		return result;
	}
}
