/*
 * Edits a measure's clef and octave change with a text spinner and a number spinner, next to a
 * preview sheet built from that measure. Clef and OctaveChange read the spinners' current values.
 * Each change from either spinner writes a new clef into the preview's measure and redraws the
 * preview.
 */
using System;
using UnityEngine;

public class ClefDialog : Dialog
{
    [Header("Change Clef Menu Dialog")]
    [SerializeField] private SheetPreview sheetPreview;
    
    private TextSpinner clefTypeSpinner;
    private NumberSpinner octaveChangeSpinner;
    /// <summary>
    /// Offset, set by SheetConfigSpinners, between the clef spinner's index and the ClefType value.
    /// </summary>
    private int initialValue;

    public static ClefDialog Create(Action onConfirm, Measure measure)
    {
        ClefDialog dialog = (ClefDialog)Create("Dialogs/Clef Dialog", onConfirm, null);
        dialog.sheetPreview.CreatePreviewSheet(measure);
        dialog.SetupSpinner(measure.Clef.ClefType, measure.Clef.OctaveChange);
        return dialog;
    }

    /// <summary>
    /// For example, with an offset of 1, spinner index 2 maps to ClefType value 3.
    /// </summary>
    public ClefType Clef => (ClefType) (clefTypeSpinner.CurrentIndex + initialValue);
    public int OctaveChange => octaveChangeSpinner.CurrentNumber;

    private void SetupSpinner(ClefType clefTypeStartValue, int octaveChangeStartValue)
    {
        GameObject textSpinnerPrefab = Resources.Load<GameObject>("Dialogs/Widgets/Text Spinner");
        GameObject numberSpinnerPrefab = Resources.Load<GameObject>("Dialogs/Widgets/Number Spinner");
        clefTypeSpinner = Instantiate(textSpinnerPrefab).GetComponent<TextSpinner>();
        clefTypeSpinner.transform.SetParent(DialogTransform);
        // Sibling indices 2 and 3 place the two spinners at fixed positions in the dialog's
        // layout.
        clefTypeSpinner.transform.SetSiblingIndex(2);
        octaveChangeSpinner = Instantiate(numberSpinnerPrefab).GetComponent<NumberSpinner>();
        octaveChangeSpinner.transform.SetParent(DialogTransform);
        octaveChangeSpinner.transform.SetSiblingIndex(3);

        SheetConfigSpinners.ConfigClefSpinners(clefTypeSpinner, octaveChangeSpinner, ref initialValue,
            clefTypeStartValue, octaveChangeStartValue);

        clefTypeSpinner.OnValueChanged += UpdateSheetPreview;
        octaveChangeSpinner.OnValueChanged += UpdateSheetPreview;
    }

    /// <summary>
    /// The value passed in is ignored; both spinners are read again.
    /// </summary>
    private void UpdateSheetPreview(int type)
    {
        sheetPreview.Measure.Clef = new Clef(Clef, OctaveChange);
        sheetPreview.UpdatePreviewSheet();
    }
}
