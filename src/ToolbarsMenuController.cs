using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Linq;
using static DraggableMenuFigure;
using Functional;


public class ToolbarsMenuController : MonoBehaviour {
	[Flags]
	private enum LibraryType {
		Figures = 1 << 0,
		Visualization = 1 << 1,
		Playing = 1 << 2,
		ContextMenu = 1 << 3
	}

	#region Fields

	#region Inspector Fields

	[Header("Object references")]

	[SerializeField] private ScoreObject scoreObject;

	[SerializeField] private SheetActions sheetActions;

	[SerializeField] private FigureLibraryActions figureLibraryActions;

	[SerializeField] private SelectionsController selections;

	[SerializeField] private SheetPlayer sheetPlayer;

	[SerializeField] private Button undoButton;

	[SerializeField] private Button redoButton;

	// Selection Modes
	[SerializeField] private AwesomeToggle selectMoreAddModeToggle;
	[SerializeField] private AwesomeToggle selectModeToggle;
	[SerializeField] private AwesomeToggle deleteModeToggle;

	// Play and Loop
	[SerializeField] private AwesomeToggle playToggle;
	[SerializeField] private AwesomeToggle loopToggle;

	// Toolbar Menu Mode (Figures or ContextMenu)
	[SerializeField] private AwesomeToggle figuresOrContextMenuToggle;

	// Secondary Toolbars Mode
	[SerializeField] private AwesomeToggle visualizationLibraryToggle;
	[SerializeField] private AwesomeToggle playingLibraryToggle;

	// Figures Library
	[SerializeField] private RectTransform figuresContent;
	[SerializeField] private RectTransform figuresContentExpanded;
	[SerializeField] private RectTransform figuresViewport;
	[SerializeField] private Image figuresLibraryLeftFader;
	[SerializeField] private Image figuresLibraryRightFader;
	[SerializeField] private ScrollRect figuresLibraryScrollRect;

	[SerializeField] private GameObject figuresLibrary;
	[SerializeField] private GameObject figuresLibrarySlider;
	[SerializeField] private GameObject contextMenuLibrary;

	// Indicators
	[SerializeField] private Image figuresLibraryRightIndicator;
	[SerializeField] private Image figuresLibraryLeftIndicator;

	// Secondary Toolbars
	[SerializeField] private GameObject visualizationLibrary;
	[SerializeField] private GameObject playingLibrary;

	// Collapsable Buttons
	[SerializeField] private ExpandableMenuButton visualizationLibraryButton;
	[SerializeField] private ExpandableMenuButton playingLibraryButton;

	// Indicator
	[SerializeField] private Image instrumentImage;

	[SerializeField] private RectTransform library;
	[SerializeField] private Image libraryBackground;

	[SerializeField] private TextMeshProUGUI playingSpeedText;

	// Horizontal drag library
	[SerializeField] private RectTransform figuresLibraryDragger;

	// Sub-Libraries
	[SerializeField] private RectTransform secondaryOptionsParent;

	[SerializeField] private Canvas canvas;

	[SerializeField] private GameObject zoomBar;
	
	// Score settings
	[SerializeField] private AwesomeToggle facesButton;
	[SerializeField] private AwesomeToggle animatedFacesButton;
	[SerializeField] private AwesomeToggle coloredNotesButton;
	[SerializeField] private AwesomeToggle rhythmicSheetButton;
	[SerializeField] private AwesomeToggle solfegeVoicesButton;

	[Header("Asset references")]
	[SerializeField] private Sprite subOptionsOpenMenuSprite;
	[SerializeField] private Sprite subOptionsCloseMenuSprite;
	[SerializeField] private InstrumentFamilySprites instrumentFamilySprites;
	#endregion

	private ToolbarContextMenuButton expandedContextMenuItem;
	private float startYForSubOptionDrag;
	private bool isContextMenuEnabled;
	private bool useNoteColors_BeforeEnablingRhythmicSheet;
	private ToolbarContextMenuButton[] mainContextMenuButtons;
	private ToolbarContextMenuButton[] secondaryContextMenuButtons;
	private ToolbarContextMenuButton buttonOfLastDownPressThatClosedSubOptions;
	private const float distanceToTriggerDrag = 20f;
	private bool subOptionsWereDragged = false;

	private bool playingLibraryLastState;

	private bool isInitialized;
	#endregion

	#region Events functions
	private void Awake() {
		// The screen-size subscription is undone in OnDestroy. The listener pack is not
		// unsubscribed here.
		ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
		Events.AddListenersPack(this)
			.AddListener<ActiveNoteColorsChangeEvent>(OnActiveNoteColorsChangeEvent)
			.AddListener<ZoomBarChangeEvent>(OnZoomBarChangeEvent)
			.AddListener<NewSheetCreatedEvent>(OnNewSheetCreatedEvent);
	}

	private void Start() {
		// Setup can already have run from a NewSheetCreatedEvent that arrived before Start. The
		// isInitialized flag stops it from running twice.
		if (!isInitialized) {
			Setup();
		}
	}
	#endregion

