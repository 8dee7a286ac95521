/*
 * Create stores the three callbacks and chooses which optional buttons show, and Start wires the
 * buttons and clears the status label. A subclass supplies the checker and the look shown while
 * connecting. Confirming awaits the check, then either closes or writes the failure message in
 * red.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Takes a licence ID and key and has LicenseChecker check them online; a licence that the server
/// confirms calls onSuccess and closes the dialog, any other answer shows its message.
/// </summary>
public abstract class InsertLicenseDialogBase : Dialog
{
	[Header("Insert License Dialog Base")]
	[SerializeField] private TMP_InputField idInputField;
	[SerializeField] private TMP_InputField keyInputField;
	[SerializeField] private Button confirmButton;
	[SerializeField] private Button backButton;
	[SerializeField] private Button exitButton;
	[SerializeField] protected TextMeshProUGUI StatusLabel;

	private Action<LicenseCheckResponse> onSuccess;
	private Action onBack;
	private Action onExit;
	/// <summary>
	/// Stays true for the whole awaited check, so repeated confirm clicks during it start no second
	/// check.
	/// </summary>
	private bool isChecking;

	protected abstract ILicenseChecker LicenseChecker { get; }

	public static InsertLicenseDialogBase Create(Action<LicenseCheckResponse> onSuccess, Action onBack = null, Action onExit = null, bool allowBack = true, bool allowExit = false)
	{
		var dialog = (InsertLicenseDialogBase)Create("Dialogs/Insert License Dialog", depth: 2);
		if (dialog == null)
			return null;

		dialog.onSuccess = onSuccess;
		dialog.onBack = onBack;
		dialog.onExit = onExit;
		dialog.backButton.gameObject.SetActive(allowBack);
		// The exit button never shows on mobile platforms, whatever allowExit says.
		dialog.exitButton.gameObject.SetActive(allowExit && !Application.isMobilePlatform);
		return dialog;
	}

	protected override void Start()
	{
		base.Start();
		confirmButton.onClick.AddListener(OnConfirmButtonClick);
		backButton.onClick.AddListener(OnBackButtonClick);
		exitButton.onClick.AddListener(OnExitButtonClick);
		StatusLabel.text = "";
	}

	protected abstract void SetConnectingVisuals();

	private async void OnConfirmButtonClick()
	{
		if (!IsInteractive || isChecking)
			return;
		isChecking = true;
		SetConnectingVisuals();
		// Spaces around both typed values are trimmed before they are sent.
		LicenseCheckResponse response = await LicenseChecker.Check(idInputField.text.Trim(), keyInputField.text.Trim());
		// Cleared before the result is handled, so after a failure the user can correct the fields
		// and confirm again.
		isChecking = false;
		if (response.Success)
		{
			onSuccess?.Invoke(response);
			// Closes without the sound effect once the success callback has run.
			Close(false);
			return;
		}
		StatusLabel.color = Color.red;
		StatusLabel.text = response.Message;
	}

	protected virtual void OnBackButtonClick()
	{
		if (!IsInteractive)
			return;
		onBack?.Invoke();
		Close(false);
	}

	protected virtual void OnExitButtonClick()
	{
		if (!IsInteractive)
			return;
		onExit?.Invoke();
		Close(false);
	}
}
