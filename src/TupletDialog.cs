using UnityEngine;

/// <summary>
/// A dialog showing string combo list to select tuplet types for notes.
/// </summary>
public class TupletDialog : Dialog
{
    private TextSpinner spinner;
    private int initialValue;

    /// <summary>
    /// The spinner index is shifted by the first offered tuplet value to recover the enum value.
    /// </summary>
    public TupletType Tuplet => (TupletType) ( spinner.CurrentIndex + initialValue );

    public static TupletDialog Create( System.Action onConfirm )
    {
        var dialog = (TupletDialog) Create( "Dialogs/Tuplet Dialog", onConfirm, null, true, 1 );
        dialog.SetupSpinner();
        return dialog;
    }

    private void SetupSpinner()
    {
        int tupletTypeLenth = System.Enum.GetValues( typeof( TupletType ) ).Length;
        initialValue = (int) TupletType.Duplet;
        // Values below Duplet (Unknown, None) are left out; the size assumes Duplet sits at enum
        // index 2, or the array will not match the loop.
        var stringList = new string[tupletTypeLenth - 2];

        for ( int i = initialValue; i < tupletTypeLenth; i++ )
        {
            stringList[i - initialValue] = ( (TupletType) i ).ToLocalizedName();
        }

        GameObject spinnerPrefab = Resources.Load<GameObject>( "Dialogs/Widgets/Text Spinner" );
        spinner = Instantiate( spinnerPrefab ).GetComponent<TextSpinner>();
        spinner.transform.SetParent( DialogTransform );
        spinner.transform.SetSiblingIndex( 2 );
        // Index 1 opens on the second offered entry, Triplet.
        spinner.Setup( 1, stringList );
    }
}
