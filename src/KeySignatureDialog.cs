/*
 * Lets the user pick a key signature mode and a number of fifths for a measure. The localized name
 * and a preview sheet update on every change. Create prepares the preview from the measure before
 * calling Setup, because Setup writes to the preview's measure right away. Setup keeps a working
 * KeySignature, creates both spinners at runtime and sends every spinner change through that copy,
 * the name label and the preview. Callers read the choice through Mode, Fifths and DoTranspose.
 */
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeySignatureDialog : Dialog
{
    [Header("Change Key Signature Dialog")]
    [SerializeField] private TextMeshProUGUI keySignatureFullName;
    [SerializeField] private AwesomeToggle transposeToggle;
    [SerializeField] private SheetPreview sheetPreview;

    private KeySignature keySignature;
    /// <summary>
    /// Static, so the transpose choice carries over from one opening of the dialog to the next.
    /// Setup copies it into the toggle.
    /// </summary>
    private static bool doTranspose = true;
    private TextSpinner modeSpinner;
    private NumberSpinner fifthsSpinner;

    /// <summary>
    /// Casts the spinner index straight to the enum. This works because ConfigKeySignatureSpinners
    /// lists the modes in enum order starting at 0.
    /// </summary>
    public KeySignatureMode Mode => (KeySignatureMode)modeSpinner.CurrentIndex;

    public int Fifths => fifthsSpinner.CurrentNumber;

    public bool DoTranspose => doTranspose;

    public static KeySignatureDialog Create(System.Action onConfirm, Measure measure)
    {
        var dialog = (KeySignatureDialog)Create("Dialogs/Key Signature Dialog", onConfirm,
            canBeClosedOnBackgroundClick: true);
        dialog.sheetPreview.CreatePreviewSheet(measure);
        dialog.Setup(measure.KeySignature.Mode, measure.KeySignature.Fifths);
        return dialog;
    }

    private void Setup(KeySignatureMode modeStartValue, int fifthsStartValue)
    {
        keySignature = new KeySignature(modeStartValue, fifthsStartValue);
        SetKeySignatureFullName();
        UpdatePreviewSheet();

        var textSpinnerPrefab = Resources.Load<GameObject>("Dialogs/Widgets/Text Spinner");
        var numberSpinnerPrefab = Resources.Load<GameObject>("Dialogs/Widgets/Number Spinner");

        modeSpinner = Object.Instantiate(textSpinnerPrefab).GetComponent<TextSpinner>();
        modeSpinner.transform.SetParent(DialogTransform);
        // Sibling indices 2 and 3 fix where the spinners appear among the dialog's children, with
        // mode placed before fifths.
        modeSpinner.transform.SetSiblingIndex(2);

        fifthsSpinner = Object.Instantiate(numberSpinnerPrefab).GetComponent<NumberSpinner>();
        fifthsSpinner.transform.SetParent(DialogTransform);
        fifthsSpinner.transform.SetSiblingIndex(3);

        void OnModeSpinnerValueChanged(int n)
        {
            keySignature.Mode = (KeySignatureMode)n;
            SetKeySignatureFullName();
            UpdatePreviewSheet();
        }

        void OnFifthsSpinnerValueChanged(int n)
        {
            keySignature.Fifths = n;
            SetKeySignatureFullName();
            UpdatePreviewSheet();
        }

        SheetConfigSpinners.ConfigKeySignatureSpinners(modeSpinner, fifthsSpinner, modeStartValue, fifthsStartValue,
            OnModeSpinnerValueChanged, OnFifthsSpinnerValueChanged);
        transposeToggle.isOn = doTranspose;
    }

    public void OnTransposeToggleClick(bool isOn) => doTranspose = isOn;

    private void SetKeySignatureFullName() => keySignatureFullName.text = keySignature.ToLocalizedKeySignatureName();

    private void UpdatePreviewSheet()
    {
        // Assigns a new instance rather than the working keySignature object. This keeps the
        // preview measure from holding a reference to the object that the spinners keep changing.
        sheetPreview.Measure.KeySignature = new KeySignature(keySignature);
        sheetPreview.UpdatePreviewSheet();
    }
}
