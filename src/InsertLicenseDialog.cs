/*
 * Asks the user for a license key, checking it through a LicenseChecker that this dialog creates.
 * It keeps the status label's color from Start so the "connecting" state can show it again.
 * Exiting the app first asks the user to confirm.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InsertLicenseDialog : InsertLicenseDialogBase
{

    private LicenseChecker licenseChecker = new LicenseChecker();
    /// <summary>
    /// Gives the base dialog the LicenseChecker created for this dialog instance.
    /// </summary>
    protected override ILicenseChecker LicenseChecker => licenseChecker;

    private Color statusTextColor;

    // Methods

    protected override void Start()
    {
        base.Start();
        // Runs after base.Start so the saved color is the label's color once base setup is done.
        statusTextColor = StatusLabel.color;
    }

    protected override void OnExitButtonClick()
    {
        if (!IsInteractive)
            return;

        ConfirmationDialog dialog = ConfirmationDialog
            .Create(string.Format(Language.Get("question-really-quit"), Language.Get("app-name")));
        // Runs only on confirmation, after the closing animation; base cleanup is subscribed
        // first, so it runs before the app exits.
        dialog.OnEndAnimationAfterConfirm += base.OnExitButtonClick;
        dialog.OnEndAnimationAfterConfirm += UnityUtils.ExitApplication;
    }

    protected override void SetConnectingVisuals()
    {
        StatusLabel.color = statusTextColor;
        StatusLabel.text = $"{Language.Get("key-checker/connecting")}";
    }
}
