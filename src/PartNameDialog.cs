/*
 * Shows two input fields prefilled with a part's full and abbreviated names. After the user edits
 * them, callers read the current text through PartName and PartAbbreviatedName; the callbacks go
 * to the base Dialog factory.
 */
using System;
using TMPro;
using UnityEngine;

public class PartNameDialog : Dialog
{
    [Header("Part Name Dialog")]
    [SerializeField] private TMP_InputField partNameComplete;
    [SerializeField] private TMP_InputField partNameAbbreviated;

    public string PartName => partNameComplete.text;
    public string PartAbbreviatedName => partNameAbbreviated.text;

    public static PartNameDialog Create(string partNameComplete, string partNameAbbreviated, Action onConfirm = null, Action onCancel = null)
    {
        var dialog = (PartNameDialog)Create("Dialogs/Part Name Dialog", onConfirm, onCancel, canBeClosedOnBackgroundClick: true);
        dialog.partNameComplete.text = partNameComplete;
        dialog.partNameAbbreviated.text = partNameAbbreviated;
        return dialog;
    }
}
