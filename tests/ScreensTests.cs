using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static AppTestEnvironment;

public class ScreensTests
{
	// The settings panel as its prefab would give it (not in the repository): each serialized
	// control a plain object of its type, each note colour a button with a swatch and a label.
	private static SettingsMenuController CreateSettingsPanel()
	{
		var panelObject = new GameObject("Settings Menu", typeof(RectTransform));
		panelObject.SetActive(false);
		var panel = panelObject.AddComponent<SettingsMenuController>();
		foreach (FieldInfo field in typeof(SettingsMenuController).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
		{
			if (field.GetCustomAttribute<SerializeField>() == null || field.FieldType.IsValueType)
				continue;
			object value;
			if (field.Name == "noteColorPrefab")
			{
				var noteColor = new GameObject("Note Color", typeof(RectTransform), typeof(Image), typeof(Button));
				new GameObject("Swatch", typeof(Image)).transform.SetParent(noteColor.transform, false);
				new GameObject("Name", typeof(TextMeshProUGUI)).transform.SetParent(noteColor.transform, false);
				value = noteColor;
			}
			else if (field.FieldType == typeof(System.Collections.Generic.List<GameObject>))
				value = new System.Collections.Generic.List<GameObject>();
			else
			{
				var control = new GameObject(field.Name, typeof(RectTransform)).AddComponent(field.FieldType);
				if (control is Button button)
					button.image = button.gameObject.AddComponent<Image>();
				value = control;
			}
			field.SetValue(panel, value);
		}
		Control<ScrollRect>(panel, "scrollRect").content = Control<RectTransform>(panel, "content");
		panelObject.SetActive(true);
		EngineLoop.RunFrame();
		Assert.Empty(EngineLoop.Exceptions);
		return panel;
	}

	private static T Control<T>(SettingsMenuController panel, string name) =>
		(T)typeof(SettingsMenuController).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);

	// The panel's controls change the active user's settings, and closing the panel saves them.
	[Fact]
	public void SettingsPanelChangesReachUserSettingsAndAreSavedOnClose()
	{
		using var env = new AppTestEnvironment();
		UserSettings.Active = UserSettings.Create("Default", LanguageZone.en_gb);
		SettingsMenuController panel = CreateSettingsPanel();

		Control<Button>(panel, "nextNoteNamesButton").onClick.Invoke();
		Control<Slider>(panel, "notesVolumeSlider").value = 0.25f;
		Control<AwesomeToggle>(panel, "zoomBarToggle").isOn = false;
		Control<Button>(panel, "nextLanguageButton").onClick.Invoke();

		UserSettings settings = UserSettings.Active;
		Assert.Equal(NoteNames.CDEFGAH, settings.NoteNames);
		Assert.Equal(0.25f, settings.NotesVolume);
		Assert.Equal("25%", Control<TextMeshProUGUI>(panel, "notesVolumeLabel").text);
		Assert.False(settings.IsZoomBarActive);
		Assert.Equal(LanguageZone.pt_pt, settings.Language);
		Assert.Equal(LanguageZone.pt_pt, Language.CurrentZone);

		panel.gameObject.SetActive(false);
		string saved = File.ReadAllText(env.PathOf("Users/Default/settings.json"));
		Assert.Contains("\"NotesVolume\": 0.25", saved);
		Assert.Contains("\"IsZoomBarActive\": false", saved);
	}

	// The colour-blind preset is only the toggle's: stepping through the presets passes over it,
	// the toggle sets it and locks the stepping, and the reset-colours button shows only for Custom;
	// the panel started again keeps the chosen preset.
	[Fact]
	public void ColourPresetStepsSkipColorblindWhichOnlyTheToggleSets()
	{
		using var env = new AppTestEnvironment();
		UserSettings.Active = UserSettings.Create("Default", LanguageZone.en_gb);
		SettingsMenuController panel = CreateSettingsPanel();
		Button resetColors = Control<Button>(panel, "resetNoteColorsButton");

		Control<Button>(panel, "previousNoteColorsPresetButton").onClick.Invoke();
		Assert.Equal(NoteColorsPreset.Custom, UserSettings.Active.NoteColorsPreset);
		Assert.True(resetColors.gameObject.activeSelf);
		CreateSettingsPanel();
		Assert.Equal(NoteColorsPreset.Custom, UserSettings.Active.NoteColorsPreset);

		Control<AwesomeToggle>(panel, "colorblindModeToggle").isOn = true;
		Assert.Equal(NoteColorsPreset.Colorblind, UserSettings.Active.NoteColorsPreset);
		Assert.True(UserSettings.Active.ColorBlindMode);
		Assert.False(Control<Button>(panel, "nextNoteColorsPresetButton").interactable);
		Assert.False(resetColors.gameObject.activeSelf);
	}

