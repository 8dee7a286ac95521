/*
 * Dialog that lets the user pick a tempo in beats per minute with a number spinner created at
 * runtime from a prefab.
 */
using UnityEngine;

/// <summary>
/// A dialog showing a integer number spinner widget.
/// </summary>
public class TempoDialog : Dialog
{
    private NumberSpinner tempoSpinner;

    public int Bpm => tempoSpinner.CurrentNumber;

    public static TempoDialog Create( System.Action onConfirm, float tempoStartValue )
    {
        var dialog = (TempoDialog) Create( "Dialogs/Tempo Dialog", onConfirm, null, true, 1 );
        // The float tempo is truncated by the cast, so 120.7 starts the spinner at 120.
        dialog.SetupSpinner( (int) tempoStartValue );
        return dialog;
    }

    private void SetupSpinner( int startValue )
    {
        GameObject spinnerPrefab = Resources.Load<GameObject>( "Dialogs/Widgets/Number Spinner" );

        tempoSpinner = Instantiate( spinnerPrefab ).GetComponent<NumberSpinner>();
        tempoSpinner.transform.SetParent( DialogTransform );
        // Sibling index 2 sets where the spinner sits among the dialog's children.
        tempoSpinner.transform.SetSiblingIndex( 2 );

        SheetConfigSpinners.ConfigTempoSpinner( tempoSpinner, startValue );
    }
}
