/*
 * Collects the settings for a new score (title, composer, tag colour, measure count, time
 * signature, tempo and instruments) and hands them to the caller as a ScoreConfigData. Create runs
 * Setup, which builds the four spinners, sets the tag and focus, makes a working Score and fills
 * the instrument list from a pool of views. The instruments button edits that score through
 * StavesDialog and rebuilds the list on confirm. When the confirm animation ends, OnConfirmDialog
 * reads every widget through GenerateScoreConfigData and passes the result to the stored callback.
 * Tab cycles keyboard focus through focusObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Functional;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Instrument = PartInstrumentType;

public class NewScoreDialog : Dialog, IInputMapper
{
    [Header("Score Config Dialog")]
    [SerializeField] private RectTransform NumberSpinnerPrefab;

    [SerializeField] private TMP_InputField TrackTitleText;
    [SerializeField] private TMP_InputField ComposerText;
    [SerializeField] private GameObject expandedOptionsObject;
    [SerializeField] private TextMeshProUGUI expandButtonText;
    [SerializeField] private RectTransform TimeSignatureSpinnersParent;
    [SerializeField] private RectTransform BpmSpinnersParent;
    [SerializeField] private RectTransform MeasuresSpinnersParent;
    [SerializeField] private Image tagImage;
    [SerializeField] private Image crossImage;
    [SerializeField] private ScrollRect scrollRect;

    [SerializeField] private List<GameObject> focusObjects;
    /// <summary>
    /// The views currently shown, in part order. CreateScoreInstrumentList returns them to the pool
    /// before each rebuild.
    /// </summary>
    private List<LibraryInstrumentView> libraryInstrumentViews = new List<LibraryInstrumentView>();

    [SerializeField] private LibraryInstrumentView libraryInstrumentViewPrefab;
    [SerializeField] private Transform parentInstrumentObject;
    [SerializeField] private InstrumentFamilySprites instrumentFamilySprites;

    private NumberSpinner upperSpinner;
    private NumberSpinner lowerSpinner;
    private NumberSpinner tempoSpinner;
    private NumberSpinner measuresSpinner;
    private BaseEventData baseEventData;
    /// <summary>
    /// Index into focusObjects of the object that Tab last selected or that the user last clicked
    /// into.
    /// </summary>
    private int currentFocusedObject = 0;
    private bool isExpanded = false;
    private Action<ScoreConfigData> onConfirm;
    /// <summary>
    /// Working score whose parts the instrument list shows. Only its Parts change here, when
    /// StavesDialog confirms.
    /// </summary>
    private Score score;
    private ObjectPool<LibraryInstrumentView> libraryInstrumentViewPool;

    /// <summary>
    /// Null means no tag: the cross image shows and the tag is drawn white. Any colour hides the
    /// cross and tints the tag, so crossImage.enabled alone records whether a colour is set.
    /// </summary>
    private Color? tagImageColor
    {
        get => crossImage.enabled ? null : tagImage.color;
        set
        {
            if (value != null)
            {
                if (crossImage.enabled)
                {
                    crossImage.enabled = false;
                }

                tagImage.color = value.Value;
            }
            else
            {
                crossImage.enabled = true;
                tagImage.color = Color.white;
            }
        }
    }

    public static NewScoreDialog Create(ScoreConfigData scoreConfigData, Action<ScoreConfigData> onConfirm,
        Action onCancel = null)
    {
        var dialog = (NewScoreDialog)Create("Dialogs/New Score Dialog", canBeClosedOnBackgroundClick: true,
            onCancel: onCancel);

        dialog.Setup(scoreConfigData);
        dialog.onConfirm = onConfirm;
        // OnEndAnimationAfterConfirm is subscribed after Setup, so the spinners already exist when
        // GenerateScoreConfigData runs.
        dialog.OnEndAnimationAfterConfirm += dialog.OnConfirmDialog;

        return dialog;
    }

    private void OnConfirmDialog()
    {
        var scoreConfiData = GenerateScoreConfigData();

        // Trim has already run in GenerateScoreConfigData, so a title of only spaces counts as
        // empty here. An empty title is replaced by what ConvertToValidProjectFolderName gives for
        // an empty name.
        if (scoreConfiData.Title == "")
        {
            scoreConfiData.Title = ScoreProjectManager.ConvertToValidProjectFolderName("");
        }

        onConfirm(scoreConfiData);
    }

    public void Register(IInputContext context)
    {
        // Binds Tab on key-down to GetNextFocusedObject within whatever input context registers
        // this mapper.
        context.AddKeyListener(KeyCode.Tab, KeyState.Down, GetNextFocusedObject);
    }

    /// <summary>
    /// Order matters. The spinners, the tag and the focus come first, then a fresh score whose
    /// first part gets two empty staves. The pool must exist before CreateScoreInstrumentList takes
    /// views from it.
    /// </summary>
    public void Setup(ScoreConfigData scoreConfigData)
    {
        ScorePools.Initialize();

        SetSpinnersValues(scoreConfigData);

        SetExpandedState(isExpanded: false);

        // A null HexColor shows the no-colour cross. Otherwise the hex string, such as "#FF8000",
        // is parsed into the tag colour.
        if (scoreConfigData.HexColor == null)
        {
            tagImageColor = null;
        }
        else
        {
            ColorUtility.TryParseHtmlString(scoreConfigData.HexColor, out var color);
            tagImageColor = color;
        }

        SetFocusedObject();

        score = Score.GetInitializedScore();
        // Adds a staff to the first part. The next two lines index Staves[0] and Staves[1], so the
        // second staff must exist by then.
        score.Parts[0].Staves.Add(new Staff());

        score.Parts[0].Staves[0].Measures = new List<Measure>();
        score.Parts[0].Staves[1].Measures = new List<Measure>();

        // The pool gets a factory that instantiates the view prefab, plus one action that
        // activates a view's GameObject and one that deactivates it.
        libraryInstrumentViewPool =
            new ObjectPool<LibraryInstrumentView>(() => Instantiate(libraryInstrumentViewPrefab),
                obj => { obj.gameObject.SetActive(true); }, obj => { obj.gameObject.SetActive(false); });

        CreateScoreInstrumentList();
    }

    public void OnTagColorButtonClick()
    {
        int numberOfGridColumns = 7;
        // Declared before the call so that the onConfirm lambda can read NewColor from the
        // instance Create returns.
        ChooseColorDialog dialog = null;
        dialog = ChooseColorDialog.Create(
            useTransparentInitialColor: true,
            initialColor: tagImageColor,
            numberOfGridColumns: numberOfGridColumns,
            title: Language.Get("title-select-color-for-tag"),
            onConfirm: () =>
            {
                tagImageColor = dialog.NewColor;
            });
    }

    public void OnExpandAndCollapseButtonClick()
    {
        SetExpandedState(isExpanded: !isExpanded);
    }

    public void OnInstrumentsButtonClick()
    {
        // StavesDialog receives a separate Score built from score. Only its confirm callback
        // assigns the edited parts back and rebuilds the list.
        Score scoreCopy = new Score(score);
        StavesDialog.Create(scoreCopy, changes =>
        {
            score.Parts = scoreCopy.Parts;

            CreateScoreInstrumentList();
            GenerateScoreConfigData();

            scrollRect.ForceToDefaultPosition(true);
        });
    }

    public ScoreConfigData GenerateScoreConfigData()
    {
        // Reads the current values straight from the widgets and the score on every call. The text
        // fields are trimmed, the tag becomes "#RRGGBB" (no alpha) or null when no tag is set, and
        // Instruments lists each part's instrument in part order.
        return new ScoreConfigData
        {
            NumOfMeasures = measuresSpinner.CurrentNumber,
            TimeSignature = new TimeSignature(upperSpinner.CurrentNumber, lowerSpinner.CurrentNumber),
            Tempo = tempoSpinner.CurrentNumber,
            Title = TrackTitleText.text.Trim(),
            Composer = ComposerText.text.Trim(),
            HexColor = tagImageColor == null ? null : "#" + ColorUtility.ToHtmlStringRGB(tagImage.color),
            Instruments = score.Parts.Map(part => part.Instrument).ToList()
        };
    }

    /// <summary>
    /// Rebuilds the list. Every shown view goes back to the pool, then one view per part is taken,
    /// attached in part order and filled in. DeactivateUnusedObjects runs last, so views that were
    /// returned but not reused end up hidden.
    /// </summary>
    private void CreateScoreInstrumentList()
    {
        foreach (var instrumentView in libraryInstrumentViews)
        {
            libraryInstrumentViewPool.AddWithoutDeactivating(instrumentView);
        }
        libraryInstrumentViews.Clear();

        foreach (var part in score.Parts)
        {
            var libraryInstrumentView = libraryInstrumentViewPool.GetWithoutActivating();
            // Passing false keeps the view's local transform values instead of adjusting them to
            // hold its world position. SetAsLastSibling keeps the display order equal to the part
            // order.
            libraryInstrumentView.transform.SetParent(parentInstrumentObject, false);
            libraryInstrumentView.transform.SetAsLastSibling();

            libraryInstrumentViews.Add(libraryInstrumentView);

            SetupLibraryInstrumentView(libraryInstrumentView, part.Instrument);
        }

        libraryInstrumentViewPool.DeactivateUnusedObjects();
    }

    private void SetupLibraryInstrumentView(LibraryInstrumentView libraryInstrumentView, Instrument instrument)
    {
        libraryInstrumentView.Instrument = instrument;
        libraryInstrumentView.Image.sprite = instrumentFamilySprites.GetInstrumentSprite(instrument);
        libraryInstrumentView.Name.text = instrument.ToLocalizedName();
    }

    private void SetExpandedState(bool isExpanded)
    {
        this.isExpanded = isExpanded;
        expandedOptionsObject.SetActive(isExpanded);
        // The button label names the mode a click switches to: "simple" while the options are
        // expanded, "advanced" while they are collapsed.
        expandButtonText.text = isExpanded ? Language.Get("simple") : Language.Get("advanced");
        if (isExpanded)
        {
            scrollRect.ForceToDefaultPosition(false);
        }
    }

    private void SetFocusedObject()
    {
        // Selects the first focus object when the dialog opens. baseEventData is kept for the
        // selections the Tab handler makes later.
        baseEventData = new BaseEventData(EventSystem.current);
        currentFocusedObject = 0;
        EventSystem.current.SetSelectedGameObject(focusObjects[currentFocusedObject], baseEventData);

        // A click into the title or composer field moves the index there, so the next Tab
        // continues from that field. This assumes those fields are entries 0 and 1 of
        // focusObjects.
        TrackTitleText.onSelect.AddListener(_ => { currentFocusedObject = 0; });
        ComposerText.onSelect.AddListener(_ => { currentFocusedObject = 1; });
    }

    private bool GetNextFocusedObject(KeyCode key, KeyState keyState)
    {
        // Wraps at the end of the list. With three focus objects, repeated Tabs give 0, 1, 2, 0.
        currentFocusedObject = (currentFocusedObject == focusObjects.Count - 1)
            ? 0
            : currentFocusedObject + 1;

        EventSystem.current.SetSelectedGameObject(focusObjects[currentFocusedObject], baseEventData);
        return true;
    }

    /// <summary>
    /// All four spinners come from the same prefab and are resized by ChangeSpinner.
    /// InitializeSpinners then parents them and configures each one with its start value.
    /// </summary>
    private void SetSpinnersValues(ScoreConfigData scoreConfigData)
    {
        measuresSpinner =
            Instantiate(NumberSpinnerPrefab).GetComponent<NumberSpinner>();
        
        ChangeSpinner(measuresSpinner);

        upperSpinner = Instantiate(NumberSpinnerPrefab).GetComponent<NumberSpinner>();
        
        ChangeSpinner(upperSpinner);

        lowerSpinner = Instantiate(NumberSpinnerPrefab).GetComponent<NumberSpinner>();
        
        ChangeSpinner(lowerSpinner);

        tempoSpinner = Instantiate(NumberSpinnerPrefab).GetComponent<NumberSpinner>();
        
        ChangeSpinner(tempoSpinner);

        InitializeSpinners(scoreConfigData);
    }

    /// <summary>
    /// Shrinks a spinner for this dialog. Layout elements on Button objects get a minimum size of
    /// 25 and a preferred size of 50, and text auto-sizes between font sizes 5 and 15.
    /// </summary>
    private void ChangeSpinner(MonoBehaviour spinner)
    {
        // true includes inactive children, so buttons hidden at this moment are resized too. The
        // text search below leaves out the flag and reaches only active texts.
        var layoutElements = spinner.GetComponentsInChildren<LayoutElement>(true);

        foreach (var layoutElement in layoutElements)
            if (layoutElement.GetComponent<Button>())
            {
                layoutElement.minWidth = 25;
                layoutElement.minHeight = 25;
                layoutElement.preferredWidth = 50;
                layoutElement.preferredHeight = 50;
            }

        var texts = spinner.GetComponentsInChildren<TextMeshProUGUI>();

        foreach (var text in texts)
        {
            text.fontSizeMax = 15;
            text.fontSizeMin = 5;
        }
    }

    private void InitializeSpinners(ScoreConfigData scoreData)
    {
        // Each spinner is placed under its own container before its Config call sets the range and
        // start value. Assigning OnValueChanged with = replaces any earlier handler.
        measuresSpinner.transform.SetParent(MeasuresSpinnersParent);
        SheetConfigSpinners.ConfigMeasuresSpinner(measuresSpinner, scoreData.NumOfMeasures);
        measuresSpinner.OnValueChanged = OnSpinnersValueChange;

        upperSpinner.transform.SetParent(TimeSignatureSpinnersParent);
        lowerSpinner.transform.SetParent(TimeSignatureSpinnersParent);
        SheetConfigSpinners.ConfigTimeSignatureSpinners(upperSpinner, lowerSpinner, scoreData.TimeSignature.NBeats,
            scoreData.TimeSignature.Beat);
        upperSpinner.OnValueChanged = OnSpinnersValueChange;
        lowerSpinner.OnValueChanged = OnSpinnersValueChange;

        tempoSpinner.transform.SetParent(BpmSpinnersParent);
        SheetConfigSpinners.ConfigTempoSpinner(tempoSpinner, scoreData.Tempo);
        tempoSpinner.OnValueChanged = OnSpinnersValueChange;
    }

    private void OnSpinnersValueChange(int value)
    {
    }
}
