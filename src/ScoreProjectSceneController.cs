/*
 * Drives the score list screen: it loads project metadata, sorts it, and fills a scroll list with
 * one pooled object per project. It also runs the side menu, the settings slide-in, credits, and
 * the delete, duplicate and rename commands for selected projects. Most changes end in Refresh,
 * which clears selection, reloads, sorts and rebuilds the list objects in that fixed order. The
 * list is kept in ascending order and the reverse direction is applied only when display indexes
 * are mapped to list indexes. Without the full version, only the two oldest projects can be
 * opened, and the trial score limit blocks creating, importing and duplicating.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Cyrolia;
using Functional;

/// <summary>
/// View controller for the score project scene.
/// </summary>
public class ScoreProjectSceneController : MonoBehaviour, IInputMapper {
	/// <summary>
	/// Bit flags so that callers can combine steps; Refresh tests each bit on its own and always
	/// runs the set steps in one fixed order.
	/// </summary>
	[Flags]
	private enum RefreshType {
		LoadMetas = 1 << 0,
		Sort = 1 << 1,
		UpdateObjects = 1 << 2,
		Deselect = 1 << 3,

		All = LoadMetas | Sort | UpdateObjects | Deselect,
	}

	/// <summary>
	/// Pairs a project's metadata with its selection flag. Keeping the flag with the data lets a
	/// re-sort carry the selection along, which is then painted back onto whichever list object
	/// shows the entry.
	/// </summary>
	private class ProjectMetaSelection {
		public ProjectMeta projectMeta;
		public bool isSelected;
	}


	#region - Serialized Fields -
	[Space, SerializeField] private GameObject creditsPrefab;
	[SerializeField] private GameObject scoreProjectListPrefab;
	[SerializeField] private GameObject scoreProjectListNewPrefab;

	[Space, SerializeField] private Camera sceneCamera;

	[Space, SerializeField] private Button backButton;
	[SerializeField] private RectTransform workingArea;
	[SerializeField] private RectTransform projectsContentList;
	[SerializeField] private ScrollRect scrollRect;

	[Space, SerializeField] private AwesomeToggle selectionModeToggle;

	[Space, SerializeField] private RectTransform sideMenu; // permanent menu
	[SerializeField] private RectTransform subSideMenuParent; // menu with settings entries
	[SerializeField] private RectTransform settingsParent;
	[SerializeField] private Image sidebarBackgroundTint;

	[SerializeField] private TextMeshProUGUI versionLabel;

	[Space, SerializeField] private Image titleArrowImage;
	[SerializeField] private Image authorArrowImage;
	[SerializeField] private Image dateArrowImage;
	[SerializeField] private Image colorArrowImage;
	[SerializeField] private Sprite arrowUp;
	[SerializeField] private Sprite arrowDown;

	[Space, SerializeField] private GameObject deleteButtonObject;
	[SerializeField] private GameObject duplicateButtonObject;
	[SerializeField] private GameObject renameButtonObject;
	[SerializeField] private GameObject newScoreButtonObject;

	[Space, SerializeField] private Sprite[] icons;
	#endregion

	#region - private fields -
	private Sequence settingsMenuTween;
	private bool isSettingsMenuActive;
	private Color cameraColor;
	private GameObject creditsObject;
	private RectTransform settingsMenu;
	private Dictionary<string, Sprite> nameToIcon;
	/// <summary>
	/// Always in ascending sort order, even when the list is shown reversed.
	/// </summary>
	private List<ProjectMetaSelection> projectMetas = new List<ProjectMetaSelection>();
	/// <summary>
	/// Number of ProjectSortType values, used as the modulus in GetNextEnumValue.
	/// </summary>
	private int nProjectSortTypes;

	/// <summary>
	/// Usage opens a project on click; Selection toggles its selection flag instead.
	/// </summary>
	private ProjectInteractionMode interactionMode;

	/// <summary>
	/// Pending delayed menu fix after a resize, kept so that a newer resize can cancel it.
	/// </summary>
	private Coroutine setSizeFromAspectRatioRoutine;
	#endregion

	/// <summary>
	/// Order of entries as they are passed to the side menu builder.
	/// </summary>
	private readonly SideMenuEntryType[] menuEntries = {
		SideMenuEntryType.Import,

		// Settings submenu
		SideMenuEntryType.Settings,
		SideMenuEntryType.Unlock,
		SideMenuEntryType.Help,
		SideMenuEntryType.Credits,

		SideMenuEntryType.Exit,
	};

	/// <summary>
	/// Static, so the chosen sort and its direction outlive this scene instance and are restored by
	/// SetInitialSortType the next time the scene loads.
	/// </summary>
	private static ProjectSortType sortType;
	private static bool isReverseSort;


	#region - Unity Lifecycle -
	private void Awake() {
		Language.OnLanguageChanged += OnLanguageChanged;
		ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
	}

	/// <summary>
	/// Unsubscribes from the static events so that they do not call into a destroyed controller;
	/// the tween is killed because it is created with auto-kill off.
	/// </summary>
	private void OnDestroy() {
		Language.OnLanguageChanged -= OnLanguageChanged;
		ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;

		if (settingsMenuTween != null) {
			settingsMenuTween.Kill();
		}
	}

	/// <summary>
	/// Runs as a coroutine only so that the quick start tips can be shown one frame after setup.
	/// </summary>
	private IEnumerator Start() {
		SetInitialSortType();

		nameToIcon = new Dictionary<string, Sprite>();
		foreach (Sprite icon in icons) {
			// Strips everything up to and including the first underscore. For a name with no
			// underscore, IndexOf returns -1, so the whole name is kept; if two names end up the
			// same, the later sprite wins.
			string iconName = icon.name.Substring(icon.name.IndexOf("_") + 1);
			nameToIcon[iconName] = icon;
		}

		Action call = null;
		// The callback handed to the menu builder calls this same delegate, so the menu can
		// rebuild itself with identical arguments; it has to be declared first and assigned after,
		// so that the lambda can refer to it.
		call = () => SideMenuMethods.CreateMenuEntries(menuEntries, nameToIcon, sideMenu, OnMenuEntryClick, () => call());
		call();

		nProjectSortTypes = Enum.GetValues(typeof(ProjectSortType)).Length;

		interactionMode = ProjectInteractionMode.Usage;

		// Must run before the first Refresh so that the default scores appear in the initial list.
		CreateDefaultScoreIfNeeded();
		Refresh(RefreshType.All);
		LocalizeVersion();

		if (!UserSettings.Active.UniqueEvents.Contains("didSeeScoreManagerQuickStart")) {
			yield return null;
			// The event is recorded only when the callback reports isOn, so the tips keep
			// appearing on later starts until that happens.
			TipsDialog.Create(TipsDialog.TipsType.WelcomeTips, null, (isOn) => {
				if (isOn) {
					UserSettings.Active.UniqueEvents.Add("didSeeScoreManagerQuickStart");
					UserSettings.Active.Save();
				}
			});
		}
	}
	#endregion

	#region - IInputMapper -
	public void Register(IInputContext context) {
		context.AddKeyListener(KeyCode.Escape, KeyState.Down, HandleEsc);
	}

	/// <summary>
	/// Escape always asks to quit, and returning true reports the key as handled.
	/// </summary>
	private bool HandleEsc(KeyCode key, KeyState state) {
		ExitApplication();
		return true;
	}
	#endregion

	#region - Side Menu UI Event Listener -
	public void OnSideTintClick() {
		ToggleSettings();
	}

	public void OnTitleSortButtonClick() {
		SetProjectManagerSort(ProjectSortType.Title, titleArrowImage);
	}

	public void OnAuthorSortButtonClick() {
		SetProjectManagerSort(ProjectSortType.Author, authorArrowImage);
	}

	public void OnDateSortButtonClick() {
		SetProjectManagerSort(ProjectSortType.ModificationDate, dateArrowImage);
	}

	public void OnColorSortButtonClick() {
		SetProjectManagerSort(ProjectSortType.Color, colorArrowImage);
	}

	// Start Selection Mode Button on the right
	// This button starts a selection mode which makes the manager display the
	// selection bar buttons like delete, duplicate and rename and further more
	// highlighting the score object when clicked.
	public void OnSelectButtonToggle(bool isOn) {
		if (isOn) {
			interactionMode = ProjectInteractionMode.Selection;
			HighlightAllProjects();
		} else {
			interactionMode = ProjectInteractionMode.Usage;
			DeselectAllProjects();
		}
	}

	// Delete Score Button at the bottom right of the project manager,
	// when in selection mode.
	public void OnDeleteButtonClick() {
		// Filters the selected entries and maps them to their project metadata; both the confirm
		// action and the prompt text below use this result.
		var selectedMetas =
			projectMetas
			.Filter((meta) => meta.isSelected)
			.Map((meta) => meta.projectMeta);

		// After deleting, everything is reloaded, and the scroll view is corrected once the list
		// has shrunk.
		Action onConfirm = () => {
			ScoreProjectManager.DeleteProjects(selectedMetas);
			Refresh(RefreshType.All);
			StartCoroutine(ScrollRectCorrection());
		};

		var length = selectedMetas.Length();
		// A single project is named in the prompt by its title; any other count is shown as a
		// number.
		if (length == 1) {
			ConfirmationDialog.Create(
				string.Format(Language.Get("question-really-delete-project"), selectedMetas.Head().Title),
				onConfirm
			);
		} else {
			ConfirmationDialog.Create(
				string.Format(Language.Get("question-really-delete-projects"), length),
				onConfirm
			);
		}
	}

	/// <summary>
	/// Waits a frame and then the end of the next frame so that the layout reflects the shorter
	/// content before the position is read. A position within 0.001 of the bottom is snapped to
	/// exactly 0.
	/// </summary>
	private IEnumerator ScrollRectCorrection() {
		// Most low level solution. Workarounds the problem if a delay has to be waited to update the ScrollRect correctly
		yield return null;
		yield return Yielders.EndOfFrame;

		if (scrollRect.verticalNormalizedPosition < 0.001f) {
			scrollRect.verticalNormalizedPosition = 0f;
		}
	}

	// Rename Score Button at the bottom right of the project manager,
	// when in selection mode.
	public void OnRenameButtonClick() {
		ScoreInfoDialog scoreInfoDialog = null;

		var selectedMetas =
			projectMetas
			.Filter((meta) => meta.isSelected)
			.Map((meta) => meta.projectMeta);
		var hasMultipleTitles = false;
		var hasMultipleAuthors = false;
		var hasMultipleColors = false;

		// Look for the first item where it's different
		var e = selectedMetas.GetEnumerator();
		e.MoveNext();
		var current = e.Current;
		var title = current.Title;
		var author = current.Author;
		var color = current.HexColor;
		while (!hasMultipleTitles && !hasMultipleAuthors && !hasMultipleColors && e.MoveNext()) {
			var meta = e.Current;
			if (meta.Title != title) {
				// Shown in the dialog as a placeholder; the confirm action below treats an
				// unchanged placeholder as keep each title.
				title = "<" + Language.Get("multiple-values") + ">";
				hasMultipleTitles = true;
			}
			if (meta.Author != author) {
				author = "<" + Language.Get("multiple-values") + ">";
				hasMultipleAuthors = true;
			}
			if (meta.HexColor != color) {
				// An empty colour marks mixed colours for the dialog.
				color = "";
				hasMultipleColors = true;
			}
		}

		scoreInfoDialog = ScoreInfoDialog.Create(
			title,
			author,
			color,
			() => {
				// Confirm action of the score config dialog
				string newTitle = scoreInfoDialog.ScoreTitleNewText;
				string newAuthor = scoreInfoDialog.ScoreAuthorNewText;
				string newColor = scoreInfoDialog.HexColor;
				foreach (var meta in selectedMetas) {
					if (scoreInfoDialog.ScoreTitleNewText.Trim() == "" || title == scoreInfoDialog.ScoreTitleNewText.Trim()) {
						newTitle = meta.Title;
					}
					if (author == scoreInfoDialog.ScoreAuthorNewText.Trim()) {
						newAuthor = meta.Author;
					}
					// Mixed colours are shown as "", and an untouched tag reads back as null.
					if (color == scoreInfoDialog.HexColor || (color == "" && scoreInfoDialog.HexColor == null)) {
						newColor = meta.HexColor;
					}

					// First change title and author
					try {
						ScoreProjectManager.RenameProjectAuthorAndTitleAndChangeColor(meta, newTitle, newAuthor, newColor);
					} catch (ProjectManagerException ex) {
						InformationDialog.Create(ex.Message);
					} catch (Exception ex) {
						Debug.LogWarning(ex.ToString());
					}
				}
				Refresh(RefreshType.All);
			},
			null
		);
	}

	public void OnDuplicateButtonClick() {
		// Trial check comes first, so no confirmation is asked once the limit is reached.
		if (!Userdata.HasFeature(AppFeatures.FullVersion) && ScoreProjectManager.HasReachedMaxNumberOfScoresInTrial()) {
			InformationDialog.Create(
				Language.Get("trial-warning-score-limit") + "\n\n" +
				Language.Get("trial-score-limit-reached")
			);
			return;
		}

		var selectedMetas =
			projectMetas
			.Filter((meta) => meta.isSelected)
			.Map((meta) => meta.projectMeta);

		Action onConfirm = () => {
			try {
				ScoreProjectManager.DuplicateProjects(selectedMetas);
				Refresh(RefreshType.All);
			}
			catch (ProjectManagerException e) {
				InformationDialog.Create(e.Message);
			}
		};

		var length = selectedMetas.Length();
		if (length == 1) {
			ConfirmationDialog.Create(
				string.Format(Language.Get("question-really-duplicate-project"), selectedMetas.Head().Title),
				onConfirm
			);
		} else {
			ConfirmationDialog.Create(
				string.Format(Language.Get("question-really-duplicate-projects"), length),
				onConfirm
			);
		}
	}
	#endregion

	#region - Bottom Bar UI Event Listener -
	public void OnNewScoreButtonClick() {
		if (!Userdata.HasFeature(AppFeatures.FullVersion) && ScoreProjectManager.HasReachedMaxNumberOfScoresInTrial()) {
			InformationDialog.Create(
				Language.Get("trial-warning-score-limit") + "\n\n" +
				Language.Get("trial-score-limit-reached")
			);
			return;
		}

		CreateScoreConfigDialog();
	}
	#endregion

	#region - Dialog Callbacks -
	private void CreateScoreConfigDialog() {
		// Loads default score settings before the dialog builds the new score configuration.
		ScoreSettings.LoadDefault();
		NewScoreDialog.Create(
			new ScoreConfigData(),
			CreateNewScore,
			null
		);
	}

	private void CreateNewScore(ScoreConfigData newScoreData) {
		try {
			// Saves an empty score built from the dialog data, then opens it in the composer only
			// when a meta is returned.
			var meta = ScoreProjectManager.SaveProject(ScoreProjectManager.CreateEmptyScore(newScoreData));
			if (meta != null) {
				LoadProjectScore(meta);
			}
		} catch (ProjectManagerException e) {
			InformationDialog.Create(e.Message);
		}
	}
	#endregion

	private void CreateDefaultScoreIfNeeded() {
		if (UserSettings.Active.UniqueEvents.Contains("hasCreatedDefaultScore")) {
			return;
		}

		// The flag is saved before the scores are created, so a failure during creation does not
		// lead to another attempt on the next start.
		UserSettings.Active.UniqueEvents.Add("hasCreatedDefaultScore");
		UserSettings.Active.Save();

		ScoreSettings.LoadDefault();
		CreateDefaultScore("Scores/Flute Master Main Theme", Language.Get("default-score-name"));
		CreateDefaultScore("Scores/Ode to Joy", "Ode to Joy");
	}

	private void CreateDefaultScore(string path, string title) {
		// Reads the MusicXML text asset from Resources, parses it and converts it into a score,
		// then overrides its title, author and colour before saving.
		var score = MusicXmlScoreImporter.Import(MusicXml.MusicXmlParser.GetScore(Resources.Load<TextAsset>(path).text));
		score.Title = title;
		score.Author = "Cyrolia";
		score.HexColor = "#52b747";
		ScoreProjectManager.SaveProject(score);
	}

	private void InstantiateSettingsMenu() {
		var prefab = Resources.Load<RectTransform>("Prefabs/Settings Menu");
		settingsMenu = Instantiate(prefab);
		settingsMenu.gameObject.SetActive(true);

		// worldPositionStays false keeps the prefab's local layout under the new parent; the
		// menu's close event reuses ToggleSettings so that it slides back out.
		settingsMenu.SetParent(settingsParent, false);
		settingsMenu.GetComponent<SettingsMenuController>().OnCloseSettings += ToggleSettings;
	}

	private void LoadProjectMetas() {
		// A fresh list with every project unselected, in the order the manager returns them;
		// SortProjects orders it afterwards.
		projectMetas = new List<ProjectMetaSelection>(
			ScoreProjectManager
			.LoadAllProjectMetas()
			.Map((meta) => new ProjectMetaSelection { projectMeta = meta, isSelected = false })
		);
	}

	private void UpdateProjectObjects() {
		var template = GetProjectPrefab();
		var parent = GetContentParent();

		// Add and remove objects to match the actual number of project metas
		while (parent.childCount < projectMetas.Count) {
			Instantiate(template).transform.SetParent(parent, false);
		}
		while (parent.childCount > projectMetas.Count) {
			var child = parent.GetChild(parent.childCount - 1);
			// Detached first because Destroy takes effect only at the end of the frame; without
			// this, childCount would not drop and the loop would never end.
			child.SetParent(null);
			Destroy(child.gameObject);
		}

		// Stays null in the full version; the checks below test the feature first and never read
		// it then.
		List<int> enabledScoreIndexes = null;
		if (!Userdata.HasFeature(AppFeatures.FullVersion)) {
			// Enable the oldest N scores when we are not in the full version
			enabledScoreIndexes = new List<int>(F.Range(projectMetas.Count));
			if (enabledScoreIndexes.Count > 2) {
				enabledScoreIndexes.Sort((i1, i2) => {
					var index1 = isReverseSort ? projectMetas.Count - 1 - i1 : i1;
					var index2 = isReverseSort ? projectMetas.Count - 1 - i2 : i2;
					return projectMetas[index1].projectMeta.CreationDate.CompareTo(projectMetas[index2].projectMeta.CreationDate);
				});
				enabledScoreIndexes.RemoveRange(2, enabledScoreIndexes.Count - 2);
			}
		}

		// Configure all objects
		for (int i = 0; i < projectMetas.Count; i++) {
			// Display index i maps to the reversed list index when reverse sort is on; for
			// example, with 5 projects, display 0 shows list entry 4.
			var projectMeta = projectMetas[isReverseSort ? projectMetas.Count - 1 - i : i].projectMeta;
			ApplySelectionFromMeta(i);

			var projectObj = parent.GetChild(i).GetComponent<ProjectObject>();
			// Per-iteration copy so that each handler captures its own index rather than the loop
			// variable's final value.
			var projectIndex = i;
			projectObj.Setup(projectMeta,
				() => {
					// Press handler: Enter selection mode
					if (interactionMode == ProjectInteractionMode.Usage) {
						// A press in usage mode turns on the selection toggle; in selection mode a
						// press does nothing here.
						selectionModeToggle.isOn = true;
					}
				},
				() => {
					// Click handler
					var type = interactionMode;
					switch (type) {
						case ProjectInteractionMode.Usage:
							if (!Userdata.HasFeature(AppFeatures.FullVersion) && !enabledScoreIndexes.Contains(projectIndex)) {
								InformationDialog.Create(Language.Get("trial-warning-score-limit"));
							} else {
								LoadProjectScore(projectMeta);
							}
							break;
						case ProjectInteractionMode.Selection:
							ToggleSelectedProject(projectIndex);

							// The bottom buttons switch between new score and the selection
							// actions depending on whether any project is still selected.
							var numSelected = projectMetas
								.Filter((meta) => meta.isSelected)
								.Map((meta) => meta.projectMeta)
								.Length();
							ChangeStateOfSelectionOptionsButtons(numSelected > 0);
							break;
						default:
							break;
					}
				}
			);

			// Search: TrialBlock - These options are to disable the interactivity and to mark projects as not supported in trial
			if (!Userdata.HasFeature(AppFeatures.FullVersion) && !enabledScoreIndexes.Contains(projectIndex)) {
				projectObj.Disable();
			}
			else {
				projectObj.Enable();
			}
		}
	}

	private void LoadProjectScore(ProjectMeta projectMeta) {
		// The composer scene reads the score path from this static field, so it has to be set
		// before the scene load starts.
		Overlord.ProjectScorePath = projectMeta.ScoreFilePath;
		SceneLoader.LoadScene(
			SceneId.Composer,
			addToHistory: false,
			fadeInTime: 0.15f,
			fadeOutTime: 0.4f
		);
	}

	private void ToggleSelectedProject(int projectIndex) {
		// Takes a display index, flips the flag on the mapped list entry, then repaints the object
		// at the display index.
		var index = isReverseSort ? projectMetas.Count - 1 - projectIndex : projectIndex;
		var isSelected = !projectMetas[index].isSelected;
		projectMetas[index].isSelected = isSelected;
		ApplySelectionToObject(projectIndex, isSelected);
	}

	/// <summary>
	/// Clears every flag, then repaints every object using the current interaction mode, and hides
	/// the selection action buttons.
	/// </summary>
	private void DeselectAllProjects() {
		for (int i = 0; i < projectMetas.Count; i++) {
			if (projectMetas[i].isSelected) {
				projectMetas[i].isSelected = false;
			}
			ApplySelectionToObject(i, projectMetas[i].isSelected);
		}
		ChangeStateOfSelectionOptionsButtons(false);
	}

	/// <summary>
	/// Repaints every object so that unselected ones show as highlighted when selection mode is
	/// active.
	/// </summary>
	private void HighlightAllProjects() {
		for (int i = 0; i < projectMetas.Count; i++) {
			ApplySelectionToObject(i, projectMetas[i].isSelected);
		}
	}

	// Apply the selection from the data to the objects
	private void ApplySelectionFromMeta(int projectIndex) {
		var index = isReverseSort ? projectMetas.Count - 1 - projectIndex : projectIndex;
		var isSelected = projectMetas[index].isSelected;
		ApplySelectionToObject(projectIndex, isSelected);
	}

	private void ApplySelectionToObject(int projectIndex, bool isSelected) {
		// Selected wins; otherwise the object is highlighted in selection mode and drawn normally
		// in usage mode.
		var selectionType = isSelected ? ProjectObject.SelectionType.Selected :
			interactionMode == ProjectInteractionMode.Selection ? ProjectObject.SelectionType.Highlighted :
			ProjectObject.SelectionType.Normal;
		var obj = GetContentParent().GetChild(projectIndex).GetComponent<ProjectObject>();
		obj.SetSelected(selectionType);
	}

	private void ExitSelectionMode() {
		interactionMode = ProjectInteractionMode.Usage;
		if (selectionModeToggle.isOn) {
			selectionModeToggle.isOn = false;
		}
	}

	private GameObject GetProjectPrefab() {
		return scoreProjectListPrefab;
	}

	private GameObject GetProjectNewPrefab() {
		return scoreProjectListNewPrefab;
	}

	private RectTransform GetContentParent() {
		return projectsContentList;
	}

	/// <summary>
	/// Sorts ascending in place. Because the sort is stable, entries with equal keys keep their
	/// previous order, so the earlier sort acts as a tie-breaker when only Sort runs.
	/// </summary>
	private void SortProjects() {
		switch (sortType) {
			case ProjectSortType.Title:
				projectMetas.StableInsertionSort((a, b) => a.projectMeta.Title.CompareTo(b.projectMeta.Title));
				break;
			case ProjectSortType.Author:
				projectMetas.StableInsertionSort((a, b) => a.projectMeta.Author.CompareTo(b.projectMeta.Author));
				break;
			case ProjectSortType.ModificationDate:
				projectMetas.StableInsertionSort((a, b) => a.projectMeta.ModificationDate.CompareTo(b.projectMeta.ModificationDate));
				break;
			case ProjectSortType.CreationDate:
				projectMetas.StableInsertionSort((a, b) => a.projectMeta.CreationDate.CompareTo(b.projectMeta.CreationDate));
				break;
			case ProjectSortType.Color:
				// Missing colours count as empty strings, and the comparison is reversed, so
				// colours sort by descending hex string with uncoloured projects last.
				projectMetas.StableInsertionSort((a, b) => {
					var colorA = a.projectMeta.HexColor ?? "";
					var colorB = b.projectMeta.HexColor ?? "";
					return colorB.CompareTo(colorA);
				});
				break;
			default:
				// Thrown for any sort type that has no case above.
				throw new Exception("Unknown " + sortType.GetType() + " " + sortType);
		}
	}

	/// <summary>
	/// Wraps around in both directions: with five sort types, value 0 and inc -1 give (0 - 1 + 5) %
	/// 5 = 4.
	/// </summary>
	private int GetNextEnumValue(Type type, int value, int inc = 1) {
		return (value + inc + nProjectSortTypes) % nProjectSortTypes;
	}
	#region - Menu Logic -
	private void OnMenuEntryClick(SideMenuEntryType entryType) {
		switch (entryType) {
			case SideMenuEntryType.Settings:
				ToggleSettings();
				break;
			case SideMenuEntryType.Unlock:
				UnlockSoftware();
				break;
			case SideMenuEntryType.Import:
				ImportScore();
				break;
			case SideMenuEntryType.Help:
				Help();
				break;
			case SideMenuEntryType.Credits:
				Credits();
				break;
			case SideMenuEntryType.Exit:
				ExitApplication();
				break;
			default:
				throw new Exception("Wrong " + entryType.GetType() + " with value " + entryType);
		}
	}

	private void ImportScore() {
		// Same trial limit check as for new and duplicated scores.
		if (!Userdata.HasFeature(AppFeatures.FullVersion) && ScoreProjectManager.HasReachedMaxNumberOfScoresInTrial()) {
			InformationDialog.Create(
				Language.Get("trial-warning-score-limit") + "\n\n" +
				Language.Get("trial-score-limit-reached")
			);
			return;
		}

		// The callback can get a null score, for instance when nothing was imported; the list is
		// refreshed only when a score arrives, even if saving it failed.
		ScoreImporter.ImportScore((Score score, FileSystemPathWrapper scorePath) => {
			if (score != null) {
				ScoreSettings.LoadDefault();
				try {
					ScoreProjectManager.SaveProject(score);
				}
				catch (ProjectManagerException e) {
					InformationDialog.Create(e.Message);
				}
				Refresh(RefreshType.All);
			}
		});
	}

	private void ToggleSettings() {
		if (settingsMenu == null) {
			InstantiateSettingsMenu();
		}

		// Built once and kept because auto-kill is off, so the same sequence is played forward to
		// open and backwards to close.
		if (settingsMenuTween == null) {
			// Starts from a transparent tint so that the fade animates to 70/255 alpha.
			var color = sidebarBackgroundTint.color;
			color.a = 0;
			sidebarBackgroundTint.color = color;

			settingsMenuTween = DOTween.Sequence().
				Join(settingsParent.parent.DOLocalMoveX(((RectTransform)settingsParent.parent.transform).rect.width, 0.25f).SetRelative()).
				Join(sidebarBackgroundTint.DOFade(70f / 255f, 0.25f))
				.SetAutoKill(false);

			// The sub menu is shown as soon as the tween plays and hidden once it has rewound to
			// the start.
			settingsMenuTween.OnRewind(() => {
				isSettingsMenuActive = false;
				subSideMenuParent.gameObject.SetActive(isSettingsMenuActive);
			});
			settingsMenuTween.OnPlay(() => {
				isSettingsMenuActive = true;
				subSideMenuParent.gameObject.SetActive(isSettingsMenuActive);
			});
		}

		// The direction depends on the flag that the OnPlay and OnRewind callbacks keep up to
		// date.
		if (isSettingsMenuActive) {
			settingsMenuTween.PlayBackwards();
		} else {
			settingsMenuTween.PlayForward();
		}
	}
	#endregion

	#region - Event handling -
	private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev) {
		SetSizeFromAspectRatioDelayed();
	}
	#endregion

	/// <summary>
	/// Runs after a resize. A running tween jumps to the end it is moving towards; a finished, open
	/// tween is restarted and completed to place the menu again at its open position.
	/// </summary>
	private void FixMenuPosition() {
		if (settingsMenuTween != null) {
			if (settingsMenuTween.IsPlaying()) {
				if (settingsMenuTween.isBackwards) {
					settingsMenuTween.Rewind();
				} else {
					settingsMenuTween.Complete();
				}
			} else if (settingsMenuTween.IsComplete()) {
				settingsMenuTween.Restart();
				settingsMenuTween.Complete();
			}
		}
	}

	/// <summary>
	/// With the default of 2, this waits one frame plus the end of the next frame before fixing the
	/// menu position.
	/// </summary>
	private IEnumerator SetSizeFromAspectRatioCoroutine(int nFrames = 2) {
		for (int i = 1; i < nFrames; i++) {
			yield return null;
		}
		yield return Yielders.EndOfFrame;

		FixMenuPosition();
		setSizeFromAspectRatioRoutine = null;
	}

	private void SetSizeFromAspectRatioDelayed() {
		// Restarting the routine folds a burst of resize events into one fix after the last event.
		if (setSizeFromAspectRatioRoutine != null) {
			StopCoroutine(setSizeFromAspectRatioRoutine);
		}
		setSizeFromAspectRatioRoutine = StartCoroutine(SetSizeFromAspectRatioCoroutine());
	}

	private void UnlockSoftware() {
		// After unlocking, the side menu is rebuilt and the list objects are set up again so that
		// trial-blocked projects become usable.
		UnlockFullVersionDialogBase.Create(() => {
			SideMenuMethods.CreateMenuEntries(menuEntries, nameToIcon, sideMenu, OnMenuEntryClick);
			Refresh(RefreshType.UpdateObjects);
		});
	}

	private void Help() {
		HelpDialog.Create();
	}

	private void Credits() {
		// Ignored while credits are already open.
		if (creditsObject != null) {
			return;
		}

		// The camera colour is saved so that closing the credits can restore it.
		cameraColor = sceneCamera.backgroundColor;
		sceneCamera.backgroundColor = Color.white;

		workingArea.gameObject.SetActive(false);

		backButton.onClick.AddListener(OnCreditsBackButtonClick);
		backButton.gameObject.SetActive(true);
		versionLabel.gameObject.SetActive(false);

		creditsObject = Instantiate(creditsPrefab);
		creditsObject.transform.SetParent(workingArea.parent, false);
		// The scene's back button and the credits' own back action both close through the same
		// handler.
		creditsObject.GetComponent<CreditsController>().OnBackButtonClick = OnCreditsBackButtonClick;
	}

	private void OnCreditsBackButtonClick() {
		Destroy(creditsObject);
		creditsObject = null;
		versionLabel.gameObject.SetActive(true);
		workingArea.gameObject.SetActive(true);

		// Drops every listener added from script, including the one added when the credits opened,
		// so opening them again does not stack handlers.
		backButton.onClick.RemoveAllListeners();
		backButton.gameObject.SetActive(false);

		sceneCamera.backgroundColor = cameraColor;
	}

	private void ExitApplication() {
		// Quits only after the user confirms.
		ConfirmationDialog.Create(
			string.Format(Language.Get("question-really-quit"), Language.Get("app-name")),
			() => UnityUtils.ExitApplication()
		);
	}

	#region - Localization -
	private void OnLanguageChanged() {
		// Re-applies the translated texts to the existing side menu entries and the version label.
		SideMenuMethods.LocalizeEntries(menuEntries, sideMenu);
		LocalizeVersion();
	}

	private void LocalizeVersion() {
		versionLabel.text = Language.Get("app-name") + " " + Cyrolia.Version.AsString;
	}
	#endregion

	#region - Project Manager Logic -
	private void Refresh(RefreshType refreshType) {
		// The steps run as deselect, load, sort, then build objects; sorting needs the loaded
		// list, and the objects need the sorted list.
		if ((refreshType & RefreshType.Deselect) != 0) {
			DeselectAllProjects();
			ExitSelectionMode();
		}
		if ((refreshType & RefreshType.LoadMetas) != 0) {
			LoadProjectMetas();
		}
		if ((refreshType & RefreshType.Sort) != 0) {
			SortProjects();
		}
		if ((refreshType & RefreshType.UpdateObjects) != 0) {
			UpdateProjectObjects();
		}
	}

	private void SetProjectManagerSort(ProjectSortType localSortType, Image newActiveImage) {
		// Clicking the active column only flips the direction. Clicking another column hides the
		// old arrow and starts the new column ascending. Selection is not cleared, because the
		// flags travel with the list entries.
		if (sortType == localSortType) {
			// flip switch
			isReverseSort = !isReverseSort;
		} else {
			var activeImage = GetSortActiveImage();
			sortType = localSortType;
			activeImage.enabled = false;
			isReverseSort = false;
			newActiveImage.enabled = true;
		}
		newActiveImage.sprite = isReverseSort ? arrowDown : arrowUp;

		Refresh(RefreshType.Sort | RefreshType.UpdateObjects);
	}

	/// <summary>
	/// Only four sort types have arrow images; any other value, CreationDate among them, throws.
	/// </summary>
	private Image GetSortActiveImage() {
		switch (sortType) {
			case ProjectSortType.Title: return titleArrowImage;
			case ProjectSortType.Author: return authorArrowImage;
			case ProjectSortType.ModificationDate: return dateArrowImage;
			case ProjectSortType.Color: return colorArrowImage;
			default: throw new Exception("Invalid Sort Type");
		}
	}

	/// <summary>
	/// Shows the arrow for the static sort state restored from an earlier visit to this scene.
	/// </summary>
	private void SetInitialSortType() {
		var activeImage = GetSortActiveImage();
		activeImage.enabled = true;
		activeImage.sprite = isReverseSort ? arrowDown : arrowUp;
	}
	#endregion

	/// <summary>
	/// New score is shown only when nothing is selected, and the three actions only when something
	/// is; SetActive is called only when the state actually changes.
	/// </summary>
	private void ChangeStateOfSelectionOptionsButtons(bool areProjectsSelected) {
		if (newScoreButtonObject.activeSelf == areProjectsSelected) {
			newScoreButtonObject.SetActive(!areProjectsSelected);
		}
		if (deleteButtonObject.activeSelf != areProjectsSelected) {
			deleteButtonObject.SetActive(areProjectsSelected);
		}
		if (duplicateButtonObject.activeSelf != areProjectsSelected) {
			duplicateButtonObject.SetActive(areProjectsSelected);
		}
		if (renameButtonObject.activeSelf != areProjectsSelected) {
			renameButtonObject.SetActive(areProjectsSelected);
		}
	}
}