	// Clicks through the resolutions change only the label; the last one chosen is applied half a
	// second after the last click. Full screen and back.
	[Fact]
	public void ResolutionIsAppliedHalfASecondAfterTheLastClickAndFullScreenRestoresTheWindow()
	{
		using var env = new AppTestEnvironment();
		UserSettings.Active = UserSettings.Create("Default", LanguageZone.en_gb);
		Screen.SetResolution(1366, 768, false);
		try
		{
			SettingsMenuController panel = CreateSettingsPanel();
			Button next = Control<Button>(panel, "nextResolutionButton");

			next.onClick.Invoke();
			next.onClick.Invoke();
			Assert.Equal("1920x1080", Control<TextMeshProUGUI>(panel, "resolutionsLabel").text);
			Assert.Equal(1366, Screen.width);

			EngineLoop.RunFrames(40);
			Assert.Equal((1920, 1080), (Screen.width, Screen.height));

			// Full screen takes the display's largest mode and gives the window its size back after.
			Screen.SetResolution(1280, 720, false);
			AwesomeToggle fullscreen = Control<AwesomeToggle>(panel, "fullscreenToggle");
			fullscreen.isOn = true;
			Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
			fullscreen.isOn = false;
			Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
		}
		finally
		{
			EngineLoop.Reset();
		}
	}

	// The zoom buttons stop at the maximum zoom and at the minimum that the staff count sets (0.6
	// for three staves); the camera shows 512 units above and below its centre at zoom 1.
	[Fact]
	public void ZoomStopsAtItsLimitsWhichTheStaffCountSets()
	{
		using var env = new AppTestEnvironment();
		ScoreSettings.LoadDefault();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var config = new ScoreConfigData();
		config.Instruments.AddRange(new[] { PartInstrumentType.flute, PartInstrumentType.flute, PartInstrumentType.flute });
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = ScoreProjectManager.CreateEmptyScore(config);
		scoreObject.DynamicValuesConfig = new DynamicValuesConfig();
		scoreObject.SheetBackgroundTransform = new GameObject("Sheet Background").transform;
		scoreObject.SheetBackgroundTransform.localScale = new Vector3(4000, 6000, 1);
		var sheetActionsObject = new GameObject("Sheet Actions");
		sheetActionsObject.SetActive(false);
		var sheetActions = Wire(sheetActionsObject.AddComponent<SheetActions>(), "selectionModeUnderlay", new GameObject("Underlay").AddComponent<SpriteRenderer>());
		sheetActions.inputContext = new GameObject("Sheet Input").AddComponent<InputContextComponent>();
		var sheetCamera = new GameObject("Sheet Camera").AddComponent<Camera>();
		var zoomObject = new GameObject("Zoom");
		zoomObject.SetActive(false);
		var zoom = zoomObject.AddComponent<SheetZoomAndDrag>();
		var slider = new GameObject("Zoom Slider", typeof(RectTransform)).AddComponent<Slider>();
		foreach (var (field, value) in new (string, object)[] {
			("scoreObject", scoreObject), ("sheetActions", sheetActions), ("sheetCamera", sheetCamera),
			("overlayCamera", new GameObject("Overlay Camera").AddComponent<Camera>()), ("sliderZoom", slider),
			("AutoScrollButton", new GameObject("Follow", typeof(RectTransform)).AddComponent<Button>()),
			("cameraBoundsManager", Wire(Wire(new GameObject("Bounds").AddComponent<CameraBoundsManager>(), "sheetCamera", sheetCamera), "scoreObject", scoreObject)),
			("elasticCurve", new AnimationCurve()), ("inertiaSpeedCurve", new AnimationCurve()),
			// The sheet stays in the Medium skin: the other skins redraw a sheet this test doesn't draw.
			("minPercentZoomForMedium", 0f), ("minPercentZoomForLarge", 2f) })
			Wire(zoom, field, value);
		zoomObject.SetActive(true);
		EngineLoop.RunFrames(2);
		Assert.Empty(EngineLoop.Exceptions);
		Assert.Equal(0.6f, slider.minValue, 4);
		Assert.Equal((2f, 0.8f), (slider.maxValue, slider.value));

		for (int i = 0; i < 8; i++)
		{
			zoom.IncreaseZoom();
			EngineLoop.RunFrames(10);
		}
		Assert.Equal(2f, slider.value);
		Assert.Equal(256f, sheetCamera.orthographicSize, 3);

		for (int i = 0; i < 8; i++)
		{
			zoom.DecreaseZoom();
			EngineLoop.RunFrames(10);
		}
		Assert.Equal(0.6f, slider.value, 4);
		Assert.Equal(512f / 0.6f, sheetCamera.orthographicSize, 1);
		Assert.Empty(EngineLoop.Exceptions);
	}

