/*
 * Dialog that picks a time signature with two number spinners built from the same prefab, one for
 * the upper and one for the lower number; their bounds and steps are set together once both exist.
 */
using UnityEngine;

/// <summary>
/// A dialog showing a integer number spinner widget.
/// </summary>
public class TimeSignatureDialog : Dialog
{
    private NumberSpinner upperSpinner;
    private NumberSpinner lowerSpinner;

    public int UpperNumber => upperSpinner.CurrentNumber;
    public int LowerNumber => lowerSpinner.CurrentNumber;

    public static TimeSignatureDialog Create( System.Action onConfirm, int upperStartValue, int lowerStartValue )
    {
        var dialog = (TimeSignatureDialog) Create( "Dialogs/Time Signature Dialog", onConfirm, null, true, 1 );
        dialog.SetupSpinner( upperStartValue, lowerStartValue );
        return dialog;
    }

    private void SetupSpinner( int upperStartValue, int lowerStartValue )
    {
        GameObject spinnerPrefab = Resources.Load<GameObject>( "Dialogs/Widgets/Number Spinner" );

        upperSpinner = Instantiate( spinnerPrefab ).GetComponent<NumberSpinner>();
        upperSpinner.transform.SetParent( DialogTransform );
        upperSpinner.transform.SetSiblingIndex( 2 );

        lowerSpinner = Instantiate( spinnerPrefab ).GetComponent<NumberSpinner>();
        lowerSpinner.transform.SetParent( DialogTransform );
        // Sibling index 4 places the lower spinner two slots after the upper one at index 2.
        lowerSpinner.transform.SetSiblingIndex( 4 );

        SheetConfigSpinners.ConfigTimeSignatureSpinners( upperSpinner, lowerSpinner, upperStartValue, lowerStartValue );
    }
}
