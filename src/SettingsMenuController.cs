using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsMenuController : MonoBehaviour
{
	[SerializeField] private GameObject noteColorPrefab;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private RectTransform content;

	[SerializeField] private TextMeshProUGUI languageLabel;
	[SerializeField] private Button previousLanguageButton;
	[SerializeField] private Button nextLanguageButton;

	[SerializeField] private AwesomeToggle fullscreenToggle;

	[SerializeField] private TextMeshProUGUI resolutionsLabel;
	[SerializeField] private Button previousResolutionButton;
	[SerializeField] private Button nextResolutionButton;

	[SerializeField] private TextMeshProUGUI noteNamesLabel;
	[SerializeField] private Button previousNoteNamesButton;
	[SerializeField] private Button nextNoteNamesButton;

	[SerializeField] private AwesomeToggle colorblindModeToggle;

	[SerializeField] private TextMeshProUGUI noteColorsPresetLabel;
	[SerializeField] private Button previousNoteColorsPresetButton;
	[SerializeField] private Button nextNoteColorsPresetButton;

	[SerializeField] private RectTransform activeNoteColorsParent;

	[SerializeField] private TextMeshProUGUI notesVolumeLabel;
	[SerializeField] private Slider notesVolumeSlider;

	[SerializeField] private TextMeshProUGUI metronomeVolumeLabel;
	[SerializeField] private Slider metronomeVolumeSlider;

	[SerializeField] private TextMeshProUGUI menusVolumeLabel;
	[SerializeField] private Slider menusVolumeSlider;

	[SerializeField] private TextMeshProUGUI solfegeVoiceLabel;
	[SerializeField] private Button previousSolfegeVoiceButton;
	[SerializeField] private Button nextSolfegeVoiceButton;

	[SerializeField] private AwesomeToggle batterySaverToggle;
	[SerializeField] private AwesomeToggle zoomBarToggle;
	[SerializeField] private AwesomeToggle autoOpenPlaybackLibraryToggle;

	[SerializeField] private List<GameObject> objectsToDisableOnMobile;

	[SerializeField] private List<GameObject> objectsToDisableOnDesktop;

	[SerializeField] private List<GameObject> objectsToDisableOnUWP;

	[SerializeField] private Button resetNoteColorsButton;
	[SerializeField] private Button resetSettingsButton;
	[SerializeField] private Button backButton;

	public System.Action OnCloseSettings;

	private int resolutionIndex;

	private IEnumerator applyResolutionRoutine;
	private Resolution[] allResolutions;
	private List<Resolution> resolutions;

	private struct WindowSize
	{
		public int Width, Height;
	}

	private WindowSize? lastWindowSize;
	private bool isCurrentResolutionStandard;

	private const float resolutionChangeDelay = 0.5f;
	private int nSolfegeVoices;
	private int nNoteNames, nNoteColorsPresets;

	private LanguageZone[] languages;

	private void Awake()
	{
		Language.OnLanguageChanged += OnLanguageChanged;
	}

	private void OnDestroy()
	{
		Language.OnLanguageChanged -= OnLanguageChanged;
	}

	private void Start()
	{
#if UNITY_IOS || UNITY_ANDROID
		foreach (var go in objectsToDisableOnMobile)
#elif UNITY_WSA
		foreach (var go in objectsToDisableOnUWP)
#else
		foreach (var go in objectsToDisableOnDesktop)
#endif
			go.SetActive(false);

		nSolfegeVoices = System.Enum.GetNames(typeof(SolfegeVoiceType)).Length;

		languages = LanguageConfiguration.GetEnabledLanguages();

		nNoteNames = System.Enum.GetNames(typeof(NoteNames)).Length;
		nNoteColorsPresets = System.Enum.GetNames(typeof(NoteColorsPreset)).Length;

		CreateActiveNoteColors();
		SetValuesFromUserSettings();

		DeactivateResetNoteColorsButton();

		previousLanguageButton.onClick.AddListener(() => { IncrementCurrentLanguage(-1); });
		nextLanguageButton.onClick.AddListener(() => { IncrementCurrentLanguage(+1); });

		previousResolutionButton.onClick.AddListener(() => { IncrementCurrentResolutionOption(-1); });
		nextResolutionButton.onClick.AddListener(() => { IncrementCurrentResolutionOption(+1); });

		fullscreenToggle.onValueChanged.AddListener(OnFullScreenToggleChange);

		notesVolumeSlider.onValueChanged.AddListener((val) =>
		{
			UserSettings.Active.NotesVolume = val;
			SetLabelValue(notesVolumeLabel, val);
		});
		metronomeVolumeSlider.onValueChanged.AddListener((val) =>
		{
			UserSettings.Active.MetronomeVolume = val;
			SetLabelValue(metronomeVolumeLabel, val);
		});
		menusVolumeSlider.onValueChanged.AddListener((val) =>
		{
			UserSettings.Active.MenusVolume = val;
			SetLabelValue(menusVolumeLabel, val);
		});

		previousNoteNamesButton.onClick.AddListener(() => { IncrementCurrentNoteNames(-1); });
		nextNoteNamesButton.onClick.AddListener(() => { IncrementCurrentNoteNames(+1); });

		colorblindModeToggle.onValueChanged.AddListener(OnColorblindModeToggleChange);

		previousNoteColorsPresetButton.onClick.AddListener(() => { IncrementCurrentColorsOption(-1); });
		nextNoteColorsPresetButton.onClick.AddListener(() => { IncrementCurrentColorsOption(+1); });

		zoomBarToggle.onValueChanged.AddListener((isOn) => { UserSettings.Active.IsZoomBarActive = isOn; });

		autoOpenPlaybackLibraryToggle.onValueChanged.AddListener((isOn) =>
		{
			UserSettings.Active.AutoOpenPlaybackLibrary = isOn;
		});

		resetSettingsButton.onClick.AddListener(ResetSettings);

		resetNoteColorsButton.onClick.AddListener(ResetNoteColors);

		backButton.onClick.AddListener(OnBackButtonClicked);

		// 1 is the top of the scroll view.
		scrollRect.verticalNormalizedPosition = 1;
	}

	private void OnEnable()
	{
		ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
	}

	private void OnDisable()
	{
		ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
		// Settings are saved whenever the menu is disabled, which covers leaving through the back
		// button.
		UserSettings.Active.Save();
	}

	private void OnLanguageChanged()
	{
		SetNoteNamesLabelValue(UserSettings.Active.NoteNames);
		SetColorsOptionLabelValue(UserSettings.Active.NoteColorsPreset);
	}

	private void SetValuesFromUserSettings()
	{
		//volume
		notesVolumeSlider.value = UserSettings.Active.NotesVolume;
		metronomeVolumeSlider.value = UserSettings.Active.MetronomeVolume;
		menusVolumeSlider.value = UserSettings.Active.MenusVolume;

		//language
		SetLanguageLabelValue(UserSettings.Active.Language);

		//screen
		SetResolutionLabelValue(Screen.width, Screen.height);
		fullscreenToggle.isOn = Screen.fullScreen;

		//labels
		SetColorblindMode(UserSettings.Active.ColorBlindMode);


		SetNoteNamesLabelValue(UserSettings.Active.NoteNames);
		SetColorsOptionLabelValue(UserSettings.Active.NoteColorsPreset);
		SetLabelValue(notesVolumeLabel, notesVolumeSlider.value);
		SetLabelValue(metronomeVolumeLabel, metronomeVolumeSlider.value);
		SetLabelValue(menusVolumeLabel, menusVolumeSlider.value);

		SetActiveNoteColorsAndLabels();

		autoOpenPlaybackLibraryToggle.isOn = UserSettings.Active.AutoOpenPlaybackLibrary;

		zoomBarToggle.isOn = UserSettings.Active.IsZoomBarActive;
	}

	private void UpdateResolutionsIfNeeded(bool forceUpdate = false)
	{
		var newAllResolutions = Screen.resolutions;

		// Screen.resolutions is cached, and the list is rebuilt only when the count of modes
		// changes or forceUpdate is set, so a change that keeps the count keeps the old list.
		if (allResolutions != null && allResolutions.Length == newAllResolutions.Length && !forceUpdate)
			return;

		allResolutions = newAllResolutions;
		resolutions = new List<Resolution>();

		// Consecutive entries with the same width and height, usually the same size at different
		// refresh rates, collapse into one entry; the first of each run is kept. Identical sizes
		// that are not adjacent are not merged.
		foreach (var res in allResolutions)
			if (resolutions.Count == 0)
				resolutions.Add(res);
			else
			{
				var last = resolutions.Last();
				if (last.width != res.width || last.height != res.height)
					resolutions.Add(res);
			}
	}

	/// <summary>
	/// Returns the index of the first entry that is wider, or equally wide and at least as tall.
	/// foundExactMatch is set only on an exact size match. With no such entry it returns
	/// resolutions.Count, which the caller wraps.
	/// </summary>
	private int FindFirstLargerOrEqualResolution(int width, int height, out bool foundExactMatch)
	{
		foundExactMatch = false;
		for (int i = 0; i < resolutions.Count; i++)
		{
			var res = resolutions[i];
			if (res.width >= width)
			{
				// A wider entry is accepted whatever its height. For example, with a 1366x768
				// window and the list 1280x720, 1440x900, this returns 1 with no exact match.
				if (res.width > width) return i;
				if (res.height >= height)
				{
					if (res.height > height) return i;
					foundExactMatch = true;
					return i;
				}
			}
		}

		return resolutions.Count;
	}

	private void SetLabelValue(TextMeshProUGUI label, float val)
	{
		label.text = $"{Mathf.RoundToInt(val * 100)}%";
	}

	private void SetResolutionLabelValue(int width, int height)
	{
		resolutionsLabel.text = $"{width}x{height}";
	}

	private void SetLanguageLabelValue(LanguageZone languageZone)
	{
		languageLabel.text = languageZone.ToNativeName();
	}

	private void SetNoteNamesLabelValue(NoteNames noteNames)
	{
		noteNamesLabel.text = noteNames.ToLocalizedName();
	}

	private void SetColorsOptionLabelValue(NoteColorsPreset noteColorsPreset)
	{
		noteColorsPresetLabel.text = noteColorsPreset.ToLocalizedName();
	}

	private void SetColorblindMode(bool isColorblindModeOn)
	{
		colorblindModeToggle.isOn = isColorblindModeOn;
		previousNoteColorsPresetButton.interactable = !isColorblindModeOn;
		nextNoteColorsPresetButton.interactable = !isColorblindModeOn;

		if (isColorblindModeOn)
		{
			previousNoteColorsPresetButton.image.SetAlpha(0);
			nextNoteColorsPresetButton.image.SetAlpha(0);
			// Switching colour-blind mode on or off always overwrites the preset, so a previously
			// chosen preset or Custom is not kept when the mode is turned off.
			UserSettings.Active.NoteColorsPreset = NoteColorsPreset.Colorblind;
			UserSettings.Active.ColorBlindMode = true;
		}
		else
		{
			previousNoteColorsPresetButton.image.SetAlpha(1);
			nextNoteColorsPresetButton.image.SetAlpha(1);
			if (UserSettings.Active.ColorBlindMode)
				UserSettings.Active.NoteColorsPreset = NoteColorsPreset.Cyrolia;
			UserSettings.Active.ColorBlindMode = false;
		}
	}

	private void IncrementCurrentResolutionOption(int inc)
	{
		UpdateResolutionsIfNeeded();

		// While a change is still pending, the index keeps counting from the pending choice
		// instead of the live screen size, so repeated clicks step through the list.
		if (applyResolutionRoutine != null)
			StopCoroutine(applyResolutionRoutine);
		else
			resolutionIndex = FindFirstLargerOrEqualResolution(Screen.width, Screen.height,
				out isCurrentResolutionStandard);

		// When the window size is not in the list, the index already points at the next larger
		// size, so stepping forward stays on it and stepping back goes one below. For example,
		// 1366x768 resolves to index 1; +1 stays at 1440x900 and -1 moves to 1280x720.
		if (isCurrentResolutionStandard || inc < 0)
			resolutionIndex += inc;
		// Wrapping also covers resolutionIndex == resolutions.Count from the lookup and -1 from
		// stepping back.
		resolutionIndex = resolutions.WrapIndex(resolutionIndex);

		// The actual switch waits resolutionChangeDelay (0.5 s) after the last click. Only the
		// label updates at once, so clicking through many sizes does not resize the window each
		// time.
		applyResolutionRoutine = ChangeResolutionAfterDelay();
		StartCoroutine(applyResolutionRoutine);

		var res = resolutions[resolutionIndex];
		SetResolutionLabelValue(res.width, res.height);
	}

	private IEnumerator ChangeResolutionAfterDelay()
	{
		yield return new WaitForSeconds(resolutionChangeDelay);

		var res = resolutions[resolutionIndex];
		Screen.SetResolution(res.width, res.height, fullscreenToggle.isOn);
		// Clearing the routine makes the next click look up the index again from the real screen
		// size.
		applyResolutionRoutine = null;
	}

	private void IncrementCurrentLanguage(int inc)
	{
		// Adding languages.Length keeps the modulo non-negative for inc = -1. If the current
		// language is not in the enabled list, IndexOf gives -1, so +1 goes to index 0.
		int index = (System.Array.IndexOf(languages, UserSettings.Active.Language) + inc + languages.Length) %
		            languages.Length;
		UserSettings.Active.Language = languages[index];

		SetLanguageLabelValue(UserSettings.Active.Language);

		SetActiveNoteColorsAndLabels();
	}

	private void IncrementCurrentNoteNames(int inc)
	{
		UserSettings.Active.NoteNames = (NoteNames)(((int)UserSettings.Active.NoteNames + inc + nNoteNames) %
		                                            nNoteNames);

		SetNoteNamesLabelValue(UserSettings.Active.NoteNames);

		SetActiveNoteColorsAndLabels();
	}

	private void IncrementCurrentColorsOption(int inc)
	{
		UserSettings.Active.NoteColorsPreset = (NoteColorsPreset)(((int)UserSettings.Active.NoteColorsPreset + inc +
		                                                           nNoteColorsPresets) %
		                                                          nNoteColorsPresets);
		// ColorBlind is reachable only through the colour-blind toggle, so stepping skips it by
		// stepping again in the same direction. This relies on at least one other preset existing,
		// or the recursion never ends.
		if (UserSettings.Active.NoteColorsPreset == NoteColorsPreset.Colorblind) IncrementCurrentColorsOption(inc);

		SetColorsOptionLabelValue(UserSettings.Active.NoteColorsPreset);
		SetActiveNoteColorsAndLabels();
		SetActiveNoteColorsListeners();
		DeactivateResetNoteColorsButton();
	}

	private void OnFullScreenToggleChange(bool isOn)
	{
		if (isOn)
		{
			lastWindowSize = new WindowSize { Width = Screen.width, Height = Screen.height };
			// Fullscreen uses the last entry of Screen.resolutions, and the windowed size is
			// remembered so it can be restored when fullscreen is turned off.
			var res = Screen.resolutions.Last();
			Screen.SetResolution(res.width, res.height, true);
		}
		else
		{
			if (lastWindowSize != null)
				Screen.SetResolution(lastWindowSize.Value.Width, lastWindowSize.Value.Height, false);
			else
				Screen.SetResolution(Screen.width, Screen.height, false);
		}
	}

	private void OnColorblindModeToggleChange(bool isOn)
	{
		SetColorblindMode(isOn);
		// The whole UI is refreshed because SetColorblindMode changed the preset. Setting the
		// toggle again inside it matches the current value, so the handler is not expected to fire
		// again.
		SetValuesFromUserSettings();
		SetActiveNoteColorsListeners();
		DeactivateResetNoteColorsButton();
	}

	private void ResetSettings()
	{
		ConfirmationDialog.Create(
			Language.Get("question-reset-settings-to-default"),
			() =>
			{
				UserSettings.Active.ResetSettings();
				SetValuesFromUserSettings();
				SetActiveNoteColorsListeners();
				DeactivateResetNoteColorsButton();
			});
	}

	private void ResetNoteColors()
	{
		ConfirmationDialog.Create(
			Language.Get("question-reset-note-colors-to-default"),
			() =>
			{
				UserSettings.Active.ResetCustomNoteColors();
				SetValuesFromUserSettings();
			});
	}

	private void DeactivateResetNoteColorsButton()
	{
		bool shouldBeActive = UserSettings.Active.NoteColorsPreset == NoteColorsPreset.Custom;

		// SetActive is called only when the state actually differs.
		if (shouldBeActive != resetNoteColorsButton.gameObject.activeSelf)
			resetNoteColorsButton.gameObject.SetActive(shouldBeActive);
	}

	private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev)
	{
		SetResolutionLabelValue(Screen.width, Screen.height);
	}

	private void OnBackButtonClicked()
	{
		OnCloseSettings?.Invoke();
	}

	private void CreateActiveNoteColors()
	{
		for (int i = 0; i < 7; i++)
		{
			//Each instantiate needs its own inside variables (that's why the declaration of the variables are inside the loop)

			var newCustomNoteColor = Instantiate(noteColorPrefab);
			var newCustomNoteColor_transform = newCustomNoteColor.transform;
			var customNoteColor_image = newCustomNoteColor_transform.GetComponent<Image>();
			newCustomNoteColor_transform.SetParent(activeNoteColorsParent, false);

			// Click listeners are attached here only when the preset is Custom.
			// SetActiveNoteColorsListeners adds or removes them later when the preset changes.
			if (UserSettings.Active.NoteColorsPreset == NoteColorsPreset.Custom)
			{
				int numberOfGridColumns = 7;
				int tone = i;
				ChooseColorDialog dialog = null;
				var button = newCustomNoteColor.GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					dialog = ChooseColorDialog.Create(
						false,
						UserSettings.Active.GetCustomNoteColor(tone),
						numberOfGridColumns,
						string.Format(Language.Get("title-select-color-for"),
							UserSettings.Active.GetLocalizedSemitoneNameOf(tone)), () =>
						{
							// dialog is assigned before the callback can run, because the callback
							// fires only after Create has returned.
							UserSettings.Active.SetCustomNoteColor(tone, dialog.NewColor.Value);
							activeNoteColorsParent.GetChild(tone).GetChild(0).GetComponent<Image>().color =
								dialog.NewColor.Value;
						});
				});
				button.interactable = true;
				customNoteColor_image.enabled = true;
			}

			newCustomNoteColor_transform.GetChild(0).GetComponent<Image>().color =
				UserSettings.Active.GetActiveNoteColor(i);

			newCustomNoteColor_transform.GetChild(1).GetComponent<TextMeshProUGUI>().text =
				UserSettings.Active.GetLocalizedSemitoneNameOf(i).ToString();
		}
	}

	private void SetActiveNoteColorsAndLabels()
	{
		for (int i = 0; i < activeNoteColorsParent.childCount; i++)
		{
			Transform customNoteColor = activeNoteColorsParent.GetChild(i);
			customNoteColor.GetChild(0).GetComponent<Image>().color =
				UserSettings.Active.GetActiveNoteColor(i);
			customNoteColor.GetChild(1).GetComponent<TextMeshProUGUI>().text =
				UserSettings.Active.GetLocalizedSemitoneNameOf(i).ToString();
		}
	}

	private void SetActiveNoteColorsListeners()
	{
		for (int i = 0; i < activeNoteColorsParent.childCount; i++)
		{
			Transform customNoteColor = activeNoteColorsParent.GetChild(i);
			var button = customNoteColor.GetComponent<Button>();
			var image = customNoteColor.GetComponent<Image>();

			// AddListener is not idempotent. Calling this again while the preset stays Custom adds
			// another listener, so one click can open several dialogs.
			if (UserSettings.Active.NoteColorsPreset == NoteColorsPreset.Custom)
			{
				int numberOfGridColumns = 7;
				int tone = i;
				ChooseColorDialog dialog = null;
				button.onClick.AddListener(() =>
				{
					dialog = ChooseColorDialog.Create(
						false,
						UserSettings.Active.GetCustomNoteColor(tone),
						numberOfGridColumns,
						string.Format(Language.Get("title-select-color-for"),
							UserSettings.Active.GetLocalizedSemitoneNameOf(tone)), () =>
						{
							UserSettings.Active.SetCustomNoteColor(tone, dialog.NewColor.Value);
							activeNoteColorsParent.GetChild(tone).GetChild(0).GetComponent<Image>().color =
								dialog.NewColor.Value;
						});
				});
				button.interactable = true;
				image.enabled = true;
			}
			else if (button.onClick != null)
			{
				button.onClick.RemoveAllListeners();
				button.interactable = false;
				image.enabled = false;
			}
		}
	}
}
