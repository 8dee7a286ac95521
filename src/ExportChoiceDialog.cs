/*
 * Shows one button per export type; a button's index in the array is cast to ExportType, so the
 * array order must follow the enum. Without the NoAds feature, types unavailable on trial are
 * dimmed and show an information dialog instead of exporting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExportChoiceDialog : Dialog
{
    [Header("Export Choice Dialog")]
    [SerializeField] private Button[] exportChoiceButtons;
    private Action<ExportType> onExportOptionClicked;

    public static ExportChoiceDialog Create(
        Action<ExportType> onExportOptionClicked, Action onConfirm = null, Action onCancel = null)
    {
        ExportChoiceDialog dialog = (ExportChoiceDialog)Create("Dialogs/Export Choice Dialog", onConfirm, onCancel);
        dialog.onExportOptionClicked = onExportOptionClicked;
        dialog.Setup();
        return dialog;
    }

    private void Setup()
    {
        for (var i = 0; i < exportChoiceButtons.Length; i++)
        {
            var button = exportChoiceButtons[i];
            var exportType = (ExportType)i;

            // Evaluated once at setup, so a feature gained while the dialog is open does not
            // enable buttons.
            bool isEnabled = Userdata.HasFeature(AppFeatures.NoAds) || IsAvailableOnTrial(exportType);
            
            button.onClick.AddListener(() =>
            {
                if (!isEnabled)
                {
                    InformationDialog.Create(Language.Get("trial-export-unavailable"));
                    return;
                }
                
                onExportOptionClicked(exportType);
                Confirm();
            });

            if (!isEnabled)
            {
                // Dims every graphic under the button's parent that is more than half opaque to
                // alpha 0.5 and leaves fainter ones as they are.
                foreach (var graphic in button.transform.parent.GetComponentsInChildren<Graphic>())
                {
                    if (graphic.color.a > 0.5f)
                    {
                        graphic.SetAlpha(0.5f);
                    }
                }
            }
        }
    }

    private static bool IsAvailableOnTrial(ExportType type)
    {
        // Only the text export and the two audio exports are blocked on trial.
        switch (type)
        {
            default:
                return true;
            case ExportType.Text:
            case ExportType.AudioPlayback:
            case ExportType.AudioMetronome:
                return false;
        }
    }
}