	#region Private Methods
	private void Setup() {
		useNoteColors_BeforeEnablingRhythmicSheet = ScoreSettings.Active.UseNoteColors;
		// The canvas stays hidden while the menu figures are built and the indicators are set, and
		// is shown again at the end of Setup.
		canvas.gameObject.SetActive(false);
		FiguresInstantiator.CreateNotesInMenu(
			(NoteSequenceType[]) Enum.GetValues(typeof(NoteSequenceType)),
			figuresContent,
			scoreObject.SheetConfig,
			scoreObject.DynamicValuesConfig
		);
		FiguresInstantiator.CreateDecoratorsInMenu(
			(DecoratorType[]) Enum.GetValues(typeof(DecoratorType)),
			figuresContent,
			scoreObject.DynamicValuesConfig
		);

		figuresLibrarySlider.SetActive(false); // only set to true if the content's width surpasses the figures library width

		TriggerToolbarSizeChangedActions();

		SetPlayingSpeedText();
		CreateButtonCallbacks();
		CreateContextMenuCallbacks();

		LoadUIFromScoreSettings();
		figuresLibraryScrollRect.onValueChanged.AddListener(val => SetActiveLeftRightIndicatorsInFiguresLibrary());
		// Set the active status for the fader and direction indicators at start time
		SetActiveLeftRightIndicatorsInFiguresLibrary();
		canvas.gameObject.SetActive(true);
		isInitialized = true;
	}

	private void LoadUIFromScoreSettings() {
		facesButton.SetIsOnWithoutCallback(ScoreSettings.Active.UseNoteFaces);
		animatedFacesButton.SetIsOnWithoutCallback(ScoreSettings.Active.UseNoteAnimations);
		coloredNotesButton.SetIsOnWithoutCallback(ScoreSettings.Active.UseNoteColors);
		rhythmicSheetButton.SetIsOnWithoutCallback(ScoreSettings.Active.UseRhythmicSheet);
		ShowOrHideButtonsBasedOnRhythmicSheet(ScoreSettings.Active.UseRhythmicSheet);
		FiguresInstantiator.SetEnabledMenuDecorators(figuresContent, decoratorsToDisableInRhythmicSheetMode, !ScoreSettings.Active.UseRhythmicSheet);
		zoomBar.SetActive(UserSettings.Active.IsZoomBarActive);
	}

	private void OnDestroy() {
		ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
	}

	/// <summary>
	/// Every frame the toggles and buttons are brought into line with the editor and player state.
	/// Values are written only when they differ, and the toggles are set without callbacks, so no
	/// mode change is triggered back.
	/// </summary>
	private void Update() {
		SetTogglesByState();
		SetPlayToggleState();
		SetLoopToggleState();
		SetUndoAndRedoState();
		SetContextMenuState();
		SetContextMenuButtonsState();
	}
	#endregion

	#region Public Methods
	// Called when the respective options are clicked to open the context menu
	public void OpenContextMenu() {
		// An active context menu library means it is already shown or is being turned off, so the
		// toggle is left unchanged.
		if (!contextMenuLibrary.activeSelf) { // If the contextMenu library isn't in the process of being disabled
			figuresOrContextMenuToggle.interactable = true;
			figuresOrContextMenuToggle.isOn = true;
		}
	}

	// Called when the Select more (+add) is clicked
	public void OnSelectMoreAddOptionValueChanged(bool isOn) {
		sheetActions.ModeToggle(SheetActionsUtils.State.SelectMore);
	}

	// Called when the Select is clicked
	public void OnSelectOptionValueChanged(bool isOn) {
		sheetActions.ModeToggle(SheetActionsUtils.State.Select);
	}

	// Called when the delete option is clicked
	public void OnDeleteOptionValueChanged(bool isOn) {
		sheetActions.ModeToggle(SheetActionsUtils.State.Delete);
	}

	// Called when the figures toggle is clicked (on or off)
	public void OnFiguresLibraryClick(bool enableContextMenu) {
		isContextMenuEnabled = enableContextMenu;

		// Activate/Deactivate libraries
		contextMenuLibrary.SetActive(enableContextMenu);
		figuresLibrary.SetActive(!enableContextMenu);
		figuresLibrarySlider.SetActive(!enableContextMenu);

		// Activate sub options library
		secondaryOptionsParent.gameObject.SetActive(enableContextMenu);

		TriggerToolbarSizeChangedActions();
	}

	// Called when the visualization toggle is clicked (on or off)
	public void OnVisualizationLibraryClick(bool isOn) {
		// The playing library's open state is remembered when Visualization opens. When
		// Visualization closes, the playing library is reopened only if playback is still running
		// or paused.
		if (isOn) {
			playingLibraryLastState = playingLibraryButton.IsShowingSubOptions();
			CleanupOnToggleActivation(LibraryType.Visualization);
		} else if (playingLibraryLastState) {
			if (!sheetPlayer.IsStopped()) {
				ChangeStateOfPlayingLibrary(true);
			}
		}
		var expandableButton = visualizationLibraryToggle.GetComponent<ExpandableMenuButton>();

		if (isOn) {
			expandableButton.ShowSubOptions();
		} else {
			expandableButton.HideSubOptions();
		}
	}

