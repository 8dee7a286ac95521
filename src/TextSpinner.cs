using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A dialog showing a string combo spinner widget.
/// </summary>
public class TextSpinner : MonoBehaviour
{
    [SerializeField] private TMP_Text spinnerText;
    [SerializeField] private float startingDelayForFastValueChange = 0.5f;

    public Action<int> OnValueChanged = ( a => { } );

    private IEnumerator fastValueChangeRoutine;
    private int currentIndex;
    private Func<int, int> incrementFunction;
    private Func<int, int> decrementFunction;

    private string[] stringArray;

    public int CurrentIndex
    {
        get => currentIndex;
        set
        {
            // The index is stored unchecked; out-of-range values throw when the text is looked up.
            currentIndex = value;
            spinnerText.text = stringArray[currentIndex];
            OnValueChanged( currentIndex );
        }
    }

    public void Setup( int startValue, string[] stringArray, Func<int, int> incrementFunction = null,
        Func<int, int> decrementFunction = null )
    {
        this.stringArray = stringArray;
        transform.localScale = Vector3.one;
        CurrentIndex = startValue;

        // Step functions fall back to plus or minus one.
        this.incrementFunction = incrementFunction ?? ( value => value + 1 );
        this.decrementFunction = decrementFunction ?? ( value => value - 1 );
    }

    /// <summary>
    /// Event handler for when the mouse button is pressed down over the "+" button.
    /// </summary>
    public void OnPlusButtonDown()
    {
        incrementValue();

        fastValueChangeRoutine = fastValueChange( () => { incrementValue(); } );

        StartCoroutine( fastValueChangeRoutine );
    }

    /// <summary>
    /// Event handler for when the mouse button is released over the "+" button.
    /// </summary>
    public void OnPlusButtonUp()
    {
        stopFastValueChange();
    }

    /// <summary>
    /// Event handler for when the mouse button is pressed down over the "-" button.
    /// </summary>
    public void OnMinusButtonDown()
    {
        decrementValue();

        fastValueChangeRoutine = fastValueChange( () => { decrementValue(); } );

        StartCoroutine( fastValueChangeRoutine );
    }

    /// <summary>
    /// Event handler for when the mouse button is released button over the "-" button.
    /// </summary>
    public void OnMinusButtonUp()
    {
        stopFastValueChange();
    }

    private void stopFastValueChange()
    {
        if ( fastValueChangeRoutine != null )
        {
            StopCoroutine( fastValueChangeRoutine );
            fastValueChangeRoutine = null;
        }
    }

    private IEnumerator fastValueChange( Action changeValue )
    {
        yield return new UnityService.WaitForSeconds( startingDelayForFastValueChange );

        // Runs until the button is released and the coroutine is stopped.
        while ( true )
        {
            changeValue();
            yield return new UnityService.WaitForSeconds( 0.05f );
        }
        // ReSharper disable once IteratorNeverReturns
    }

    private void incrementValue()
    {
        CurrentIndex = getNextStringValue( incrementFunction( CurrentIndex ) );
    }

    private void decrementValue()
    {
        CurrentIndex = getNextStringValue( decrementFunction( CurrentIndex ) );
    }

    private int getNextStringValue( int value )
    {
        if ( value < stringArray.Length && value >= 0 )
        {
            return value;
        }

        int totalStrings = stringArray.Length;
        // Wraps around, so -1 becomes the last entry and the length becomes 0; this works for
        // steps of up to one list length below zero.
        return ( value + totalStrings ) % totalStrings;
    }
}
