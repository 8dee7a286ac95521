using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with two answers. Either answer confirms the dialog and tells the caller which one
/// was chosen (true for the first); a cancel (the background or the close button) calls onCancel.
/// </summary>
public class ChoiceDialog : Dialog
{
	[Header("Choice Dialog")]
	[SerializeField] private TextMeshProUGUI messageText;
	[SerializeField] private Button firstChoiceButton;
	[SerializeField] private Button secondChoiceButton;
	[SerializeField] private TextMeshProUGUI firstChoiceText;
	[SerializeField] private TextMeshProUGUI secondChoiceText;

	private bool isFirstChoice;

	/// <summary>
	/// Where the dialog can't be shown, the question goes to the log instead.
	/// </summary>
	public static ChoiceDialog Create(string text, string firstChoice, string secondChoice, Action<bool> onChoice, Action onCancel = null)
	{
		ChoiceDialog dialog = null;
		dialog = (ChoiceDialog)Create("Dialogs/Choice Dialog", () => onChoice(dialog.isFirstChoice), onCancel);
		if (dialog == null)
		{
			Debug.Log("Choice dialog's question: " + text);
			return null;
		}

		dialog.messageText.text = text;
		dialog.firstChoiceText.text = firstChoice;
		dialog.secondChoiceText.text = secondChoice;
		return dialog;
	}

	protected override void Start()
	{
		base.Start();
		firstChoiceButton.onClick.AddListener(() => Choose(true));
		secondChoiceButton.onClick.AddListener(() => Choose(false));
	}

	private void Choose(bool first)
	{
		isFirstChoice = first;
		Confirm();
	}
}
