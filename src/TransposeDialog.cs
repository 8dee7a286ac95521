/*
 * Dialog that chooses a transposition in semitones from -12 to 12, skipping 0 when stepping, and
 * shows the resulting major and minor key names as the value changes by buttons or typing.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// A dialog to select by how many semitones the score is transposed.
/// </summary>
public class TransposeDialog : Dialog
{
    [Header( "Transpose Dialog" )]
    [SerializeField] private TextMeshProUGUI keySignatureFullName = null;

    private NumberSpinner spinner;

    private int initialSemitone;

    private KeySignature keySignatureMajor;
    private KeySignature keySignatureMinor;

    public int NSemitonesToTranspose => spinner.CurrentNumber;

    public static TransposeDialog Create( KeySignature keySignature, System.Action onConfirm )
    {
        var dialog = (TransposeDialog) Create( "Dialogs/Transpose Dialog", onConfirm, null, true, 1 );

        // Two signatures with fixed modes, reused by AssignKeySignatureNameToText so only their
        // fifths change.
        dialog.keySignatureMajor =
            new KeySignature( keySignature ) { Mode = KeySignatureMode.Major };
        dialog.keySignatureMinor = new KeySignature( keySignature ) { Mode = KeySignatureMode.Minor };
        dialog.initialSemitone = keySignature.FifthsToSemitone();
        // The first label matches the spinner's start value of 1 semitone.
        dialog.AssignKeySignatureNameToText( KeySignature.CalculateKeySignatureFifthsForTranspose( dialog.initialSemitone, 1 ) );

        dialog.SetupSpinner();
        return dialog;
    }

    private void SetupSpinner()
    {
        GameObject spinnerPrefab = Resources.Load<GameObject>( "Dialogs/Widgets/Number Spinner" );

        spinner = Instantiate( spinnerPrefab ).GetComponent<NumberSpinner>();

        // Typed values update the label through this handler, while button steps update it inside
        // the step functions.
        spinner.OnNumberEndEditEnd = ( semitonesToAdd, increment ) =>
            AssignKeySignatureNameToText(
                KeySignature.CalculateKeySignatureFifthsForTranspose( initialSemitone, semitonesToAdd ) );

        spinner.transform.SetParent( DialogTransform );
        spinner.transform.SetSiblingIndex( 2 );

        spinner.Setup( 1,
            -12, 12,
            val =>
            {
                // Steps skip 0: from -1 an increment gives 1; from 12 it gives 13, which
                // NumberSpinner wraps to -12.
                int semitonesToAdd = ( val + 1 == 0 ) ? 1 : ( val + 1 );
                AssignKeySignatureNameToText(
                    KeySignature.CalculateKeySignatureFifthsForTranspose( initialSemitone, semitonesToAdd ) );
                return semitonesToAdd;
            },
            val =>
            {
                // From 1 a decrement gives -1; from -12 it gives -13, which NumberSpinner wraps to
                // 12.
                int semitonesToAdd = ( val - 1 == 0 ) ? -1 : ( val - 1 );
                AssignKeySignatureNameToText(
                    KeySignature.CalculateKeySignatureFifthsForTranspose( initialSemitone, semitonesToAdd ) );
                return semitonesToAdd;
            } );
    }

    private void AssignKeySignatureNameToText( int finalFifth )
    {
        keySignatureMajor.Fifths = finalFifth;
        keySignatureMinor.Fifths = finalFifth;
        // The label reads as the major name, a slash, then the minor name for the same fifths.
        keySignatureFullName.text = keySignatureMajor.ToLocalizedKeySignatureName() + " / " +
                                    keySignatureMinor.ToLocalizedKeySignatureName();
    }
}
