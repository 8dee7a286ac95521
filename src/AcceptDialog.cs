using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text to accept (with a link to read it in full) before the confirm button may be used.
/// </summary>
public class AcceptDialog : Dialog
{
	[Header("Accept Dialog")]
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private TextMeshProUGUI acceptText;
	[SerializeField] private Button linkButton;
	[SerializeField] private Button confirmButton;

	private string url;

	public Button ConfirmButton => confirmButton;

	public static Dialog Create(string resourcePath, string title, string acceptMessage, string url, Action onConfirm)
	{
		var dialog = (AcceptDialog)Create(resourcePath, onConfirm);
		if (dialog == null)
			return null;

		dialog.titleText.text = title;
		dialog.acceptText.text = acceptMessage;
		dialog.url = url;
		return dialog;
	}

	protected virtual void Awake()
	{
		linkButton.onClick.AddListener(() => Application.OpenURL(url));
		confirmButton.onClick.AddListener(Confirm);
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	// The confirm button takes clicks only while the text is accepted.
	protected virtual void OnToggleValueChanged(bool value)
	{
		confirmButton.interactable = value;
	}
}
