/*
 * Dialog showing app tips from one of two prefabs chosen by TipsType, with images switched per
 * platform and an optional don't-show-again toggle whose state is reported back once the confirm
 * animation has ended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog with tips about the app.
/// </summary>
public class TipsDialog : Dialog
{
    public enum TipsType
    {
        WelcomeTips,
        ComposerTips
    }

    [Header( "Tips Dialog" )]
    [SerializeField] private AwesomeToggle dontShowAgainToggle = null;

    [SerializeField] private LocalizedText dontShowAgainText = null;
    [SerializeField] private Image[] mobileImages = null;
    [SerializeField] private Image[] standaloneImages = null;

    private Action<bool> dontShowAgain;

    public TipsType Type { get; private set; }

    protected override void Start()
    {
        // Platform images are switched before base.Start runs.
        EnableObjectsForPlatform();
        base.Start();
    }

    public static TipsDialog Create( TipsType tipsType, Action onConfirm, Action<bool> dontShowAgain )
    {
        string preferenceName = tipsType == TipsType.WelcomeTips ? "Dialogs/Starting Tips Dialog - Welcome" : "Dialogs/Starting Tips Dialog - Composer";
        var dialog = (TipsDialog) Create( preferenceName, onConfirm, null, true, 1 );
        dialog.Type = tipsType;
        // With no callback the toggle and its label are hidden, since nothing would read their
        // state.
        dialog.dontShowAgainToggle.gameObject.SetActive( dontShowAgain != null );
        dialog.dontShowAgainText.gameObject.SetActive( dontShowAgain != null );
        dialog.dontShowAgain = dontShowAgain;

        // The toggle state is read only after the confirm end animation, through OnConfirmDialog.
        dialog.OnEndAnimationAfterConfirm += dialog.OnConfirmDialog;

        return dialog;
    }

    private void OnConfirmDialog()
    {
        dontShowAgain?.Invoke( dontShowAgainToggle.isOn );
    }

    private void EnableObjectsForPlatform()
    {
        // Mobile builds show the mobile images; every other platform shows the standalone ones.
        bool isRunningOnMobile = Application.isMobilePlatform;
        ComponentListSetActive( mobileImages, isRunningOnMobile );
        ComponentListSetActive( standaloneImages, !isRunningOnMobile );
    }

    /// <summary>
    /// Image arrays are accepted here as IList&lt;Component&gt; through array covariance.
    /// </summary>
    private static void ComponentListSetActive( IList<Component> components, bool active )
    {
        foreach ( Component component in components )
        {
            component.gameObject.SetActive( active );
        }
    }
}
