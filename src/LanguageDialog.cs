/*
 * Builds a language picker with one view per enabled language, showing its sprite and native name,
 * and separator lines between entries. Each entry's button stores that language in the active user
 * settings and then confirms the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LanguageDialog : Dialog
{
    [Header("Language Dialog")]
    [SerializeField] private GameObject languageViewPrefab;
    [SerializeField] private GameObject languageViewSeparatorLinePrefab;
    [SerializeField] public List<Sprite> LanguageSpritesList;

    public static LanguageDialog Create(Action onConfirm = null, Action onCancel = null)
    {
        var dialog =
            (LanguageDialog) Create("Dialogs/Language Dialog", onConfirm, onCancel, true, 1);
        dialog.setUpDialog();
        return dialog;
    }

    private void setUpDialog()
    {
        var languages = LanguageConfiguration.GetEnabledLanguages();
        foreach (var language in languages)
        {
            var prefab = Instantiate(languageViewPrefab, DialogTransform);
            var languageView = prefab.GetComponent<LanguageView>();

            languageView.Image.sprite = getLanguageSprite(language);
            languageView.Name.text = language.ToNativeName();

            // Compares against the last element so no separator follows the final entry; three
            // languages give two separators.
            if (language != languages.Last())
                Instantiate(languageViewSeparatorLinePrefab, DialogTransform);

            // The foreach variable is captured per iteration, so each button sets its own language
            // before Confirm runs the confirm callbacks.
            languageView.Button.onClick.AddListener(() =>
            {
                UserSettings.Active.Language = language;
                Confirm();
            });
        }
    }

    /// <summary>
    /// The sprite order in the inspector list must be that of the enabled languages.
    /// </summary>
    private Sprite getLanguageSprite(LanguageZone languageType)
    {
        // Uses the language's position in the enabled list, so the third enabled language takes
        // the sprite at index 2.
        return LanguageSpritesList[Array.IndexOf(LanguageConfiguration.GetEnabledLanguages(), languageType)];
    }
}
