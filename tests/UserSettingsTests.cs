using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class UserSettingsTests
{
	// A new user's note names are those of their language. Saved and loaded again, a user's settings
	// are the same; the custom colours are written as "#RRGGBBAA" strings.
	[Fact]
	public void SettingsSavedAndLoadedAgainAreEqual()
	{
		using var env = new AppTestEnvironment();
		UserSettings settings = UserSettings.Create("Anna", LanguageZone.pt_pt);
		Assert.Equal(NoteNames.DoReMiFaSolLaSi, settings.NoteNames);
		settings.NotesVolume = 0.3f;
		settings.IsZoomBarActive = false;
		settings.NoteNames = NoteNames.DoReMiFaSolLaTi;
		settings.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSiWithAccidentals;
		settings.NoteColorsPreset = NoteColorsPreset.Custom;
		settings.SetCustomNoteColor(2, new Color(1f, 0f, 0.2f, 0.4f));
		settings.LastExportPath = "/exports";
		Assert.True(settings.Save());

		Assert.True(UserSettings.Load("Anna"));

		UserSettings loaded = UserSettings.Active;
		Assert.Equal(JsonConvert.SerializeObject(settings), JsonConvert.SerializeObject(loaded));
		Assert.Equal(LanguageZone.pt_pt, loaded.Language);
		Assert.Equal(0.3f, loaded.NotesVolume);
		Assert.Equal(new Color(1f, 0f, 0.2f, 0.4f), loaded.GetActiveNoteColor(2));
		Assert.Contains("\"#FF003366\"", File.ReadAllText(env.PathOf("Users/Anna/settings.json")));
		Assert.Equal("Anna", File.ReadAllText(env.PathOf("Internal/last_user.txt")));
	}

	// Each setter raises its change event once; a volume set to what it already is raises none.
	[Fact]
	public void EachSetterRaisesItsEventOnce()
	{
		using var env = new AppTestEnvironment();
		UserSettings settings = UserSettings.GetDefault();
		var raised = new List<string>();
		Action<NotesVolumeChangeEvent> notes = e => raised.Add("notes " + e.Volume);
		Action<MetronomeVolumeChangeEvent> metronome = e => raised.Add("metronome " + e.Volume);
		Action<MenusVolumeChangeEvent> menus = e => raised.Add("menus " + e.Volume);
		Action<ZoomBarChangeEvent> zoomBar = e => raised.Add("zoom bar " + e.isZoomBarActive);
		Action<SolfegeVoiceChangeEvent> voice = e => raised.Add("voice " + e.SolfegeVoice);
		Action<NoteNamesChangeEvent> names = e => raised.Add("names " + e.NoteNames);
		Action<ActiveNoteColorsChangeEvent> colors = e => raised.Add("colors");
		Events.AddListener(notes); Events.AddListener(metronome); Events.AddListener(menus); Events.AddListener(zoomBar);
		Events.AddListener(voice); Events.AddListener(names); Events.AddListener(colors);
		try
		{
			settings.NotesVolume = 2f;
			settings.NotesVolume = 1f;
			settings.MetronomeVolume = 0.1f;
			settings.MenusVolume = -1f;
			settings.IsZoomBarActive = false;
			settings.SolfegeVoice = SolfegeVoiceType.DoReMiFaSolLaSi;
			settings.NoteNames = NoteNames.CDEFGAH;
			settings.NoteColorsPreset = NoteColorsPreset.Tubes;
			settings.SetCustomNoteColor(0, Color.white);
		}
		finally
		{
			Events.RemoveListener(notes); Events.RemoveListener(metronome); Events.RemoveListener(menus); Events.RemoveListener(zoomBar);
			Events.RemoveListener(voice); Events.RemoveListener(names); Events.RemoveListener(colors);
		}

		Assert.Equal(new[] { "notes 1", "metronome 0.1", "menus 0", "zoom bar False", "voice DoReMiFaSolLaSi", "names CDEFGAH", "colors", "colors" }, raised);
	}

	// The name of a step with its alteration under each note-naming setting (only the sign of the
	// alteration counts).
	[Theory]
	[InlineData(NoteNames.CDEFGAB, 6, -1, "B♭")]
	[InlineData(NoteNames.CDEFGAH, 6, 0, "H")]
	[InlineData(NoteNames.CDEFGAH, 6, -2, "B")]
	[InlineData(NoteNames.DoReMiFaSolLaSi, 6, 1, "Si♯")]
	[InlineData(NoteNames.DoReMiFaSolLaTi, 3, 0, "Fa")]
	public void SemitoneNamesFollowTheNoteNamingSetting(NoteNames noteNames, int step, int alter, string expected)
	{
		using var env = new AppTestEnvironment();
		UserSettings settings = UserSettings.GetDefault();
		settings.NoteNames = noteNames;

		Assert.Equal(expected, settings.GetLocalizedSemitoneNameOf(step, alter));
	}

	// Each enabled language has its default note names; the language's texts are loaded with it.
	[Fact]
	public void LocalizedDefaultsFollowTheLanguage()
	{
		using var env = new AppTestEnvironment();
		UserSettings settings = UserSettings.GetDefault();
		var noteNames = new List<NoteNames>();
		foreach (LanguageZone zone in LanguageConfiguration.GetEnabledLanguages())
		{
			settings.Language = zone;
			settings.LoadLocalizedDefaultSettings();
			noteNames.Add(settings.NoteNames);
		}

		Assert.Equal(new[] { NoteNames.CDEFGAH, NoteNames.CDEFGAB, NoteNames.DoReMiFaSolLaSi, NoteNames.CDEFGAB }, noteNames);
		Assert.Equal(LanguageZone.zh_cn, Language.CurrentZone);
	}

	// Switching the language changes the texts and tells the listeners; a text the language lacks
	// comes from English, and a key no language has comes back as itself.
	[Fact]
	public void ALanguageSwitchChangesTheTexts()
	{
		using var env = new AppTestEnvironment();
		int changes = 0;
		Action onChanged = () => changes++;
		Language.OnLanguageChanged += onChanged;
		try
		{
			Assert.Equal("Yes", Language.Get("yes"));
			UserSettings.GetDefault().Language = LanguageZone.de_de;

			Assert.Equal(1, changes);
			Assert.Equal("Ja", Language.Get("yes"));
			Assert.Equal("Treble clef", Language.Get("clef-treble"));
			Assert.Equal("no-such-key", Language.Get("no-such-key"));
		}
		finally
		{
			Language.OnLanguageChanged -= onChanged;
		}
	}

	// Settings files written with the older zone spellings still load.
	[Fact]
	public void OlderLanguageSpellingsLoad()
	{
		using var env = new AppTestEnvironment();
		Directory.CreateDirectory(env.PathOf("Users/Old"));
		File.WriteAllText(env.PathOf("Users/Old/settings.json"), "{\"Name\":\"Old\",\"Language\":\"deDE\",\"NoteColorsPreset\":\"Cyrolia\"}");

		Assert.True(UserSettings.Load("Old"));
		Assert.Equal(LanguageZone.de_de, UserSettings.Active.Language);
		Assert.Equal(NoteColors.Colors[0], UserSettings.Active.GetActiveNoteColor(0));
	}

	// Score names come from the texts; a key's name follows the note-naming setting, minor keys
	// in lower case where its convention says so.
	[Fact]
	public void LocalizedNamesFollowTheTextsAndNoteNaming()
	{
		using var env = new AppTestEnvironment();
		UserSettings.Active = UserSettings.GetDefault();

		Assert.Equal("Treble clef", ClefType.Treble.ToLocalizedName());
		Assert.Equal("Acoustic grand piano", PartInstrumentType.acoustic_grand_piano.ToLocalizedName());
		Assert.Equal("Synth pad", InstrumentFamily.synthPad.ToLocalizedName());
		Assert.Equal("Do Re Mi ... Ti", SolfegeVoiceType.DoReMiFaSolLaTi.ToLocalizedName());
		Assert.Equal("Colour-blind", NoteColorsPreset.Colorblind.ToLocalizedName());
		Assert.Equal("D major", new KeySignature(KeySignatureMode.Major, 2).ToLocalizedKeySignatureName());
		UserSettings.Active.NoteNames = NoteNames.CDEFGAH;
		Assert.Equal("C D E ... H", UserSettings.Active.NoteNames.ToLocalizedName());
		Assert.Equal("b minor", new KeySignature(KeySignatureMode.Minor, -5).ToLocalizedKeySignatureName());
	}
}
