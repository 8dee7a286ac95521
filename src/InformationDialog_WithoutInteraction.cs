using TMPro;
using UnityEngine;

/// <summary>
/// A message with no buttons, shown while the app works (importing, exporting); the caller does
/// its work once the dialog has opened (OnEndOpenAnimation) and closes it when done.
/// </summary>
public class InformationDialog_WithoutInteraction : Dialog
{
	[Header("Information Dialog Without Interaction")]
	[SerializeField] private TextMeshProUGUI messageText;

	/// <summary>
	/// Where the dialog can't be shown, the message goes to the log instead.
	/// </summary>
	public static InformationDialog_WithoutInteraction Create(string message)
	{
		var dialog = (InformationDialog_WithoutInteraction)Dialog.Create("Dialogs/Information Dialog Without Interaction");
		if (dialog == null)
		{
			Debug.Log("Information dialog's message: " + message);
			return null;
		}

		dialog.messageText.text = message;
		return dialog;
	}
}