	// Called when the playingLibraryToggle toggle is clicked (on or off)
	public void OnPlayingLibraryClick(bool isOn) {
		if (isOn) {
			CleanupOnToggleActivation(LibraryType.Playing);
		}
		var expandableButton = playingLibraryToggle.GetComponent<ExpandableMenuButton>();
		if (isOn) {
			expandableButton.ShowSubOptions();
		} else {
			expandableButton.HideSubOptions();
		}
	}

	private void OnActiveNoteColorsChangeEvent(ActiveNoteColorsChangeEvent obj) {
		scoreObject.ReSkinSheet();
	}

	public void OnNoteColorsValueChanged(bool isOn) {
		scoreObject.SetEnabledNoteColors(isOn);
		SaveScoreSettings();
	}

	public void OnNoteFacesValueChanged(bool isOn) {
		scoreObject.SetEnabledNoteFaces(isOn);
		SaveScoreSettings();
	}

	public void OnNoteAnimationsValueChanged(bool isOn) {
		scoreObject.SetEnabledNoteAnimations(isOn);
		SaveScoreSettings();
	}

	public void OnRhythmicSheetValueChanged(bool isOn) {
		// Backup selection indices
		List<List<NoteIndex>> selectedNoteIndices = selections.Selections.IterateSelectedNoteIndexes().ToListOfLists();

		// Deselect all to prevent errors after converting the score to and from rhythmic sheet mode
		selections.DeselectAllNotes();
		selections.DeselectAllDecorators();
		
		scoreObject.SetEnabledRhythmicSheet(isOn);

		// Restore the selections that existed before switching to and from rhythmic sheet mode
		selections.SelectNotes(selectedNoteIndices, false);
		bool useRhythmicSheet = ScoreSettings.Active.UseRhythmicSheet;
		// Entering rhythmic mode records the current color setting before turning colors off.
		// Leaving it restores that recorded value instead of simply turning colors back on.
		if (useRhythmicSheet) {
			useNoteColors_BeforeEnablingRhythmicSheet = ScoreSettings.Active.UseNoteColors;
			scoreObject.SetEnabledNoteColors(false);
		} else {
			scoreObject.SetEnabledNoteColors(useNoteColors_BeforeEnablingRhythmicSheet);
		}
		ShowOrHideButtonsBasedOnRhythmicSheet(useRhythmicSheet);
		FiguresInstantiator.SetEnabledMenuDecorators(figuresContent, decoratorsToDisableInRhythmicSheetMode, !useRhythmicSheet);
		// If the figure being inserted is a decorator that rhythmic mode disables, insertion mode
		// is switched back to Select.
		var figureToInsert = figureLibraryActions.FigureToInsert as DraggableMenuDecorator;
		// If inserting a decorator that is not going to be on the sheet music anymore...
		if (figureToInsert != null && decoratorsToDisableInRhythmicSheetMode.Contains(figureToInsert.Type)) { 
			// Switch the UI back to Select mode
			sheetActions.ModeToggle(SheetActionsUtils.State.Select); // Select the "Select" toggle
		}
		// The settings are saved with the color preference from before rhythmic mode, so the
		// stored file keeps the user's choice. The in-memory value is then set back to false so
		// that rhythmic mode keeps showing notes without color.
		if (useRhythmicSheet) {
			ScoreSettings.Active.UseNoteColors = useNoteColors_BeforeEnablingRhythmicSheet;
			SaveScoreSettings();
			ScoreSettings.Active.UseNoteColors = false;
		} else {
			SaveScoreSettings();
		}
	}

	private void ShowOrHideButtonsBasedOnRhythmicSheet(bool useRhythmicSheet) {
		// Show/Hide the buttons for options that can only be added when useRhythmicSheet is set to false.
		ButtonsSetInteractable(mainContextMenuButtons, ShouldDisableInRhythmicSheet, !useRhythmicSheet);
		ButtonsSetInteractable(secondaryContextMenuButtons, ShouldDisableInRhythmicSheet, !useRhythmicSheet);
		coloredNotesButton.interactable = !useRhythmicSheet;
	}

