/*
 * Edits a score's title, author and tag colour in one dialog. Callers read the results through
 * ScoreTitleNewText, ScoreAuthorNewText and HexColor. Create fills the fields and picks the tag
 * picture from the incoming colour string, then wires the tag button to open a colour picker whose
 * confirmed colour replaces the tag.
 */
using System;
using DG.Tweening;
using TMPro.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScoreInfoDialog : Dialog
{
    [Header("Score Info Dialog")]

    [SerializeField] private Button changeTagButton;
    [SerializeField] private Image tagImage;
    [SerializeField] private Image crossImage;
    [SerializeField] private Sprite multipleTagsSprite;
    [SerializeField] private Sprite singleTagSprite;
    [SerializeField] private TMP_InputField scoreNameNew;
    [SerializeField] private TMP_InputField authorNameNew;

    public string ScoreTitleNewText => scoreNameNew.text;
    public string ScoreAuthorNewText => authorNameNew.text;

    /// <summary>
    /// The cross image being enabled means no colour. Setting null shows the cross and draws the
    /// tag white; setting a colour hides the cross and tints the tag.
    /// </summary>
    private Color? tagImageColor
    {
        get => crossImage.enabled ? null : tagImage.color;
        set
        {
            if (value != null)
            {
                if (crossImage.enabled)
                {
                    crossImage.enabled = false;
                }

                tagImage.color = value.Value;
            }
            else
            {
                crossImage.enabled = true;
                tagImage.color = Color.white;
            }
        }
    }
    
    /// <summary>
    /// Returns "#RRGGBB" without alpha from the tag image, or null when no colour is set. After
    /// Create with an empty string it stays null until the user confirms a colour.
    /// </summary>
    public string HexColor
    {
        get
        {
            if (tagImageColor != null)
            {
                return "#" + ColorUtility.ToHtmlStringRGB(tagImage.color);
            }

            return null;
        }
    }

    public static ScoreInfoDialog Create(string scoreName, string author, string currentHexColor, Action onConfirm = null, Action onCancel = null)
    {
        var dialog = (ScoreInfoDialog)Create("Dialogs/Score Info Dialog", onConfirm, onCancel, canBeClosedOnBackgroundClick: true);

        dialog.scoreNameNew.text = scoreName;
        dialog.authorNameNew.text = author;

        const int numberOfGridColumns = 7;

        // An empty string shows the multiple-tags picture with no colour, and null shows the plain
        // no-colour cross. Only a non-empty string is parsed as a colour.
        if (currentHexColor == "")
        {
            dialog.tagImage.sprite = dialog.multipleTagsSprite;
            dialog.tagImageColor = null;
        }
        else if (currentHexColor == null)
        {
            dialog.tagImageColor = null;
        }
        else
        {
            ColorUtility.TryParseHtmlString(currentHexColor, out var color);
            dialog.tagImageColor = color;
        }
        
        // Declared outside the listener so that onConfirm can read NewColor from the picker that
        // Create returns. Each button click replaces it with a new picker.
        ChooseColorDialog chooseColorDialog = null;
        dialog.changeTagButton.onClick.AddListener(() =>
        {
            chooseColorDialog = ChooseColorDialog.Create(
                useTransparentInitialColor: true,
                initialColor: dialog.tagImageColor,
                numberOfGridColumns: numberOfGridColumns,
                title: Language.Get("title-select-color-for-tag"),
                onConfirm: () =>
                {
                    dialog.tagImageColor = chooseColorDialog.NewColor;
                    // A confirmed colour also switches back to the single-tag picture, which ends
                    // the multiple-tags display set for an empty incoming colour.
                    dialog.tagImage.sprite = dialog.singleTagSprite;
                });
        });

        return dialog;
    }
}
