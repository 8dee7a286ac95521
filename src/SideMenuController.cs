/*
 * Runs the slide-out side menu: its entries and the settings panel are built lazily on the first
 * toggle, and one paused tween slides the sidebar and fades a background tint, played forward to
 * open and backward to close. The menu button, the blocker, Escape and horizontal drags on a
 * dragger all route through ToggleMenu. Entries dispatch to score actions that check the trial
 * limit and offer to save unsaved changes first. The controller also intercepts application quit
 * while changes are unsaved, and it resizes the sidebar a couple of frames after each screen size
 * change.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cyrolia;

public class SideMenuController : MonoBehaviour, IInputMapper
{
    [SerializeField] private Sprite[] icons;
    [SerializeField] private RectTransform movingSidebar;
    [SerializeField] private RectTransform sidebarContents;
    [SerializeField] private Image sidebarBackgroundTint;
    [SerializeField] private RectTransform menuParent;
    [SerializeField] private TextMeshProUGUI versionText;
    [SerializeField] private Composer composer;
    [SerializeField] private RectTransform sideMenuDragger;
    [SerializeField] private SheetActions sheetActions;
    [SerializeField] private ScoreObject scoreObject;
    [SerializeField] private RectTransform canvas;
    [SerializeField] private ScreenshotsExporter screenshotsExport;
    [SerializeField] private SheetZoomAndDrag sheetZoomAndDrag;
    [SerializeField] private Image sideMenuLogo;

    private SettingsMenuController settingsMenu;
    private RectTransform settingsParent;
    private GameObject testScoreEntryObject;
    private GameObject testScoreEntryObjectLine;

    private TextMeshProUGUI saveLabel;

    /// <summary>
    /// Array order is the order of the built entries and is also passed when fetching the save
    /// label and relocalizing.
    /// </summary>
    private readonly SideMenuEntryType[] menuEntries = {
        SideMenuEntryType.New,
        SideMenuEntryType.Save,
        SideMenuEntryType.SaveCopy,
        SideMenuEntryType.Import,
        SideMenuEntryType.Export,
        SideMenuEntryType.Separator,
        SideMenuEntryType.Settings,
        SideMenuEntryType.Help,
        SideMenuEntryType.BackToProjects,
        SideMenuEntryType.ExitApplication,
    };

    private Dictionary<string, Sprite> nameToIcon;

    private bool isSidebarOpen = false;
    private Sequence sidebarOpenTween;
    private Vector2 startPosForSidebarDrag;
    private bool hasAnimatedSidebarAfterDown = false;

    private const float distanceToTriggerDrag = 20f;

    private float defaultSidebarWidth;

    private Coroutine setSizeFromAspectRatioRoutine;

    private Dialog exitQuestionDialog;
    private bool isExitingApplicationNormally = false;

    #region Unity methods

    private void Awake() {
        // Read before any resizing, so it stays the upper bound that SetSizeFromAspectRatio clamps
        // against.
        defaultSidebarWidth
            = movingSidebar
            .rect
            .width;

        Language.OnLanguageChanged += OnLanguageChanged;
        ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;

        Events.AddListenersPack(this)
            .AddListener<MobileBackButtonPressedEvent>(OnMobileBackButtonPressed);

        Application.wantsToQuit += OnWantsToQuit;
    }

    private void OnDestroy() {
        Language.OnLanguageChanged -= OnLanguageChanged;
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;

        if (sidebarOpenTween != null) sidebarOpenTween.Kill(false);

        Application.wantsToQuit -= OnWantsToQuit;
    }

    private void Start() {
        // Sizing also builds the open tween, so it exists before the first toggle.
        CreateSideMenuExpandDraggerCallbacks();
        SetSizeFromAspectRatio();
    }

    #endregion

    public void Register(IInputContext context) {
        context.AddKeyListener(KeyCode.Escape, KeyState.Release, OnMenuKey);
    }

    /// <summary>
    /// Always reports true, whether or not the sidebar was open.
    /// </summary>
    private bool OnMenuKey(KeyCode keyCode, KeyState keyState) {
        if (isSidebarOpen)
            ToggleMenu();
        return true;
    }

    #region Callbacks

    public void OnMenuButtonClick() {
        ToggleMenu();
    }

    public void OnSidebarBlockerClick() {
        if (isSidebarOpen)
            ToggleMenu();
    }

    #endregion Callbacks

    #region Instantiation

    private void InstantiateSideMenu() {
        LocalizeVersion();

        nameToIcon = new Dictionary<string, Sprite>();

        foreach (Sprite sprite in icons) {
            // The key is the text after the first underscore, e.g. "icon_save" becomes "save";
            // with no underscore, IndexOf gives -1, so the whole name is kept. Duplicate keys keep
            // the last sprite.
            string name = sprite.name.Substring(sprite.name.IndexOf("_") + 1);
            nameToIcon[name] = sprite;
        }

        // Declared before assignment so the lambda can pass a callback that reruns this whole
        // build, including refetching saveLabel and reapplying the asterisk.
        System.Action call = null;
        call = () => {
            SideMenuMethods.CreateMenuEntries(
                menuEntries,
                nameToIcon,
                menuParent, OnMenuEntryClick,
                () => call()
            );

            saveLabel = SideMenuMethods.GetSaveLabel(menuEntries, menuParent);

            ChangeSaveLabel();
        };
        call();
    }

    private void InstantiateSettingsMenu() {
        RectTransform prefab = Resources.Load<RectTransform>("Prefabs/Settings Menu");
        settingsParent = Instantiate(prefab);
        // Passing false keeps the prefab's local layout instead of its world position.
        settingsParent.transform.SetParent(sidebarContents, false);
        settingsMenu = settingsParent.GetComponent<SettingsMenuController>();
        // The settings panel's own close event toggles back to the main entries.
        settingsMenu.OnCloseSettings += Menu_ToggleSettings;
    }

    #endregion

    #region Logic

    private void Menu_ToggleSettings() {
        // The first call only creates the panel and hides the entries; later calls flip both, so
        // exactly one of the two is active.
        if (settingsParent == null) {
            InstantiateSettingsMenu();
            menuParent.gameObject.SetActive(false);
            return;
        }

        bool settingsState = !settingsParent.gameObject.activeSelf;
        settingsParent.gameObject.SetActive(settingsState);
        menuParent.gameObject.SetActive(!settingsState);
    }

    private void ToggleMenu() {
        // An empty menu parent is the signal that the entries have not been built yet.
        if (menuParent.childCount == 0)
            InstantiateSideMenu();

        if (sidebarOpenTween == null)
            CreateSidebarOpenTween();

        if (!isSidebarOpen) {
            sidebarOpenTween.PlayForward();
            // Opening halts ongoing sheet actions and refreshes the asterisk; the flag flips only
            // after the tween is started.
            sheetActions.StopOngoingActions();

            ChangeSaveLabel();
        } else {
            sidebarOpenTween.PlayBackwards();
        }

        isSidebarOpen = !isSidebarOpen;
    }

    private void CreateSidebarOpenTween() {
        if (sidebarOpenTween != null)
            sidebarOpenTween.Kill(false);

        sidebarOpenTween = DOTween.Sequence()
            .SetAutoKill(false);

        // The sidebar starts fully off-screen to the left, its own width away, and the tint starts
        // transparent, matching the tween's start state.
        movingSidebar.anchoredPosition
            = new Vector2(-movingSidebar.sizeDelta.x, 0f);

        Color sidebarBackgroundTintColor = sidebarBackgroundTint.color;
        sidebarBackgroundTintColor.a = 0f;
        sidebarBackgroundTint.color = sidebarBackgroundTintColor;

        sidebarOpenTween.Join(
            movingSidebar.DOAnchorPosX(0, .25f)
                .SetEase(Ease.OutQuad)
        );
        sidebarOpenTween.Join(sidebarBackgroundTint.DOFade(0.2745098f, .25f));

        // Runs when backward play reaches the start: it hides the contents, tint and logo, stops
        // the tint from catching clicks, and closes settings so the next opening shows the
        // entries.
        sidebarOpenTween.OnRewind(() => {
            sidebarContents.gameObject.SetActive(false);
            sidebarBackgroundTint.gameObject.SetActive(false);
            sidebarBackgroundTint.raycastTarget = false;
            sideMenuLogo.enabled = false;

            if (settingsParent != null && settingsParent.gameObject.activeSelf)
                Menu_ToggleSettings();
        });

        sidebarOpenTween.OnPlay(() => {
            sidebarContents.gameObject.SetActive(true);
            sidebarBackgroundTint.gameObject.SetActive(true);
            sidebarBackgroundTint.raycastTarget = true;
            sideMenuLogo.enabled = true;
        });

        // Paused so nothing moves until ToggleMenu plays it.
        sidebarOpenTween.Pause();
    }

    private void CreateSideMenuExpandDraggerCallbacks() {
        var eventTrigger = sideMenuDragger.gameObject.AddComponent<EventTrigger>();

        eventTrigger.AddListenerForLeftButton(EventTriggerType.InitializePotentialDrag, ev => {
            // Each press records the start point and clears the flag that marks a drag-triggered
            // toggle.
            startPosForSidebarDrag = PointerInput.GetPointerPosition();
            hasAnimatedSidebarAfterDown = false;
        });

        eventTrigger.AddListenerForLeftButton(EventTriggerType.PointerClick, ev => {
            // A click after a drag that already toggled, or during a running animation, is ignored
            // so one gesture cannot toggle twice.
            if (sidebarOpenTween == null
                || (!sidebarOpenTween.IsPlaying() && !hasAnimatedSidebarAfterDown))
                ToggleMenu();
        });

        eventTrigger.AddListenerForLeftButton(EventTriggerType.Drag, ev => {
            // Example: a press at x 100 and a current x of 125 give 25 > 20, so a closed sidebar
            // opens; when open, only a leftward move of more than 20 closes it.
            Vector2 dragDistance = PointerInput.GetPointerPosition() - startPosForSidebarDrag;

            if (!isSidebarOpen) {
                if (dragDistance.x > distanceToTriggerDrag) {
                    hasAnimatedSidebarAfterDown = true;
                    ToggleMenu();
                }
            } else {
                if (-dragDistance.x > distanceToTriggerDrag) {
                    hasAnimatedSidebarAfterDown = true;
                    ToggleMenu();
                }
            }
        });
    }

    private void OnMenuEntryClick(SideMenuEntryType entryType) {
        switch (entryType) {
            case SideMenuEntryType.New: Menu_NewScore(); break;
            case SideMenuEntryType.NewTestScore: Menu_NewTestScore(); break;
            case SideMenuEntryType.Settings: Menu_ToggleSettings(); break;
            case SideMenuEntryType.Save: Menu_SaveScore(); break;
            case SideMenuEntryType.SaveCopy: Menu_SaveScoreCopy(); break;
            case SideMenuEntryType.Import: Menu_ImportScore(); break;
            case SideMenuEntryType.Export: Menu_ExportScore(); break;
            case SideMenuEntryType.Help: Menu_Help(); break;
            case SideMenuEntryType.BackToProjects: Menu_ReturnToProjects(); break;
            case SideMenuEntryType.ExitApplication: Menu_ExitApplication(); break;
            // Entries without a case here, such as Separator, throw.
            default: throw new System.Exception("Wrong " + entryType.GetType() + " with value " + entryType);
        }
    }

    private void Menu_NewScore() {
        if (!IsSheetCreationValid())
            return;

        AskForSaveThenExecute(() => {
            NewScoreDialog.Create(new ScoreConfigData(), composer.CreateEmptyScore);
            ToggleMenu();
        });
    }

    private void Menu_NewTestScore() {
        if (!IsSheetCreationValid())
            return;

        AskForSaveThenExecute(() => {
            composer.ImportTestScore();
            ToggleMenu();
        });
    }

    private void Menu_SaveScore() {
        SaveScore(doToggleMenu: true);
    }

    private void Menu_SaveScoreCopy() {
        if (!IsSheetCreationValid())
            return;

        scoreObject.GetScoreInfo(out string scoreTitle, out string scoreAuthor, out string hexColor);

        ScoreInfoDialog scoreInfoDialog = null;
        scoreInfoDialog = ScoreInfoDialog.Create(
            scoreTitle, scoreAuthor, hexColor,
            () => {
                // A blank title keeps the old title. Any changed field clears the last save index
                // in UndoSystem before the info is updated and the copy is saved.
                if (scoreInfoDialog.ScoreTitleNewText.Trim() != "") {
                    if (
                        scoreInfoDialog.ScoreTitleNewText != scoreTitle
                        || scoreInfoDialog.ScoreAuthorNewText != scoreAuthor
                        || hexColor != scoreInfoDialog.HexColor
                    ) {
                        UndoSystem.SetLastSaveIndex(null);
                    }

                    scoreObject.UpdateScoreInfo(
                        scoreInfoDialog.ScoreTitleNewText,
                        scoreInfoDialog.ScoreAuthorNewText,
                        scoreInfoDialog.HexColor
                    );
                } else {
                    if (
                        scoreInfoDialog.ScoreAuthorNewText != scoreAuthor
                        || hexColor != scoreInfoDialog.HexColor
                    ) {
                        UndoSystem.SetLastSaveIndex(null);
                    }

                    scoreObject.UpdateScoreInfo(
                        scoreTitle,
                        scoreInfoDialog.ScoreAuthorNewText,
                        scoreInfoDialog.HexColor
                    );
                }

                SaveScore(doToggleMenu: true, saveCopy: true);
            }
        );
    }

    private void SaveScore(bool doToggleMenu, bool saveCopy = false) {
        // Only a successful save marks the save point, clears the asterisk and optionally closes
        // the menu; a failure leaves everything as it was.
        if (composer.SaveScore(saveCopy)) {
            UndoSystem.SetLastSaveIndex(-1);
            ChangeSaveLabel();
            if (doToggleMenu)
                ToggleMenu();
        }
    }

    private void Menu_ImportScore() {
        if (!IsSheetCreationValid())
            return;

        AskForSaveThenExecute(
            () => { ScoreImporter.ImportScore(
                (Score score, FileSystemPathWrapper scorePath) => {
                    // A null score means nothing was imported, so the menu stays open.
                    if (score != null) {
                        ToggleMenu();
                        composer.CreateScoreAfterImport(score, scorePath);
                    }
                }
            );
        });
    }

    private void AskForSaveThenExecute(System.Action action) {
        if (UndoSystem.HasUnsavedChanges()) {
            ChoiceDialog.Create(
                Language.Get("question-save-changes"),
                Language.Get("save-changes-yes"),
                Language.Get("save-changes-no"),
                isFirstChoice => SaveIfChosenThenExecute(isFirstChoice, action));
        } else {
            action();
        }
    }

    /// <summary>
    /// The action runs when saving was declined or succeeded; a failed save keeps the unsaved
    /// score open.
    /// </summary>
    private void SaveIfChosenThenExecute(bool isFirstChoice, System.Action action) {
        if (isFirstChoice) {
            SaveScore(doToggleMenu: false);
            // The unsaved-changes check after saving serves as the success test.
            if (UndoSystem.HasUnsavedChanges())
                return;
        }
        action();
    }

    /// <summary>
    /// Returns the dialog it shows: a save prompt when there are unsaved changes, otherwise a plain
    /// continue confirmation, with the given text placed above either question.
    /// </summary>
    private Dialog AskForSaveThenExecute(string text, System.Action action) {
        if (UndoSystem.HasUnsavedChanges()) {
            return ChoiceDialog.Create(
                text + "\n\n" + Language.Get("question-save-changes"),
                Language.Get("save-changes-yes"),
                Language.Get("save-changes-no"),
                isFirstChoice => SaveIfChosenThenExecute(isFirstChoice, action));
        } else {
            return ConfirmationDialog.Create(
                text + "\n\n" + Language.Get("question-continue"),
                () => action()
            );
        }
    }

    public void Menu_ExportScore() {
        ScoreExporter.ShowExportDialog(scoreObject, sheetZoomAndDrag, screenshotsExport, ExportCleanup);
    }

    #endregion

    public bool IsSheetCreationValid() {
        // Creation is allowed with the unlimited-scores feature or while under the trial score
        // limit; otherwise a warning is shown and false is returned.
        bool isScoreCreationValid = Userdata.HasFeature(AppFeatures.UnlimitedScoresInTrial) || !ScoreProjectManager.HasReachedMaxNumberOfScoresInTrial();

        if (!isScoreCreationValid) {
            InformationDialog.Create(Language.Get("trial-warning-score-limit") + "\n\n" + Language.Get("trial-score-limit-reached"));
        }

        return isScoreCreationValid;
    }

    private void ExportCleanup(FileSystemPathWrapper path, bool success) {
    }

    private void Menu_Help() {
        HelpDialog.Create();
    }

    private void Menu_ReturnToProjects() {
        AskForSaveThenExecute(
            Language.Get("msg-quitting-to-projects"),
            () => { ReturnToProjects(); }
        );
    }

    private void ReturnToProjects() {
        SceneLoader.LoadScene(SceneId.ProjectManager);
    }

    private void Menu_ExitApplication() {
        ExitApplication();
    }

    private void ExitApplication() {
        // Prevents stacking a second quit dialog while one exists.
        if (exitQuestionDialog != null)
            return;
        
        // The confirm action is empty; quitting happens only after the dialog's closing animation,
        // through the handler below.
        exitQuestionDialog = AskForSaveThenExecute(
            string.Format(Language.Get("msg-quitting"), Language.Get("app-name")),
            () => {}
        );

        exitQuestionDialog.OnEndAnimationAfterConfirm += () => {
            // Set first so OnWantsToQuit lets this quit through.
            isExitingApplicationNormally = true;
            UnityUtils.ExitApplication();
        };
    }

    private bool OnWantsToQuit() {
        // Returning false cancels Unity's quit and shows the save-aware quit dialog instead;
        // quitting with no unsaved changes, or one started by this class, goes ahead.
        if (!isExitingApplicationNormally && UndoSystem.HasUnsavedChanges()) {
            ExitApplication();
            return false;
        }

        return true;
    }

    private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev) {
        // A running tween is snapped to its end state, the start when closing and the end when
        // opening, because the delayed resize rebuilds the tween from scratch.
        if (sidebarOpenTween != null && sidebarOpenTween.IsPlaying()) {
            if (sidebarOpenTween.isBackwards)
                sidebarOpenTween.Rewind(includeDelay: true);
            else
                sidebarOpenTween.Complete();
        }

        SetSizeFromAspectRatioDelayed();
    }

    private void SetSizeFromAspectRatio() {
        // Example: a default width of 400 on a 360-wide canvas gives min(400, 306) = 306.
        float width = Mathf.Min(defaultSidebarWidth, canvas.rect.width * 0.85f);
        movingSidebar.sizeDelta = new Vector2(width, movingSidebar.sizeDelta.y);

        // The tween is rebuilt because its start position depends on the new width; if the sidebar
        // is open, it jumps straight to the open state.
        CreateSidebarOpenTween();

        if (isSidebarOpen) sidebarOpenTween.Complete();
    }

    /// <summary>
    /// With the default of 2, this waits one frame and then until the end of the next, so layout
    /// has settled before measuring.
    /// </summary>
    private IEnumerator SetSizeFromAspectRatioCoroutine(int nFrames = 2) {
        for (int i = 1; i < nFrames; i++) {
            yield return null;
        }

        yield return Yielders.EndOfFrame;

        SetSizeFromAspectRatio();

        setSizeFromAspectRatioRoutine = null;
    }

    private void SetSizeFromAspectRatioDelayed() {
        // Restarting on each event means only the latest size change gets applied.
        if (setSizeFromAspectRatioRoutine != null)
            StopCoroutine(setSizeFromAspectRatioRoutine);
        setSizeFromAspectRatioRoutine = StartCoroutine(SetSizeFromAspectRatioCoroutine());
    }

    #region External events

    private void OnLanguageChanged() {
        SideMenuMethods.LocalizeEntries(menuEntries, menuParent);
        LocalizeVersion();
    }

    #endregion

    private void LocalizeVersion() {
        versionText.text = Language.Get("app-name") + " " + Version.AsString;
    }

    private void OnMobileBackButtonPressed(MobileBackButtonPressedEvent ev) {
        AskForSaveThenExecute(
            Language.Get("msg-quitting-to-projects"),
            () => { ReturnToProjects(); }
        );
    }

    private void ChangeSaveLabel() {
        if (saveLabel == null)
            return;

        if (UndoSystem.HasUnsavedChanges()) {
            // Adds at most one asterisk, e.g. "Save" becomes "Save*"; when saved, TrimEnd removes
            // every trailing asterisk.
            if (!saveLabel.text.EndsWith("*", System.StringComparison.Ordinal))
                saveLabel.text += '*';
        } else {
            saveLabel.text = saveLabel.text.TrimEnd('*');
        }
    }

    private void RefreshAndroidDirectory(string path) {
        try {
            // The using blocks dispose each JNI reference; the Android media scanner is then asked
            // to scan the single given path.
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject currentContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
            using (AndroidJavaClass mediaScanner = new AndroidJavaClass("android.media.MediaScannerConnection")) {
                mediaScanner.CallStatic("scanFile", currentContext, new string[] { path }, null, null);
            }
        } catch (System.Exception e) {
            // Any exception is logged as a warning instead of propagating.
            Debug.LogWarning(e.ToString());
        }
    }
}