	// Called when play button is clicked
	public void OnPlayValueChanged(bool isOn) {
		if (!sheetPlayer.IsPlaying()) {
			if (!sheetPlayer.IsStopped()) {
				sheetPlayer.Resume();
			} else {
				if (!playingLibraryButton.IsShowingSubOptions() && UserSettings.Active.AutoOpenPlaybackLibrary) {
					ChangeStateOfPlayingLibrary(true);
				}
				var selectedNotes = selections.Selections.IterateSelectedNoteIndexes().ToListOfLists();
				// Plays the whole score when every selection list is empty, including when there
				// are no lists at all.
				if (!Functional.F.Range(selectedNotes.Count).Any(s => selectedNotes[s].Count > 0)) {
					sheetPlayer.Play(); // Play the full score
				}
				else {
					// The first selection area gives the playback start; the selection is known to
					// be non-empty here, so MoveNext is expected to yield at least one area.
					var selectionArea = ScoreSelections.IterateSelectionAreas(scoreObject.Score, selectedNotes).GetEnumerator();
					selectionArea.MoveNext();
					float startTime = selectionArea.Current.StartTime;
					int startMeasureIndex = selectionArea.Current.StartMeasureIndex;

					if (!sheetPlayer.IsLooping) {
						sheetPlayer.Play(startMeasureIndex, startTime);
						return;
					}
					// The enumeration is started again rather than reusing the enumerator, so it
					// walks through every area to reach the last one.
					selectionArea = ScoreSelections.IterateSelectionAreas(scoreObject.Score, selectedNotes).GetEnumerator();
					SelectionArea lastArea = null;
					while (selectionArea.MoveNext()) {
						lastArea = selectionArea.Current;
					}
					int endMeasureIndex = lastArea.StartMeasureIndex;
					float selectionDuration = lastArea.Duration;
					// Measure lengths come from the first staff only, so every staff is taken to
					// share the same measure layout.
					Staff staff = scoreObject.Score.AllStaves[0];

					float startTimeInTargetMeasure = lastArea.StartTime;
					float endMeasureTime = 0;


					float measureLength = staff.Measures[endMeasureIndex].TimeSignature.Length();

					// Loop end calculation: the selected range runs from the first selection
					// area's start to the last area's start plus its duration. If that end fits
					// inside the last area's measure (with a 0.0001 tolerance for float error),
					// the end time stays in that measure.
					if (startTimeInTargetMeasure + selectionDuration <= measureLength + Measure.Eps) {
						endMeasureTime = startTimeInTargetMeasure + selectionDuration;
					}
					else {
						// Otherwise the remaining duration is carried into following measures.
						// Example with 4-beat measures, last area starting at beat 3 with duration
						// 6: the first pass takes 1 beat (6 becomes 5) and moves on, the second
						// takes 4 (5 becomes 1), the third ends at beat 1 of the measure two after
						// the start.
						while (selectionDuration > 0) {
							measureLength = staff.Measures[endMeasureIndex].TimeSignature.Length();

							if (startTimeInTargetMeasure + selectionDuration > measureLength) {
								selectionDuration -= measureLength - startTimeInTargetMeasure;
								startTimeInTargetMeasure = 0;
								endMeasureIndex += 1;
							}
							else {
								endMeasureTime = selectionDuration;
								break;
							}
						}
					}
					sheetPlayer.Play(startMeasureIndex, startTime, endMeasureIndex, endMeasureTime);
				}
			}
		} else {
			sheetPlayer.Pause();
		}
	}

	// Called when stop button is clicked
	public void OnStopClick() {
		if (playingLibraryButton.IsShowingSubOptions() && UserSettings.Active.AutoOpenPlaybackLibrary) {
			ChangeStateOfPlayingLibrary(false);
		}
		sheetPlayer.Stop();
	}

	// Called when loop button is clicked
	public void OnLoopClick(bool state) {
		// Turning loop on or off also opens the playing library if it is closed.
		sheetPlayer.IsLooping = state;
		if (!playingLibraryButton.IsShowingSubOptions()) {
			ChangeStateOfPlayingLibrary(true);
		}
	}

	public void OnMetronomeClick(bool state) {
		sheetPlayer.UseMetronome = state;
	}

	public void OnCountdownClick(bool state) {
		sheetPlayer.DoCountdown = state;
	}

	// Used in the next and previous buttons for playing speed
	public void OnPlayingSpeedNextClick() {
		sheetPlayer.IncreasePlayingSpeed();
		SetPlayingSpeedText();
	}

	public void OnPlayingSpeedPreviousClick() {
		sheetPlayer.DecreasePlayingSpeed();
		SetPlayingSpeedText();
	}

	// Called when the staves options button is clicked
	public void OnStavesButtonClick() {
		// Playback stops first. The dialog edits a copy of the score, and its references are
		// copied back only when the dialog reports changes.
		sheetPlayer.Stop();
		var scoreCopy = new Score(scoreObject.Score);
		StavesDialog.Create(scoreCopy,
			changes => {
				scoreObject.Score.CopyReferencesFromDiscardableScore(scoreCopy);
				sheetActions.UpdateSystemsBasedOnPartOrStaffChanges(changes);
			},
			null,
			false
		);
	}

	// Called by the keyboard shortcuts on the keyboard
	public void SelectMenuNoteByIndex(int index) {
		// The index counts children of the figures content, so it depends on the order the notes
		// and decorators were created in Setup.
		selections.SelectMenuNote(figuresContent.GetChild(index).GetComponent<DraggableMenuFigure>());
	}

