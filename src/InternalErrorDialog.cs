/*
 * Builds an error dialog through the base Dialog factory and fills its title, question and log
 * text. The confirm and cancel callbacks go straight to that factory, and a click on the
 * background can close the dialog.
 */
using System;
using TMPro;
using UnityEngine;

public class InternalErrorDialog : Dialog
{
    [Header("Internal Error Dialog")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI questionText;
    [SerializeField] private TextMeshProUGUI errorLogText;
    [SerializeField] private TextMeshProUGUI confirmLabel;
    [SerializeField] private TextMeshProUGUI cancelLabel;


    public static InternalErrorDialog Create(string titleText, string questionText, string logText,
        Action onConfirm = null, Action onCancel = null, string confirmText = null, string cancelText = null)
    {
        var dialog = (InternalErrorDialog)Create("Dialogs/Internal Error Dialog", onConfirm, onCancel,
            canBeClosedOnBackgroundClick: true);
        dialog.titleText.text = titleText;
        dialog.questionText.text = questionText;
        dialog.errorLogText.text = logText;
        // If no label text is given, the buttons fall back to the localized "yes" and "no"
        // strings, so a plain call reads as a yes/no question.
        dialog.confirmLabel.text = confirmText ?? Language.Get("yes");
        dialog.cancelLabel.text = cancelText ?? Language.Get("no");
        return dialog;
    }
}