	// A toolbar context-menu button runs its option's command on a click (here Copy takes the
	// selected notes to the clipboard); a button made non-interactable for the selection runs
	// nothing.
	[Fact]
	public void ToolbarContextMenuButtonRunsItsCommandOnClick()
	{
		using var env = new AppTestEnvironment();
		ScoreSettings.LoadDefault();
		var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
		var score = ScoreBuild.New(1);
		ScoreBuild.Enter(score, 0, 0, ScoreBuild.N(2, 0), ScoreBuild.N(2, 4));
		var scoreObject = new GameObject("Score").AddComponent<ScoreObject>();
		scoreObject.Score = score;
		var selections = Wire(new GameObject("Selections").AddComponent<SelectionsController>(), "scoreObject", scoreObject);
		selections.Selections = new ScoreSelections(score);
		ClipboardManager.SetSize(1);
		// The sheet's actions as its Start joins them (the rest of its Start needs the scene).
		var sheetActionsObject = new GameObject("Sheet Actions");
		sheetActionsObject.SetActive(false);
		var sheetActions = Wire(sheetActionsObject.AddComponent<SheetActions>(), "selections", selections);
		sheetActions.contextMenuActions = new ContextMenuActions(selections, scoreObject);
		Wire(sheetActions, "keyboard", new SheetActionsKeyboard(sheetActions));

		var contextMenuLibrary = new GameObject("Context Menu Library", typeof(RectTransform));
		ToolbarContextMenuButton NewButton(ContextMenuOptionType option)
		{
			var button = new GameObject(option.ToString(), typeof(RectTransform)).AddComponent<ToolbarContextMenuButton>();
			button.OptionType = option;
			button.Button = button.gameObject.AddComponent<Button>();
			button.transform.SetParent(contextMenuLibrary.transform, false);
			return button;
		}
		var copy = NewButton(ContextMenuOptionType.Copy);
		var cut = NewButton(ContextMenuOptionType.CutNotes);
		cut.Button.interactable = false;
		var toolbarsObject = new GameObject("Toolbars");
		toolbarsObject.SetActive(false);
		var toolbars = toolbarsObject.AddComponent<ToolbarsMenuController>();
		foreach (var (field, value) in new (string, object)[] {
			("sheetActions", sheetActions), ("contextMenuLibrary", contextMenuLibrary),
			("secondaryOptionsParent", new GameObject("Secondary Options", typeof(RectTransform)).transform),
			("libraryBackground", new GameObject("Library Background", typeof(RectTransform)).AddComponent<Image>()),
			("playingLibraryButton", new GameObject("Playing").AddComponent<ExpandableMenuButton>()),
			("visualizationLibraryButton", new GameObject("Visualization").AddComponent<ExpandableMenuButton>()) })
			Wire(toolbars, field, value);
		// What the toolbar's Setup does for these buttons (the rest of it builds the figure palette
		// from prefabs).
		typeof(ToolbarsMenuController).GetMethod("CreateContextMenuCallbacks", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toolbars, null);
		void Click(Component button) => ExecuteEvents.Execute(button.gameObject,
			new PointerEventData(eventSystem) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

		selections.Selections.SelectNote(score, new GlobalNoteIndex(0, 0, 1));
		Click(cut);
		Assert.Equal(4, score.AllStaves[0].Measures[0].Notes[1].Pitch.Step);
		Click(copy);
		Assert.Equal(new[] { 4 }, ClipboardManager.AcquireStavesNotes()[0].ConvertAll(n => n.Pitch.Step));
	}

	// The canvas's reference height follows the screen so the UI keeps its size in inches: a
	// screen 720 pixels high (at the same density) draws it at 1.5 times the pixels of one 1080
	// high.
	[Fact]
	public void DPIScalerKeepsTheUISizeAcrossScreens()
	{
		using var env = new AppTestEnvironment();
		Screen.SetResolution(1280, 720, false);
		try
		{
			var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
			canvas.AddComponent<DPIScaler>();
			EngineLoop.RunFrame();
			Assert.Equal(512f * 720 / 1080, canvas.GetComponent<CanvasScaler>().referenceResolution.y, 3);
		}
		finally
		{
			EngineLoop.Reset();
		}
	}
}