	// Called when clicking the figures library scroll bar or dragging the content (done in OnValueChanged event)
	public void OnFiguresLibraryScrollChange(Vector2 value) {
		ChangeFiguresLibraryIndicatorsState();
	}
	#endregion

	#region Helper Methods
	/// <summary>
	/// Clef, key signature and transpose options are disabled while rhythmic sheet mode is on.
	/// </summary>
	private static bool ShouldDisableInRhythmicSheet(ToolbarContextMenuButton contextMenuButton) {
		return contextMenuButton.OptionType == ContextMenuOptionType.Clef
			|| contextMenuButton.OptionType == ContextMenuOptionType.KeySignature
			|| contextMenuButton.OptionType == ContextMenuOptionType.Transpose;
	}

	private static void ButtonsSetInteractable(ToolbarContextMenuButton[] buttons, Func<ToolbarContextMenuButton, bool> condition, bool state) {
		foreach (var contextMenuButton in buttons) {
			if (contextMenuButton != null && condition(contextMenuButton)) {
				contextMenuButton.Button.interactable = state;
			}
		}
	}

	/// <summary>
	/// These decorators are disabled in the menu while rhythmic sheet mode is on.
	/// </summary>
	private readonly HashSet<DecoratorType> decoratorsToDisableInRhythmicSheetMode = new HashSet<DecoratorType>() {
		DecoratorType.Sharp,
		DecoratorType.Flat,
		DecoratorType.Natural
	};

	private void OnZoomBarChangeEvent(ZoomBarChangeEvent e) {
		zoomBar.SetActive(e.isZoomBarActive);
	}

	private void SaveScoreSettings() {
		// Settings are saved only when a project path exists.
		if (Overlord.ProjectScorePath != null) {
			ScoreProjectManager.SaveScoreSettings(Path.GetDirectoryName(Overlord.ProjectScorePath));
		}
	}

	private void OnNewSheetCreatedEvent(NewSheetCreatedEvent e) {
		// The first new-sheet event can arrive before Start. Once set up, only the setting-driven
		// toggles are reloaded.
		if (!isInitialized) {
			Setup();
		} else {
			LoadUIFromScoreSettings();
		}
	}

	private void ChangeStateOfPlayingLibrary(bool state) {
		if (state) {
			playingLibraryButton.ShowSubOptions();
		} else {
			playingLibraryButton.HideSubOptions();
		}
		playingLibraryToggle.isOn = state;
	}

	// Certain actions are to be triggered when the toolbars change size (e.g. when screen size changes). Extracted to this function
	// so that they aren't missed out when more actions will need to be added between them.
	private void TriggerToolbarSizeChangedActions() {
		ChangeFiguresLibraryIndicatorsState();
		// The slider width check applies only while the figures library is shown. With the context
		// menu shown, other listeners are told the size changed instead.
		if (!isContextMenuEnabled) {
			StartCoroutine(ChangeSliderState());
		} else {
			Events.Raise(new ToolbarSizeChangedEvent());
		}
	}

