/*
 * Implements an in-game file browser for choosing a file to open or a destination to export to.
 * Setup wires the header, the pooled line views, the file-type dropdown, a FileSystemWatcher and
 * the buttons, then opens a starting folder. Every navigation path goes through OpenDirectory,
 * which sets currentDirectory, retargets the watcher and calls RefreshCurrentDirectory to rebuild
 * the filtered, sorted entry list and redraw the lines. Watcher events only raise a flag that
 * Update handles on the main thread. Confirming passes the full destination path and a result
 * callback to onConfirm, and the dialog closes once that callback reports success.
 */
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FileBrowserDialog : Dialog
{
	/// <summary>
	/// Prefab that RefreshContentUI clones when a folder has more entries than there are pooled
	/// lines.
	/// </summary>
	[Header("Template")]
	[Header("File Browser Dialog")]
	[SerializeField]
	private FileBrowserLine lineTemplate;
	[Header("Mouse Cursor Textures")]
	[SerializeField]
	private Texture2D normalCursor;
	[SerializeField]
	private Texture2D resizeCursor;
	[Header("Texts")]
	[SerializeField]
	private TMP_InputField pathInputField;
	[SerializeField]
	private TMP_InputField fileNameInputField;
	[SerializeField]
	private TMP_Dropdown fileTypesDropdown;
	[SerializeField]
	private TextMeshProUGUI accessDeniedText;
	[Header("Localized Texts")]
	[SerializeField]
	private LocalizedText confirmButtonLocalized;
	[SerializeField]
	private LocalizedText cancelButtonLocalized;
	[Header("Buttons")]
	[SerializeField]
	private Button backButton;
	[SerializeField]
	private Button forwardButton;
	[SerializeField]
	private Button upButton;
	[SerializeField]
	private Button confirmButton;
	[Header("Scroll Area")]
	[SerializeField]
	private Slider verticalSlider;
	[SerializeField]
	private Slider horizontalSlider;
	[SerializeField]
	private RectTransform contentTransform;
	[SerializeField]
	private RectTransform viewportTransform;
	[SerializeField]
	private FileBrowserHeader header;
	/// <summary>
	/// Pool of line views: line i shows currentDirectory_Infos[i], and lines past the entry count
	/// are hidden rather than destroyed.
	/// </summary>
	[SerializeField]
	private List<FileBrowserLine> fileBrowserLines;
	[Header("Icons")]
	[SerializeField]
	private FileBrowserIcons icons;
	[Header("Extension Filters")]
	[SerializeField]
	private IList<ExtensionFilter> extensionFilters;
	/// <summary>
	/// Created once. Setup subscribes its handlers, and OpenDirectory moves its Path to each folder
	/// that is opened.
	/// </summary>
	private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
	private bool didSetup;
	/// <summary>
	/// Entries currently shown. ListSelection is built over this same list instance, so its indices
	/// follow the lines.
	/// </summary>
	private readonly List<FileSystemInfo> currentDirectory_Infos = new List<FileSystemInfo>();
	private readonly HistoryGeneric<DirectoryInfo> directoryHistory = new HistoryGeneric<DirectoryInfo>();
	/// <summary>
	/// Receives the full destination path and a callback that must be called with true to let the
	/// dialog close.
	/// </summary>
	private Action<string, Action<bool>> onConfirm;
	private DirectoryInfo currentDirectory;
	private ListSelection listSelection;
	private Rect viewportRect;
	/// <summary>
	/// Volatile because the watcher raises its events on another thread, while Update reads the
	/// flag on the main thread.
	/// </summary>
	private volatile bool shouldRefresh;
	private bool isExport;
	/// <summary>
	/// Set by the success callback and polled each frame by WaitForSuccessCallback.
	/// </summary>
	private bool hasReceivedSuccess;
	public Texture2D NormalCursorTexture => normalCursor;
	public Texture2D ResizeCursorTexture => resizeCursor;
	protected override void Start()
	{
		base.Start();
		// Cached once. ScrollToElement compares line rects against this stored rect.
		viewportRect = viewportTransform.rect;
	}
	private void Update()
	{
		// Applies a change reported by the watcher on the main thread. Because
		// RefreshCurrentDirectory ends with RefreshContentUI(true, true), this also clears the
		// selection and scrolls back to the start.
		if (shouldRefresh)
		{
			RefreshCurrentDirectory(false);
			shouldRefresh = false;
		}
	}
	/// <summary>
	/// Negative heights keep the prefab sizes, because SetHeaderHeight and SetLineHeight ignore
	/// values that are not positive.
	/// </summary>
	public static void Create(bool isExport, Action<string, Action<bool>> onConfirm, Action onCancel = null, string confirmTextID = null, string cancelTextID = null, string startingPath = null, string defaultFileName = null, float lineHeight = -1f, float headerHeight = -1f, IList<ExtensionFilter> extensionFilters = null, FileBrowserIcons icons = null)
	{
		Create_Internal(isExport, onConfirm, onCancel, confirmTextID, cancelTextID, startingPath, defaultFileName, lineHeight, headerHeight, extensionFilters, icons);
	}
	private static FileBrowserDialog Create_Internal(bool isExport, Action<string, Action<bool>> onConfirm, Action onCancel, string confirmTextID, string cancelTextID, string startingPath, string defaultFileName, float lineHeight, float headerHeight, IList<ExtensionFilter> extensionFilters, FileBrowserIcons icons)
	{
		// The confirm callback is passed to the base as null and stored on this dialog instead, so
		// confirmation runs through this class's own flow.
		FileBrowserDialog dialog = (FileBrowserDialog)Create("Dialogs/File Browser Dialog", null, onCancel, closesSelf: true);
		if (defaultFileName == null)
		{
			// Export mode proposes a localized new name. Open mode starts with an empty name,
			// which ChangeFilenameExtensionOnExtensionChanged leaves untouched.
			defaultFileName = (isExport ? Language.Get("new-file") : "");
		}
		dialog.isExport = isExport;
		dialog.onConfirm = onConfirm;
		// Runs after isExport and onConfirm are set.
		dialog.Setup(startingPath, defaultFileName, lineHeight, headerHeight, extensionFilters, icons);
		if (confirmTextID != null)
		{
			dialog.confirmButtonLocalized.SetID(confirmTextID);
		}
		if (cancelTextID != null)
		{
			dialog.cancelButtonLocalized.SetID(cancelTextID);
		}
		return dialog;
	}
	private void Setup(string startingPath = null, string defaultFileName = "New File", float lineHeight = -1f, float headerHeight = -1f, IList<ExtensionFilter> extensionFilters = null, FileBrowserIcons icons = null)
	{
		// A repeated call does nothing, so handlers are never subscribed twice.
		if (!didSetup)
		{
			header.Setup();
			header.OnSortTypeChanged += SortTypeChanged;
			header.OnColumnWidthChanged += ColumnWidthChanged;
			header.OnColumnMoved += ColumnMoved;
			foreach (FileBrowserLine fileBrowserLine in fileBrowserLines)
			{
				SetupLine(fileBrowserLine);
			}
			listSelection = new ListSelection(currentDirectory_Infos);
			// Filters and icons are assigned before the dropdown options are built, because
			// AddOptions and the extension fix-up both index extensionFilters by the dropdown
			// value.
			if (extensionFilters != null)
			{
				this.extensionFilters = extensionFilters;
			}
			if (icons != null)
			{
				this.icons = icons;
			}
			fileNameInputField.text = defaultFileName;
			fileTypesDropdown.AddOptions(ExtensionFiltersToListString());
			// With a first extension of "png", a default name "New File" becomes "New File.png".
			ChangeFilenameExtensionOnExtensionChanged();
			SetHeaderHeight(headerHeight);
			SetLineHeight(lineHeight);
			SetupFileSystemWatcher();
			directoryHistory.Clear();
			// A missing, empty or nonexistent starting path falls back to the persistent data
			// path. The history is then seeded with whichever folder was actually opened.
			if (string.IsNullOrEmpty(startingPath) || !OpenDirectory(startingPath))
			{
				OpenDirectory(GetDefaultPath());
			}
			directoryHistory.Add(currentDirectory);
			Refresh_Back_Forward_Buttons();
			// Listeners are attached only once a folder is open, so handlers such as
			// PathInputEndEdit never see a null currentDirectory.
			SetupUIListeners();
			didSetup = true;
		}
	}
	/// <summary>
	/// Created, deleted, changed and renamed events all lead to the same refresh flag, so the
	/// handlers never inspect event details.
	/// </summary>
	private void SetupFileSystemWatcher()
	{
		fileSystemWatcher.Created += FileSystemWatcherChanged;
		fileSystemWatcher.Deleted += FileSystemWatcherChanged;
		fileSystemWatcher.Changed += FileSystemWatcherChanged;
		fileSystemWatcher.Renamed += FileSystemWatcherRenamed;
		fileSystemWatcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.CreationTime | NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.Security | NotifyFilters.Size;
		fileSystemWatcher.Filter = null;
	}
	private void SetupUIListeners()
	{
		backButton.onClick.AddListener(OnBackButtonClick);
		forwardButton.onClick.AddListener(OnForwardButtonClick);
		upButton.onClick.AddListener(OnUpButtonClick);
		confirmButton.onClick.AddListener(OnConfirmButtonClick);
		pathInputField.onEndEdit.AddListener(PathInputEndEdit);
		fileTypesDropdown.onValueChanged.AddListener(delegate
		{
			OnExtensionDropdownChanged();
		});
	}
	public void SetHeaderHeight(float headerHeight)
	{
		if (headerHeight > 0f)
		{
			header.SetHeight(headerHeight);
		}
	}
	/// <summary>
	/// Only the template's columns change, so the new height reaches lines cloned afterwards. The
	/// image column is made as wide as a line is tall.
	/// </summary>
	public void SetLineHeight(float lineHeight)
	{
		if (lineHeight > 0f)
		{
			foreach (FileBrowserColumn column in lineTemplate.Columns)
			{
				column.Height = lineHeight;
			}
			header.SetWidth(FileBrowserColumnType.Image, lineHeight);
		}
	}
	/// <summary>
	/// Updates the header's sort indicator, then re-sorts and redraws without resetting the
	/// selection.
	/// </summary>
	public void SetSortType(FileBrowserColumnType columnType, SortType sortType)
	{
		header.SetSortType(columnType, sortType);
		SortContentDataBy(columnType, sortType);
		RefreshContentUI();
	}
	/// <summary>
	/// A directory line opens that folder. A file line confirms only if it is currently selected.
	/// </summary>
	public void OpenSelected()
	{
		FileBrowserLine selected = GetSelected();
		if (selected != null)
		{
			OnFileBrowserLineDoubleClicked(selected);
		}
	}
	/// <summary>
	/// Returns null when the line at the current index is not marked selected, for example after a
	/// refresh has cleared every flag.
	/// </summary>
	public FileBrowserLine GetSelected()
	{
		FileBrowserLine fileBrowserLine = fileBrowserLines[listSelection.CurrentIndex];
		if (!fileBrowserLine.IsSelected)
		{
			return null;
		}
		return fileBrowserLine;
	}
	public void SelectNextLine(bool wrap = true)
	{
		if (currentDirectory_Infos.Count <= 0)
		{
			return;
		}
		// If nothing is marked selected yet, the first press selects the line at the current index
		// instead of moving past it.
		if (fileBrowserLines[listSelection.CurrentIndex].IsSelected)
		{
			listSelection.Next(wrap);
		}
		SelectLine(fileBrowserLines[listSelection.CurrentIndex]);
		ScrollToElement(fileBrowserLines[listSelection.CurrentIndex].RectTransform);
	}
	public void SelectPreviousLine(bool wrap = true)
	{
		if (currentDirectory_Infos.Count <= 0)
		{
			return;
		}
		if (fileBrowserLines[listSelection.CurrentIndex].IsSelected)
		{
			listSelection.Previous(wrap);
		}
		SelectLine(fileBrowserLines[listSelection.CurrentIndex]);
		ScrollToElement(fileBrowserLines[listSelection.CurrentIndex].RectTransform);
	}
	private void PathInputEndEdit(string value)
	{
		// Only a changed path is acted on. A path that is not an existing directory puts the
		// current folder's path back into the field.
		if (currentDirectory.FullName != value)
		{
			if (OpenDirectory(value))
			{
				directoryHistory.Add(currentDirectory);
				Refresh_Back_Forward_Buttons();
			}
			else
			{
				pathInputField.text = currentDirectory.FullName;
			}
		}
	}
	private void OnExtensionDropdownChanged()
	{
		// Re-lists the folder with the new filter. Only export mode rewrites the typed name's
		// extension.
		RefreshCurrentDirectory(false);
		if (isExport)
		{
			ChangeFilenameExtensionOnExtensionChanged();
		}
	}
	private void OnUpButtonClick()
	{
		// Parent is null at a drive or file-system root, so the button does nothing there.
		if (currentDirectory.Parent != null && OpenDirectory(currentDirectory.Parent))
		{
			directoryHistory.Add(currentDirectory);
			Refresh_Back_Forward_Buttons();
		}
	}
	private void OnBackButtonClick()
	{
		// The history position moves first. If that folder no longer exists, OpenDirectory returns
		// false and the entry is dropped from the history.
		DirectoryInfo directoryInfo = directoryHistory.Back();
		if (!OpenDirectory(directoryInfo))
		{
			directoryHistory.RemoveCurrent();
		}
		Refresh_Back_Forward_Buttons();
	}
	private void OnForwardButtonClick()
	{
		DirectoryInfo directoryInfo = directoryHistory.Forward();
		if (!OpenDirectory(directoryInfo))
		{
			directoryHistory.RemoveCurrent();
		}
		Refresh_Back_Forward_Buttons();
	}
	private void OnConfirmButtonClick()
	{
		if (accessDeniedText.gameObject.activeSelf)
		{
			InformationDialog.Create(Language.Get("file-browser-denied-directory"));
		}
		else if (isExport)
		{
			// In export mode the folder is scanned for the final name. A system file stops with a
			// message, and an existing regular file asks for confirmation and continues only if
			// the user accepts. A directory with that name does not stop the export.
			string effectiveFilename = AddExtensionIfNeeded(fileNameInputField.text);
			try
			{
				foreach (FileSystemInfo info in currentDirectory.EnumerateFileSystemInfos())
				{
					if (info.Name == effectiveFilename)
					{
						if ((info.Attributes & FileAttributes.System) == FileAttributes.System)
						{
							InformationDialog.Create(Language.Get("file-browser-overwrite-system-file"));
							return;
						}
						if ((info.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
						{
							string text = string.Format(Language.Get("file-browser-ovewrite-existing-file"), effectiveFilename);
							ConfirmationDialog.Create(text, EndOnConfirmButtonClick);
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Access errors propagate. Any other error during the scan is ignored, and
				// confirmation goes ahead.
				if (ex is UnauthorizedAccessException || ex is SecurityException)
				{
					throw ex;
				}
			}
		}
		EndOnConfirmButtonClick();
	}
	private void EndOnConfirmButtonClick()
	{
		// Without onConfirm, the dialog simply closes.
		if (base.IsInteractive)
		{
			if (onConfirm == null)
			{
				Close(false);
				return;
			}
			// The coroutine is started before onConfirm is called because StartCoroutine runs it
			// up to its first yield, which clears hasReceivedSuccess. A success reported
			// synchronously inside onConfirm is therefore kept, not overwritten.
			Coroutine waitForSuccessCallbackCoroutine = StartCoroutine(WaitForSuccessCallback());
			string filename = AddExtensionIfNeeded(fileNameInputField.text);
			string destinationFilename = Path.Combine(currentDirectory.FullName, filename);
			onConfirm(destinationFilename, delegate(bool success)
			{
				// A failure stops the wait, so the dialog stays open for another attempt.
				if (!success)
				{
					StopCoroutine(waitForSuccessCallbackCoroutine);
				}
				else
				{
					hasReceivedSuccess = true;
				}
			});
		}
	}
	/// <summary>
	/// Appends the selected filter's first extension unless the name already ends with one of its
	/// extensions, ignoring case. With the filter ["png"], "photo" becomes "photo.png" and
	/// "photo.PNG" is unchanged.
	/// </summary>
	private string AddExtensionIfNeeded(string fileName)
	{
		string[] extensions = extensionFilters[fileTypesDropdown.value].Extensions;
		if (extensions.Length == 0)
		{
			return fileName;
		}
		for (int i = 0; i < extensions.Length; i++)
		{
			if (fileName.EndsWith(extensions[i], StringComparison.OrdinalIgnoreCase))
			{
				return fileName;
			}
		}
		return fileName + "." + extensions[0];
	}
	private IEnumerator WaitForSuccessCallback()
	{
		hasReceivedSuccess = false;
		// Checks once per frame and closes the dialog on the first frame after success is
		// reported.
		while (!hasReceivedSuccess)
		{
			yield return null;
		}
		Close(false);
	}
	/// <summary>
	/// Replaces the typed name's extension with the filter's first extension, adding a leading dot
	/// if needed. "report.txt" with the first extension "png": the last dot is at index 6, so the
	/// name is cut to "report" and becomes "report.png". A name without a dot just gains the
	/// suffix.
	/// </summary>
	private void ChangeFilenameExtensionOnExtensionChanged()
	{
		string[] extensions = extensionFilters[fileTypesDropdown.value].Extensions;
		if (extensions != null && extensions.Length != 0)
		{
			string fileName = fileNameInputField.text;
			if (!(fileName == ""))
			{
				string extension = extensions[0];
				if (extension[0] != '.')
				{
					extension = "." + extension;
				}
				if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				{
					int extensionStart = fileName.LastIndexOf('.');
					if (extensionStart >= 0)
					{
						fileName = fileName.Remove(extensionStart);
					}
					fileNameInputField.text = fileName + extension;
				}
			}
		}
	}
	private void Refresh_Back_Forward_Buttons()
	{
		// Each property is assigned only when its value would change.
		if (backButton.interactable != directoryHistory.CanGoBack())
		{
			backButton.interactable = directoryHistory.CanGoBack();
		}
		if (forwardButton.interactable != directoryHistory.CanGoForward())
		{
			forwardButton.interactable = directoryHistory.CanGoForward();
		}
	}
	private void RefreshUpButton()
	{
		bool hasParent = currentDirectory.Parent != null;
		if (upButton.interactable != hasParent)
		{
			upButton.interactable = hasParent;
		}
	}
	/// <summary>
	/// Every line, whether pooled from the prefab or cloned later, is subscribed exactly once here.
	/// </summary>
	private void SetupLine(FileBrowserLine line)
	{
		line.OnClickEvent += OnFileBrowserLineClicked;
		line.OnDoubleClickEvent += OnFileBrowserLineDoubleClicked;
	}
	/// <summary>
	/// Returns true once the folder exists, even if reading it is then denied.
	/// </summary>
	private bool OpenDirectory(string path)
	{
		if (!Directory.Exists(path))
		{
			return false;
		}
		OpenDirectory(new DirectoryInfo(path));
		return true;
	}
	private bool OpenDirectory(DirectoryInfo directoryInfo)
	{
		bool accessDenied = false;
		try
		{
			// A folder that no longer exists triggers a refresh, which climbs to the nearest
			// existing parent, and reports failure to the caller.
			if (!Directory.Exists(directoryInfo.FullName))
			{
				RefreshCurrentDirectory(false);
				return false;
			}
			currentDirectory = directoryInfo;
			pathInputField.text = currentDirectory.FullName;
			// Enumerating just the first entry probes read access, so an access error is raised
			// here, before the watcher is retargeted.
			foreach (FileSystemInfo info in currentDirectory.EnumerateFileSystemInfos())
			{
				break;
			}
			fileSystemWatcher.Path = currentDirectory.FullName;
			fileSystemWatcher.EnableRaisingEvents = true;
		}
		catch (Exception ex)
		{
			if (ex is UnauthorizedAccessException || ex is SecurityException)
			{
				accessDenied = true;
			}
		}
		finally
		{
			// Runs on every outcome. When access is denied, the list is emptied and the denied
			// message appears. Because true is still returned, the denied folder still enters the
			// history.
			RefreshCurrentDirectory(accessDenied);
			RefreshUpButton();
		}
		return true;
	}
	private void RefreshCurrentDirectory(bool accessDenied = false)
	{
		try
		{
			if (!accessDenied)
			{
				if (!Directory.Exists(currentDirectory.FullName))
				{
					// If the directory disappeared, for example when the watcher reported its
					// deletion, the view moves up to the nearest existing parent.
					DirectoryInfo parent = currentDirectory.Parent;
					// With /a/b/c removed along with /a/b, the loop skips b and opens /a. If no
					// ancestor exists, the default path is used.
					while (parent != null && !Directory.Exists(parent.FullName))
					{
						parent = parent.Parent;
					}
					if (parent == null)
					{
						parent = new DirectoryInfo(GetDefaultPath());
					}
					if (Directory.Exists(parent.FullName))
					{
						// OpenDirectory refreshes again on its own, then this finally block sorts
						// and redraws once more.
						OpenDirectory(parent);
					}
					else
					{
						currentDirectory_Infos.Clear();
					}
				}
				else
				{
					currentDirectory_Infos.Clear();
					foreach (FileSystemInfo info in currentDirectory.EnumerateFileSystemInfos())
					{
						// Hidden and system entries are never listed. Directories are always kept,
						// while files are kept only if the current filter allows their extension.
						if (!HasAttribute(info, FileAttributes.Hidden) && !HasAttribute(info, FileAttributes.System) && (HasAttribute(info, FileAttributes.Directory) || IsExtensionAllowed(info)))
						{
							currentDirectory_Infos.Add(info);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			if (ex is UnauthorizedAccessException || ex is SecurityException)
			{
				accessDenied = true;
			}
		}
		finally
		{
			if (accessDenied)
			{
				currentDirectory_Infos.Clear();
			}
			if (accessDeniedText.gameObject.activeSelf != accessDenied)
			{
				accessDeniedText.gameObject.SetActive(accessDenied);
			}
			// Every refresh re-sorts by the header's current column and direction, then clears the
			// selection and scrolls back to the start.
			SortContentDataBy(header.CurrentColumnType, header.CurrentSortType);
			RefreshContentUI(true, true);
		}
	}
	/// <summary>
	/// info.Extension includes the dot, so ".png" matches a filter entry written either as "png" or
	/// as ".png". An empty Extensions array allows every file.
	/// </summary>
	private bool IsExtensionAllowed(FileSystemInfo info)
	{
		string[] extensions = extensionFilters[fileTypesDropdown.value].Extensions;
		if (extensions.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < extensions.Length; i++)
		{
			if (info.Extension.EndsWith(extensions[i], StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
	private bool HasAttribute(FileSystemInfo info, FileAttributes attributes)
	{
		// True only when every bit in the mask is set.
		return (info.Attributes & attributes) == attributes;
	}
	private void RefreshContentUI(bool resetSelection = false, bool resetViewport = false)
	{
		// The content is switched off while lines are rewritten and switched back on afterwards.
		contentTransform.gameObject.SetActive(false);
		int lineIndex = 0;
		foreach (FileSystemInfo currentDirectory_Info in currentDirectory_Infos)
		{
			if (lineIndex >= fileBrowserLines.Count)
			{
				FileBrowserLine line = UnityEngine.Object.Instantiate(lineTemplate, contentTransform, false);
				fileBrowserLines.Add(line);
				SetupLine(line);
			}
			fileBrowserLines[lineIndex].SetInfo(currentDirectory_Info, icons);
			if (!fileBrowserLines[lineIndex].gameObject.activeSelf)
			{
				fileBrowserLines[lineIndex].gameObject.SetActive(true);
			}
			lineIndex++;
		}
		while (lineIndex < fileBrowserLines.Count)
		{
			if (fileBrowserLines[lineIndex].gameObject.activeSelf)
			{
				fileBrowserLines[lineIndex].gameObject.SetActive(false);
			}
			lineIndex++;
		}
		if (resetSelection)
		{
			// Clears every line's selected flag along with the selection index, so GetSelected
			// returns null until a line is chosen again.
			for (lineIndex = 0; lineIndex < fileBrowserLines.Count; lineIndex++)
			{
				fileBrowserLines[lineIndex].IsSelected = false;
			}
			listSelection.Reset();
		}
		contentTransform.gameObject.SetActive(true);
		if (resetViewport)
		{
			StartCoroutine(ResetViewport());
		}
	}
	private IEnumerator ResetViewport()
	{
		// Each slider is set to the opposite value before the target value, so the value really
		// changes and its change event fires even if it was already at the target. The values are
		// set again after one frame, once layout has had a chance to update.
		verticalSlider.value = 0f;
		horizontalSlider.value = 1f;
		verticalSlider.value = 1f;
		horizontalSlider.value = 0f;
		yield return null;
		verticalSlider.value = 1f;
		horizontalSlider.value = 0f;
	}
	private void SortContentDataBy(FileBrowserColumnType columnType, SortType sortType)
	{
		// Columns not handled by the switch leave the enumeration order unchanged.
		if (currentDirectory_Infos.Count == 0)
		{
			return;
		}
		switch (columnType)
		{
			case FileBrowserColumnType.Name:
				// Each comparer is given the sort direction, so descending order comes from the
				// comparer and not from reversing the list.
				currentDirectory_Infos.StableInsertionSort((FileSystemInfo a, FileSystemInfo b) => CompareByName(a, b, sortType));
				break;
			case FileBrowserColumnType.CreationDate:
				currentDirectory_Infos.StableInsertionSort((FileSystemInfo a, FileSystemInfo b) => CompareByDate(a, b, sortType, true));
				break;
			case FileBrowserColumnType.ModificationDate:
				currentDirectory_Infos.StableInsertionSort((FileSystemInfo a, FileSystemInfo b) => CompareByDate(a, b, sortType, false));
				break;
			case FileBrowserColumnType.Size:
				currentDirectory_Infos.StableInsertionSort((FileSystemInfo a, FileSystemInfo b) => CompareBySize(a, b, sortType));
				break;
		}
	}
	private void SortTypeChanged(FileBrowserColumnType columnType, SortType sortType)
	{
		SortContentDataBy(columnType, sortType);
		RefreshContentUI();
	}
	/// <summary>
	/// Columns are matched by index in every line. A line whose column at that index has another
	/// type is logged and left unchanged.
	/// </summary>
	private void ColumnWidthChanged(int index, float width, FileBrowserColumnType columnType)
	{
		foreach (FileBrowserLine fileBrowserLine in fileBrowserLines)
		{
			FileBrowserColumn fileBrowserColumn = fileBrowserLine.Columns[index];
			if (fileBrowserColumn.ColumnType != columnType)
			{
				Debug.LogError("Column Type Mismatch when resizing columns: " + fileBrowserColumn.ColumnType + " VS " + columnType);
			}
			else
			{
				fileBrowserColumn.Width = width;
			}
		}
	}
	/// <summary>
	/// Swaps both the entries in each line's Columns list and the transforms' sibling indices, so
	/// data order and visual order stay matched.
	/// </summary>
	private void ColumnMoved(int from, FileBrowserColumnType fromType, int to, FileBrowserColumnType toType)
	{
		foreach (FileBrowserLine fileBrowserLine in fileBrowserLines)
		{
			FileBrowserColumn fileBrowserColumn = fileBrowserLine.Columns[from];
			FileBrowserColumn fileBrowserColumn2 = fileBrowserLine.Columns[to];
			if (fileBrowserColumn.ColumnType != fromType || fileBrowserColumn2.ColumnType != toType)
			{
				Debug.LogError("Column Type Mismatch when swapping columns!");
				continue;
			}
			fileBrowserLine.Columns[to] = fileBrowserColumn;
			fileBrowserLine.Columns[from] = fileBrowserColumn2;
			int siblingIndex = fileBrowserColumn.transform.GetSiblingIndex();
			int siblingIndex2 = fileBrowserColumn2.transform.GetSiblingIndex();
			fileBrowserColumn.transform.SetSiblingIndex(siblingIndex2);
			fileBrowserColumn2.transform.SetSiblingIndex(siblingIndex);
		}
	}
	/// <summary>
	/// Runs on the watcher's thread. It touches no Unity object and only sets the flag that Update
	/// reads.
	/// </summary>
	private void FileSystemWatcherChanged(object sender, FileSystemEventArgs args)
	{
		shouldRefresh = true;
	}
	private void FileSystemWatcherRenamed(object sender, RenamedEventArgs args)
	{
		shouldRefresh = true;
	}
	private void OnFileBrowserLineClicked(FileBrowserLine clickedLine)
	{
		// On mobile a single tap opens a folder. On other platforms a click only selects, and
		// opening needs a double-click.
		if (Application.isMobilePlatform)
		{
			if (clickedLine.DirectoryInfo != null)
			{
				OpenDirectoryInLine(clickedLine);
			}
			else if (clickedLine.FileInfo != null)
			{
				SelectLine(clickedLine);
			}
		}
		else
		{
			SelectLine(clickedLine);
		}
	}
	private void OnFileBrowserLineDoubleClicked(FileBrowserLine clickedLine)
	{
		if (clickedLine.DirectoryInfo != null)
		{
			OpenDirectoryInLine(clickedLine);
		}
		else if (clickedLine.FileInfo != null && clickedLine.IsSelected)
		{
			OnConfirmButtonClick();
		}
	}
	private void SelectLine(FileBrowserLine lineToSelect)
	{
		for (int i = 0; i < fileBrowserLines.Count; i++)
		{
			// Exactly one line ends up selected, and the selection index is synced to its
			// position.
			fileBrowserLines[i].IsSelected = fileBrowserLines[i] == lineToSelect;
			if (fileBrowserLines[i] == lineToSelect)
			{
				listSelection.Set(i);
			}
		}
		// Selecting a file copies its name into the name field. Selecting a folder leaves the name
		// as typed.
		if (lineToSelect.FileInfo != null && fileNameInputField.text != lineToSelect.FileInfo.Name)
		{
			fileNameInputField.text = lineToSelect.FileInfo.Name;
		}
	}
	private void OpenDirectoryInLine(FileBrowserLine line)
	{
		if (line.DirectoryInfo != null && OpenDirectory(line.DirectoryInfo))
		{
			directoryHistory.Add(currentDirectory);
			Refresh_Back_Forward_Buttons();
		}
	}
	private List<string> ExtensionFiltersToListString()
	{
		// Options follow the order of extensionFilters, which is what lets the dropdown value
		// index the filters.
		List<string> list = new List<string>(extensionFilters.Count);
		foreach (ExtensionFilter extensionFilter in extensionFilters)
		{
			list.Add(extensionFilter.Name);
		}
		return list;
	}
	private void ScrollToElement(RectTransform objTransform)
	{
		Rect rect = objTransform.RectRelativeTo(viewportTransform);
		float scrollDelta = 0f;
		// The delta is how far the line sticks out above or below the cached viewport rect, in
		// viewport units.
		if (rect.yMax > viewportRect.yMax)
		{
			scrollDelta = rect.yMax - viewportRect.yMax;
		}
		else if (rect.yMin < viewportRect.yMin)
		{
			scrollDelta = rect.yMin - viewportRect.yMin;
		}
		if (scrollDelta != 0f)
		{
			float y = contentTransform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y;
			// The scroll range is the distance between the first and last child, minus the
			// viewport height. First at 0, last at -1000 and a height of 400 give a range of 600,
			// so a line sticking out 60 units moves the slider by 0.1.
			float scrollRange = Mathf.Abs(contentTransform.GetChild(contentTransform.childCount - 1).GetComponent<RectTransform>().anchoredPosition.y - y) - viewportRect.height;
			scrollDelta /= scrollRange;
			scrollDelta = (float)Math.Round((decimal)scrollDelta, 5);
			verticalSlider.value += scrollDelta;
		}
	}
	private string GetDefaultPath()
	{
		return Application.persistentDataPath;
	}
	private int CompareByName(FileSystemInfo a, FileSystemInfo b, SortType sortType)
	{
		// Directories come before files in ascending order and after them in descending order.
		// Entries of the same kind use culture-sensitive string comparison, negated for descending
		// order.
		bool isDirectoryA = (a.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		bool isDirectoryB = (b.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		if (isDirectoryA == isDirectoryB)
		{
			int comparison = a.Name.CompareTo(b.Name);
			if (sortType != SortType.Ascending)
			{
				return -comparison;
			}
			return comparison;
		}
		if (isDirectoryA && !isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return 1;
			}
			return -1;
		}
		if (!isDirectoryA && isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return -1;
			}
			return 1;
		}
		return 0;
	}
	private int CompareByDate(FileSystemInfo a, FileSystemInfo b, SortType sortType, bool useCreationDate)
	{
		bool isDirectoryA = (a.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		bool isDirectoryB = (b.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		if (isDirectoryA == isDirectoryB)
		{
			int comparison = (useCreationDate ? a.CreationTime.CompareTo(b.CreationTime) : a.LastWriteTime.CompareTo(b.LastWriteTime));
			if (comparison == 0)
			{
				// Equal dates fall back to ascending name order whatever the direction.
				return a.Name.CompareTo(b.Name);
			}
			if (sortType != SortType.Ascending)
			{
				return -comparison;
			}
			return comparison;
		}
		if (isDirectoryA && !isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return 1;
			}
			return -1;
		}
		if (!isDirectoryA && isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return -1;
			}
			return 1;
		}
		return 0;
	}
	private int CompareBySize(FileSystemInfo a, FileSystemInfo b, SortType sortType)
	{
		bool isDirectoryA = (a.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		bool isDirectoryB = (b.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
		if (isDirectoryA && isDirectoryB)
		{
			// Two directories are always ordered by name ascending, whatever the direction.
			return a.Name.CompareTo(b.Name);
		}
		if (!isDirectoryA && !isDirectoryB)
		{
			// Both entries lack the directory flag here, so they are read as FileInfo to compare
			// Length. Equal sizes fall back to name order in the chosen direction.
			FileInfo fileInfoA = (FileInfo)a;
			FileInfo fileInfoB = (FileInfo)b;
			if (fileInfoA.Length > fileInfoB.Length)
			{
				if (sortType != SortType.Ascending)
				{
					return -1;
				}
				return 1;
			}
			if (fileInfoA.Length < fileInfoB.Length)
			{
				if (sortType != SortType.Ascending)
				{
					return 1;
				}
				return -1;
			}
			int comparison = a.Name.CompareTo(b.Name);
			if (sortType != SortType.Ascending)
			{
				return -comparison;
			}
			return comparison;
		}
		if (isDirectoryA && !isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return 1;
			}
			return -1;
		}
		if (!isDirectoryA && isDirectoryB)
		{
			if (sortType != SortType.Ascending)
			{
				return -1;
			}
			return 1;
		}
		return 0;
	}
}
