/*
 * Turns keyboard input into file browser dialog actions. Configured key combos press the back,
 * forward, up and cancel buttons by sending each a submit event, the confirm combo opens the
 * selected entry, and the up and down arrows move the line selection with press-and-hold repeat.
 * Register must be called with an input context before any of this takes effect. Selecting or
 * deselecting the path or file name field toggles a shared flag. While a field is selected, the
 * confirm, cancel and arrow handlers do nothing and report the key as unhandled, so typing and
 * caret movement stay with the field.
 */
using Cyrolia;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class FileBrowserDialogInputManager : MonoBehaviour, IInputMapper
{
    [Header("References")]
    [SerializeField] private FileBrowserDialog dialog;
    [SerializeField] private TMP_InputField pathInputField;
    [SerializeField] private TMP_InputField fileNameInputField;

    [Header("Key Combo Mappings")]
    [SerializeField] private KeyComboMapping backButtonMapping;
    [SerializeField] private KeyComboMapping forwardButtonMapping;
    [SerializeField] private KeyComboMapping upButtonMapping;
    [SerializeField] private KeyComboMapping confirmButtonMapping;
    [SerializeField] private KeyComboMapping cancelButtonMapping;

    /// <summary>
    /// One event object, created when the component is built, is reused for every simulated submit.
    /// </summary>
    private readonly PointerEventData eventData = new PointerEventData(EventSystem.current);

    private int focusDepth;

    private float startKeyHoldTime;
    private float lastKeyHoldTriggerTime;

    /// <summary>
    /// Set by either input field's select event and cleared by its deselect event; the callbacks
    /// below check it before acting.
    /// </summary>
    private bool isInputFieldSelected;

    /// <summary>
    /// Seconds a held arrow must wait after its initial press before repeats begin.
    /// </summary>
    private const float keyHoldDelay = 0.5f;
    /// <summary>
    /// Minimum seconds between two repeats, so repeats come at most about forty times a second.
    /// </summary>
    private const float keyHoldTriggerFrequency = 0.025f;

    /// <summary>
    /// Both input fields share the same pair of handlers, so selecting either one sets the flag.
    /// </summary>
    private void Awake()
    {
        pathInputField.onSelect.AddListener(OnSelectInputField);
        pathInputField.onDeselect.AddListener(OnDeselectInputField);

        fileNameInputField.onSelect.AddListener(OnSelectInputField);
        fileNameInputField.onDeselect.AddListener(OnDeselectInputField);
    }

    /// <summary>
    /// Removes exactly the listeners added in Awake, so a destroyed component no longer receives
    /// field events.
    /// </summary>
    private void OnDestroy()
    {
        pathInputField.onSelect.RemoveListener(OnSelectInputField);
        pathInputField.onDeselect.RemoveListener(OnDeselectInputField);

        fileNameInputField.onSelect.RemoveListener(OnSelectInputField);
        fileNameInputField.onDeselect.RemoveListener(OnDeselectInputField);
    }

    public void Register(IInputContext context)
    {
        // These three button combos are not gated by the input field flag, and they always report
        // the key as handled.
        context.AddKeySetListener(backButtonMapping.GetKeySets( ), KeyState.Down, (a, b) => { ExecuteClick(backButtonMapping.gameObject); return true; });
        context.AddKeySetListener(forwardButtonMapping.GetKeySets(), KeyState.Down, (a, b) => { ExecuteClick(forwardButtonMapping.gameObject); return true; });
        context.AddKeySetListener(upButtonMapping.GetKeySets(), KeyState.Down, (a, b) => { ExecuteClick(upButtonMapping.gameObject); return true; });

        context.AddKeySetListener(confirmButtonMapping.GetKeySets(), KeyState.Down, ConfirmCallback);
        context.AddKeySetListener(cancelButtonMapping.GetKeySets(), KeyState.Down, CancelCallback);

        // Each arrow is registered for both the press and the held state, because the repeat
        // timing needs the press to reset its clocks.
        context.AddKeyListener(KeyCode.UpArrow, KeyState.Down, GeneralCallback);
        context.AddKeyListener(KeyCode.UpArrow, KeyState.Held, GeneralCallback);
        context.AddKeyListener(KeyCode.DownArrow, KeyState.Down, GeneralCallback);
        context.AddKeyListener(KeyCode.DownArrow, KeyState.Held, GeneralCallback);
    }

    /// <summary>
    /// Returns true only when it moved the selection, which leaves the key unhandled while an input
    /// field has focus.
    /// </summary>
    private bool GeneralCallback(KeyCode key, KeyState state)
    {
        if (isInputFieldSelected == false)
        {
            if (key == KeyCode.UpArrow && state == KeyState.Down)
            {
                // A fresh press restarts both clocks, so the repeat delay counts from this press
                // and not from an earlier hold.
                startKeyHoldTime = Time.time;
                lastKeyHoldTriggerTime = Time.time;

                dialog.SelectPreviousLine( true );

                return true;
            }

            if (key == KeyCode.DownArrow && state == KeyState.Down)
            {
                startKeyHoldTime = Time.time;
                lastKeyHoldTriggerTime = Time.time;

                dialog.SelectNextLine( true );

                return true;
            }

            // Repeat timing example: a press at t=0 does nothing on held frames until t exceeds
            // 0.5. The first repeat fires then, say at t=0.51, and the next fires once t exceeds
            // 0.535. A press passes true to the dialog and a repeat passes false.
            if (key == KeyCode.UpArrow && state == KeyState.Held && Time.time - startKeyHoldTime > keyHoldDelay && Time.time - lastKeyHoldTriggerTime > keyHoldTriggerFrequency)
            {
                lastKeyHoldTriggerTime = Time.time;

                dialog.SelectPreviousLine( false );

                return true;
            }

            if (key == KeyCode.DownArrow && state == KeyState.Held && Time.time - startKeyHoldTime > keyHoldDelay && Time.time - lastKeyHoldTriggerTime > keyHoldTriggerFrequency)
            {
                lastKeyHoldTriggerTime = Time.time;

                dialog.SelectNextLine( false );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the selected entry only when no input field is focused; otherwise it returns false so
    /// the field keeps the key.
    /// </summary>
    private bool ConfirmCallback(List<KeySet> keys, KeyState state)
    {
        if (isInputFieldSelected == false)
        {
            dialog.OpenSelected( );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Presses the cancel button through the same submit path as the other buttons, gated by the
    /// input field flag.
    /// </summary>
    private bool CancelCallback(List<KeySet> keys, KeyState state)
    {
        if (isInputFieldSelected == false)
        {
            ExecuteClick( cancelButtonMapping.gameObject );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends a submit event rather than a pointer click, so any ISubmitHandler on the object, such
    /// as a UI button, responds as though it were activated.
    /// </summary>
    private void ExecuteClick(GameObject gameObj)
    {
        ExecuteEvents.Execute<ISubmitHandler>( gameObj, eventData, ExecuteEvents.submitHandler );
    }

    private void OnSelectInputField(string s)
    {
        isInputFieldSelected = true;
    }

    private void OnDeselectInputField(string s)
    {
        isInputFieldSelected = false;
    }
}