	private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev) {
		// A destroyed MonoBehaviour compares equal to null in Unity. This guard covers a
		// screen-size event that arrives after destruction but before unsubscribing.
		if (this != null) {
			TriggerToolbarSizeChangedActions();
		}
	}

	private IEnumerator ChangeSliderState() {
		// Waits one frame and then the end of the next frame so that layout has updated the
		// content and viewport widths before they are compared.
		yield return null;
		yield return Yielders.EndOfFrame;

		float viewportWidth = ((RectTransform) figuresContent.parent).rect.width;
		float totalContentWidth = figuresContent.rect.width;
		figuresLibrarySlider.SetActive(totalContentWidth > viewportWidth);
	}

	// Change each direction indicators' state
	private void ChangeFiguresLibraryIndicatorsState() {
		// Arrows show only when the scroll position is away from that end (by more than 0.001 of
		// the range) and the matching fader is visible.
		figuresLibraryLeftIndicator.gameObject.SetActive(figuresLibraryScrollRect.horizontalNormalizedPosition > 0.001f && figuresLibraryLeftFader.color.a > 0);
		figuresLibraryRightIndicator.gameObject.SetActive((figuresLibraryScrollRect.horizontalNormalizedPosition < 0.999f) && figuresLibraryRightFader.color.a > 0);
	}

	// Set the visual status of the toggles based on the status of the sheet actions
	private void SetTogglesByState() {
		SheetActionsUtils.State selectionMode = sheetActions.GetCurrentSelectionMode();
		// Calculate the toggles' states based on the selection mode
		bool delete = selectionMode == SheetActionsUtils.State.Delete;
		bool selectMore = selectionMode == SheetActionsUtils.State.SelectMore;
		bool select = selectionMode == SheetActionsUtils.State.Select;
		if (deleteModeToggle.isOn != delete) {
			deleteModeToggle.SetIsOnWithoutCallback(delete);
		}

		if (selectMoreAddModeToggle.isOn != selectMore) {
			selectMoreAddModeToggle.SetIsOnWithoutCallback(selectMore);
		}

		if (selectModeToggle.isOn != select) {
			selectModeToggle.SetIsOnWithoutCallback(select);
		}
	}

	// Changes the state of play/pause button toggle depending on the current status of sheetPlayer
	private void SetPlayToggleState() {
		bool newState = sheetPlayer.IsPlaying();
		if (playToggle.isOn != newState) {
			playToggle.SetIsOnWithoutCallback(newState);
		}
	}

	private void SetLoopToggleState() {
		bool newState = sheetPlayer.IsLooping;
		if (loopToggle.isOn != newState) {
			loopToggle.SetIsOnWithoutCallback(newState);
		}
	}

	// Switches the interactable status for the undo/redo Buttons depending on whether there is something to undo or redo
	private void SetUndoAndRedoState() {
		bool retrievedCanUndo = UndoSystem.CanUndo();
		bool retrievedCanRedo = UndoSystem.CanRedo();
		if (undoButton.interactable != retrievedCanUndo) {
			undoButton.interactable = retrievedCanUndo;
		}
		if (redoButton.interactable != retrievedCanRedo) {
			redoButton.interactable = retrievedCanRedo;
		}
	}

	private void SetContextMenuState() {

	}

	private void SetContextMenuButtonsState() {
		foreach (var button in mainContextMenuButtons) {
			bool interactable = sheetActions.contextMenuActions.IsOptionCurrentlyValid(button.OptionType);
			if (interactable != button.Button.interactable) {
				button.Button.interactable = interactable;
			}
		}
		foreach (var button in secondaryContextMenuButtons) {
			bool interactable = sheetActions.contextMenuActions.IsOptionCurrentlyValid(button.OptionType);
			if (interactable != button.Button.interactable) {
				button.Button.interactable = interactable;
			}
		}
	}

	// Adds pointer down and up event listeners to a button so that its action repeats while the button is held down
	private void SetTriggersForButton(Button button, Action onAction) {
		var buttonTrigger = button.gameObject.AddComponent<EventTrigger>();
		buttonTrigger.AddListenerForLeftButton(
			EventTriggerType.PointerDown,
			(evt) => {
				if (!button.interactable) {
					sheetActions.StopRepeatingAction();
				} else {
					sheetActions.SetRepeatingAction(new RepeatingAction(
						this,
						() => {
							if (!button.interactable) {
								sheetActions.StopRepeatingAction();
							} else {
								onAction();
							}
						}));
				}
			});
		buttonTrigger.AddListenerForLeftButton(
			EventTriggerType.PointerUp,
			(evt) => {
				sheetActions.StopRepeatingAction();
			});
	}

	private void CreateButtonCallbacks() {
		// Action done when moving to the next and previous steps
		SetTriggersForButton(undoButton, sheetActions.Undo);
		SetTriggersForButton(redoButton, sheetActions.Redo);
	}

	private void CreateContextMenuCallbacks() {
		// Action done on mouse drag of all menus		   
		mainContextMenuButtons = contextMenuLibrary.GetComponentsInChildren<ToolbarContextMenuButton>(true);
		secondaryContextMenuButtons = secondaryOptionsParent.GetComponentsInChildren<ToolbarContextMenuButton>(true);
		IEnumerable<BaseExpandableOptionsButton> allMenuButtons = mainContextMenuButtons
			.Append<BaseExpandableOptionsButton>(secondaryContextMenuButtons)
			.Append(playingLibraryButton, visualizationLibraryButton);

		foreach (var button in allMenuButtons) {
			button.Init();

			if (button.SubOptionsCloseButton != null) {
				var closeExpandableMenuItemTrigger = button.SubOptionsCloseButton.gameObject.AddComponent<EventTrigger>();
				closeExpandableMenuItemTrigger.AddListenerForLeftButton(
					EventTriggerType.PointerDown,
					(evt) => {
						// Pressing the close handle of another item closes the currently expanded
						// one first. The press height is recorded for the drag threshold.
						if (expandedContextMenuItem != button) {
							HideAnyOpenSubOptions();
						}
						startYForSubOptionDrag = PointerInput.GetPointerPosition().y;
					});
				closeExpandableMenuItemTrigger.AddListenerForLeftButton(
					EventTriggerType.PointerUp,
					(evt) => {
						// If it wasn't dragged, then this is a click event
						if (!subOptionsWereDragged) {
							// and the context menu this item belongs to is the expanded one so close it
							if (expandedContextMenuItem == button) {
								HideAnyOpenSubOptions();
							} else {
								// Otherwise close any expanded and  open this one
								HideAnyOpenSubOptions();
								OpenSubOptions(button);
							}
						}
						if (subOptionsWereDragged) {
							subOptionsWereDragged = false;
						}
					});
				closeExpandableMenuItemTrigger.AddListenerForLeftButton(
					EventTriggerType.Drag,
					(evt) => {
						if (subOptionsWereDragged) {
							return;
						}

						// An upward drag of more than 20 units opens the sub-options, and a
						// downward drag of more than 20 closes them. Only one of these happens per
						// press.
						float dragDistance = PointerInput.GetPointerPosition().y - startYForSubOptionDrag;
						if (!button.IsShowingSubOptions()) {
							if (dragDistance > distanceToTriggerDrag) {
								subOptionsWereDragged = true;
								OpenSubOptions(button);
							}
						}
						else {
							if (dragDistance < -distanceToTriggerDrag) {
								subOptionsWereDragged = true;
								HideAnyOpenSubOptions();
							}
						}
					});
			}
			var expandableMenuItemTrigger = button.gameObject.AddComponent<EventTrigger>();
			expandableMenuItemTrigger.AddListenerForLeftButton(EventTriggerType.PointerClick,
				(evt) => {
					if (button.Button != null && !button.Button.interactable) {
						return;
					}
					// A context menu button runs its option on click only while its sub-options
					// are closed.
					if (button is ToolbarContextMenuButton && !button.IsShowingSubOptions()) {
						// if it doesn't show subOptions, then the clicking on it calls the context menu option.
						CallContextMenuOption((ToolbarContextMenuButton) button);						
					}
				});

			expandableMenuItemTrigger.AddListenerForLeftButton(EventTriggerType.PointerDown,
				(evt) => {
					// The expanded item closed by this press is remembered, so that the click
					// which follows does not reopen it in ToggleMeasureProperties.
					buttonOfLastDownPressThatClosedSubOptions = null;
					// if a context menu piece is expanded and the main context menu (not a subContextMenu) item isn't clicked on
					// Hide any open subOptions.
					if (expandedContextMenuItem != null) {
						// Presses inside the secondary options panel keep the expanded item open.
						var isSecondaryContextMenuButton = Array.IndexOf(secondaryContextMenuButtons, button) != -1;
						if (!isSecondaryContextMenuButton) {
							buttonOfLastDownPressThatClosedSubOptions = expandedContextMenuItem;
							HideAnyOpenSubOptions();
						}
					}
					if (button.SubOptions != null) {
						startYForSubOptionDrag = PointerInput.GetPointerPosition().y;
					}
				});	// End of Pointer Down event
			if (button.SubOptions != null) { // End of if block checking if this menu-button's expandedMenu is not null
				expandableMenuItemTrigger.AddListenerForLeftButton(EventTriggerType.Drag,
					(evt) => {
						if (!button.IsShowingSubOptions() && PointerInput.GetPointerPosition().y - startYForSubOptionDrag > distanceToTriggerDrag) {
							OpenSubOptions(button);
						}
					});	// End of Drag event
			}
		}
		var libraryBackgroundTrigger = libraryBackground.gameObject.AddComponent<EventTrigger>();
		libraryBackgroundTrigger.AddListenerForLeftButton(EventTriggerType.PointerDown, (ev) => HideAnyOpenSubOptions());
	}
	
	// Handle both open (called when the sub option is a collapsable button that has a sub option not early opened) state of the sub options
	private void OpenSubOptions(BaseExpandableOptionsButton button) {
		if (expandedContextMenuItem == null) { // If no other context menu content is open
			if (button is ExpandableMenuButton) {
				var menuButton = button.GetComponent<AwesomeToggle>();
				menuButton.isOn = !menuButton.isOn;
			} else {
				button.ShowSubOptions();
				expandedContextMenuItem = (ToolbarContextMenuButton) button;
				ChangeSubOptionsComponents("close", subOptionsCloseMenuSprite);
			}
		}
	}

	private void HideAnyOpenSubOptions() {
		if (expandedContextMenuItem != null) { // if another item is open
			// Close it
			expandedContextMenuItem.HideSubOptions();
			ChangeSubOptionsComponents("open", subOptionsOpenMenuSprite);
			expandedContextMenuItem = null;
		}
	}


	/// <summary>
	/// Must be called while expandedContextMenuItem is set. The close handle's first child is
	/// expected to hold the indicator Image.
	/// </summary>
	private void ChangeSubOptionsComponents(string tooltipString, Sprite openOrCloseSprite) {
		var subOptionsCloseButton = expandedContextMenuItem.SubOptionsCloseButton;
		if (subOptionsCloseButton == null) {
			return;
		}
		subOptionsCloseButton.GetComponent<ButtonAddons>().TranslationID = tooltipString;
		var indicatorImage = subOptionsCloseButton.GetChild(0).GetComponent<Image>();
		indicatorImage.sprite = openOrCloseSprite;
	}

	/// <summary>
	/// Calls the context menu option of the ToolbarContextMenuButton.
	/// </summary>
	private void CallContextMenuOption(ToolbarContextMenuButton button) {
		sheetActions.StopOngoingActions();

		switch (button.OptionType) {
			case ContextMenuOptionType.Copy:
				sheetActions.contextMenuActions.Copy();
				break;
			case ContextMenuOptionType.PasteNotes:
				sheetActions.contextMenuActions.PasteNotes();
				break;
			case ContextMenuOptionType.PasteMeasures:
				sheetActions.contextMenuActions.PasteMeasures();
				break;
			case ContextMenuOptionType.PasteMeasuresAfter:
				sheetActions.contextMenuActions.PasteMeasuresAfter();
				break;
			case ContextMenuOptionType.CutNotes:
				sheetActions.contextMenuActions.CutNotes();
				break;
			case ContextMenuOptionType.CutMeasures:
				sheetActions.contextMenuActions.CutMeasures();
				break;
			case ContextMenuOptionType.DeleteNotes:
				sheetActions.contextMenuActions.DeleteNotes();
				break;
			case ContextMenuOptionType.DeleteMeasures:
				sheetActions.contextMenuActions.DeleteMeasures();
				break;
			case ContextMenuOptionType.SelectAllNotes:
				sheetActions.contextMenuActions.SelectAllNotes();
				break;
			case ContextMenuOptionType.AddRepeatSection:
				sheetActions.contextMenuActions.AddRepeatSection();
				break;
			case ContextMenuOptionType.AddRepeatSectionEndings:
				sheetActions.contextMenuActions.AddRepeatSectionEnding();
				break;
			case ContextMenuOptionType.DeleteRepeatSection:
				sheetActions.contextMenuActions.DeleteRepeatSection();
				break;
			case ContextMenuOptionType.DeleteRepeatSectionEndings:
				sheetActions.contextMenuActions.DeleteRepeatSectionEnding();
				break;
			case ContextMenuOptionType.AddMeasures:
				sheetActions.contextMenuActions.AddMeasures();
				break;
			case ContextMenuOptionType.Transpose:
				sheetActions.contextMenuActions.Transpose();
				break;
			case ContextMenuOptionType.Tuplets:
				sheetActions.contextMenuActions.Tuplet();
				break;
			case ContextMenuOptionType.MeasureProperties:
				ToggleMeasureProperties(button);
				break;
			case ContextMenuOptionType.TimeSignature:
				sheetActions.contextMenuActions.ChangeTimeSignature();
				break;
			case ContextMenuOptionType.Tempo:
				sheetActions.contextMenuActions.ChangeBpm();
				break;
			case ContextMenuOptionType.Clef:
				sheetActions.contextMenuActions.ChangeClef();
				break;
			case ContextMenuOptionType.KeySignature:
				sheetActions.contextMenuActions.ChangeKeySignature();
				break;
			default:
				return;
		}
	}

	private void ToggleMeasureProperties(ToolbarContextMenuButton button) {
		if (expandedContextMenuItem != null) {
			HideAnyOpenSubOptions();
		} else {
			// Reopens measure properties only if this same press did not just close them.
			if (buttonOfLastDownPressThatClosedSubOptions != button) {
				OpenSubOptions(button);
			}
		}
	}

	private void CleanupOnToggleActivation(LibraryType activatedLibrary) {
		// Deactivate other active toggles
		if (activatedLibrary != LibraryType.Visualization && visualizationLibraryToggle.isOn) {
			visualizationLibraryToggle.isOn = false;
		}

		// Precedence is (not Playing and stopped) or Visualization. Opening another library closes
		// the playing library only while playback is stopped, but opening Visualization always
		// closes it.
		if (activatedLibrary != LibraryType.Playing && sheetPlayer.IsStopped() || activatedLibrary == LibraryType.Visualization) {
			if (playingLibraryToggle.isOn) {
				playingLibraryToggle.isOn = false;
			}
		}
	}

	private void SetPlayingSpeedText() {
		// A speed of 1.25 shows as "125%".
		playingSpeedText.text = $"{sheetPlayer.PlayingSpeed * 100}%";
	}

	// Sets the left & right faders' visibility, hiding the right fader when the far right end of the figures library is reached and
	// the left fader when the far left end is reached
	private void SetActiveLeftRightIndicatorsInFiguresLibrary() {
		float totalContentWidth = figuresContent.rect.width;
		float viewportWidth = figuresViewport.rect.width;
		float xPosition = figuresContent.localPosition.x;
		// The right fader hides when the content is scrolled to within 1 unit of its far end. For
		// example, with 1000-wide content in a 400 viewport, that is when x < -599.
		if (xPosition < -(totalContentWidth - viewportWidth) + 1f) {
			if (figuresLibraryRightFader.color.a > 0f) {
				figuresLibraryRightFader.SetAlpha(0f);
			}
		} else if (figuresLibraryRightFader.color.a == 0f) {
			figuresLibraryRightFader.SetAlpha(1f);
		}

		if (xPosition > -1f) { // remainder of the value to account for inconsistencies while scrolling.
			if (figuresLibraryLeftFader.color.a > 0f) {
				figuresLibraryLeftFader.SetAlpha(0f); // Set left indicator to inactive
			}
		} else if (figuresLibraryLeftFader.color.a == 0f) {
			figuresLibraryLeftFader.SetAlpha(1f); // Set left indicator to active
		}
	}
	#endregion
}
