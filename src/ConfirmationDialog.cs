using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A question with a confirm and a cancel button.
/// </summary>
public class ConfirmationDialog : Dialog
{
	[Header("Confirmation Dialog")]
	[SerializeField] private TextMeshProUGUI messageText;
	[SerializeField] private TextMeshProUGUI confirmButtonText;
	[SerializeField] private TextMeshProUGUI cancelButtonText;

	public static event Func<string> GetDefaultConfirmText;
	public static event Func<string> GetDefaultCancelText;

	public static ConfirmationDialog Create(string text, Action onConfirm = null, Action onCancel = null)
	{
		var dialog = (ConfirmationDialog)Dialog.Create("Dialogs/Confirmation Dialog", onConfirm, onCancel);
		if (dialog == null)
		{
			Debug.Log("Confirmation dialog's question: " + text);
			return null;
		}

		dialog.messageText.text = text;
		// With no handler subscribed, ?.Invoke yields null and the label gets null; with several
		// handlers only the last one's result is used.
		dialog.confirmButtonText.text = GetDefaultConfirmText?.Invoke();
		dialog.cancelButtonText.text = GetDefaultCancelText?.Invoke();
		return dialog;
	}
}
