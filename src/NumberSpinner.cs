/*
 * Integer spinner widget: a text field plus minus/plus or left/right buttons that step a value
 * through caller-supplied increment and decrement functions, wrapping between the bounds. Setup
 * must run first, since it stores the bounds, step functions and optional filter and formatter
 * that the CurrentNumber setter, the button handlers and the text refresh all read. Holding a
 * button steps once, then after a delay keeps stepping from a coroutine until the button is
 * released or the stop check is met.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog showing a integer number spinner widget.
/// </summary>
public class NumberSpinner : MonoBehaviour
{
    [SerializeField] private TMP_InputField numberInputText;
    [SerializeField] private float startingDelayForFastValueChange = 0.5f;
    [SerializeField] private GameObject minusButton;
    [SerializeField] private GameObject plusButton;
    [SerializeField] private GameObject leftButton;
    [SerializeField] private GameObject rightButton;

    /// <summary>
    /// Both callbacks default to no-op lambdas so they can be invoked without a null check.
    /// </summary>
    public Action<int> OnValueChanged = ( a => { } );
    public Action<int, int> OnNumberEndEditEnd = ( a, b ) => { };

    private IEnumerator fastValueChangeRoutine;

    private Func<int, int> incrementFunction;
    private Func<int, int> decrementFunction;
    private Func<int, int> filterValueFunction;
    private Func<int, string> numberToStringFunction;

    private int currentNumber = 0;

    /// <summary>
    /// Bounds stay at 1..12 until Setup replaces them.
    /// </summary>
    private int minValue = 1;
    private int maxValue = 12;

    public int CurrentNumber
    {
        get => currentNumber;
        set
        {
            // Clamping happens before the filter, so the filter only sees in-range values and its
            // result is stored as returned; the text refresh and OnValueChanged follow every
            // assignment, even when the value is unchanged.
            value = Mathf.Clamp( value, minValue, maxValue );
            currentNumber = ( filterValueFunction != null ) ? filterValueFunction( value ) : value;
            SetNumberInputText();
            OnValueChanged( currentNumber );
        }
    }

    public void Setup( int startValue, int minValue, int maxValue, Func<int, int> incrementFunction,
        Func<int, int> decrementFunction, Func<int, int> filterValueFunction = null,
        Func<int, string> numberToStringFunction = null, bool useArrowsButtons = false )
    {
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.incrementFunction = incrementFunction;
        this.decrementFunction = decrementFunction;
        this.filterValueFunction = filterValueFunction;
        this.numberToStringFunction = numberToStringFunction;
        // Assigned after the bounds and functions so the start value is clamped and filtered with
        // the new settings; this also fires OnValueChanged.
        CurrentNumber = startValue;
        transform.localScale = Vector3.one;

        minusButton.SetActive( !useArrowsButtons );
        plusButton.SetActive( !useArrowsButtons );
        leftButton.SetActive( useArrowsButtons );
        rightButton.SetActive( useArrowsButtons );

        // A formatted string need not be numeric, so the field becomes a read-only display and the
        // value changes only through the buttons.
        if ( numberToStringFunction != null )
        {
            numberInputText.contentType = TMP_InputField.ContentType.Standard;
            numberInputText.readOnly = true;
            numberInputText.transition = Selectable.Transition.None;
            numberInputText.interactable = false;
        }
    }

    /// <summary>
    /// Handler for when the text input is manipulated.
    /// </summary>
    /// <param name="text">The text.</param>
    public void OnNumberEndEdit( string text )
    {
        if ( float.TryParse( text, out float editedNumber ) )
        {
            // The cast truncates toward zero, so "7.9" becomes 7 and "-2.5" becomes -2 before
            // clamping.
            int lowerEditedNumber = (int) editedNumber;
            CurrentNumber = lowerEditedNumber;
        }
        else
        {
            // Unparsable text is replaced by the current value.
            SetNumberInputText();
        }

        OnNumberEndEditEnd( CurrentNumber, 0 ); // no increment or decrement are given.
    }

    /// <summary>
    /// Event handler for when the mouse button is pressed down over the "+" button.
    /// </summary>
    public void OnPlusButtonDown()
    {
        IncrementValue();

        // The stop check compares against maxValue, so fast repeat halts on reaching the upper
        // bound.
        fastValueChangeRoutine = FastValueChange( () => { IncrementValue(); },
            () => { return currentNumber == maxValue; } );

        StartCoroutine( fastValueChangeRoutine );
    }

    /// <summary>
    /// Event handler for when the mouse button is released over the "+" button.
    /// </summary>
    public void OnPlusButtonUp()
    {
        StopFastValueChange();
    }

    /// <summary>
    /// Event handler for when the mouse button is pressed down over the "-" button.
    /// </summary>
    public void OnMinusButtonDown()
    {
        DecrementValue();

        fastValueChangeRoutine = FastValueChange( () => { DecrementValue(); },
            () => { return currentNumber == minValue; } );

        StartCoroutine( fastValueChangeRoutine );
    }

    /// <summary>
    /// Event handler for when the mouse button is released button over the "-" button.
    /// </summary>
    public void OnMinusButtonUp()
    {
        StopFastValueChange();
    }

    private void StopFastValueChange()
    {
        // The field is cleared both here and when the coroutine ends by itself, so a release after
        // that has nothing to stop.
        if ( fastValueChangeRoutine != null )
        {
            StopCoroutine( fastValueChangeRoutine );
            fastValueChangeRoutine = null;
        }
    }

    private IEnumerator FastValueChange( Action changeValue, Func<bool> shouldStop )
    {
        yield return new UnityService.WaitForSeconds( startingDelayForFastValueChange );

        while ( !shouldStop() )
        {
            changeValue();
            yield return new UnityService.WaitForSeconds( 0.05f );
        }

        fastValueChangeRoutine = null;
    }

    private void IncrementValue()
    {
        int lastValue = CurrentNumber;
        int number = incrementFunction( CurrentNumber );
        if ( number > maxValue )
        {
            // A step past maxValue lands on maxValue first and wraps to minValue only when already
            // there; with 1..12 and a step of +5, 10 goes to 12, then 12 goes to 1.
            number = lastValue < maxValue ? maxValue : minValue;
        }

        CurrentNumber = number;
    }

    private void DecrementValue()
    {
        int lastValue = CurrentNumber;
        int number = decrementFunction( CurrentNumber );
        if ( number < minValue )
        {
            // Mirror of the increment: undershooting stops at minValue, and only a step taken from
            // minValue wraps to maxValue.
            number = lastValue > minValue ? minValue : maxValue;
        }

        CurrentNumber = number;
    }

    /// <summary>
    /// Converts the current value to a string and assigns it to the InputText.text .
    /// </summary>
    private void SetNumberInputText()
    {
        numberInputText.text = numberToStringFunction == null
            ? currentNumber.ToString()
            : numberToStringFunction( currentNumber );
    }
}
