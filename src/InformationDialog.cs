using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A message with one confirm button (or a loading sign while the app waits for something).
/// </summary>
public class InformationDialog : Dialog
{
	[Header("Information Dialog")]
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private TextMeshProUGUI messageText;
	[SerializeField] private TextMeshProUGUI confirmButtonText;
	[SerializeField] private GameObject confirmButton;
	[SerializeField] private GameObject loadingIndicator;

	public static event Func<string> GetDefaultConfirmText;

	/// <summary>
	/// Where the dialog can't be shown, the message goes to the log instead.
	/// </summary>
	public static InformationDialog Create(string message, string title = null, Action onConfirm = null, Action onCancel = null, bool showGlobalError = true, bool showLoading = false)
	{
		var dialog = (InformationDialog)Create("Dialogs/Information Dialog", onConfirm, onCancel);
		if (dialog == null)
		{
			Debug.Log("Information dialog's message: " + message);
			return null;
		}

		dialog.titleText.gameObject.SetActive(title != null);
		dialog.titleText.text = title;
		dialog.messageText.text = message;
		dialog.confirmButtonText.text = GetDefaultConfirmText?.Invoke();
		dialog.confirmButton.SetActive(!showLoading);
		dialog.loadingIndicator.SetActive(showLoading);
		return dialog;
	}
}
