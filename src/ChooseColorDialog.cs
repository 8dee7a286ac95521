/*
 * Lets the user pick a note colour from a grid built from NoteColors.Colors, optionally with a
 * leading no-colour cell whose choice is null. Create sets the starting colour and title and
 * starts a coroutine. The coroutine sizes the grid, creates one button cell per choice and, a
 * frame later, places the highlight on the starting colour's cell. Clicking a cell sets NewColor
 * and moves the highlight onto that cell.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChooseColorDialog : Dialog
{
    [Header("Choose Color Dialog")]
    [SerializeField] private GameObject simpleNoteColorPrefab;

    [Space]
    [SerializeField] private RectTransform allNotesColorHighlight;
    [SerializeField] private RectTransform allNotesParent;
    [SerializeField] private TextMeshProUGUI title;

    /// <summary>
    /// Null means no colour; the value stays at the initial colour until a cell is clicked.
    /// </summary>
    public Color? NewColor { get; private set; }

    public static ChooseColorDialog Create(bool useTransparentInitialColor, Color? initialColor, int numberOfGridColumns,
        string title, Action onConfirm = null, Action onCancel = null)
    {
        ChooseColorDialog dialog = (ChooseColorDialog)Create("Dialogs/Choose Color Dialog", onConfirm, onCancel);
        dialog.NewColor = initialColor;
        dialog.title.text = title;
        dialog.StartCoroutine(dialog.CreateGrid(useTransparentInitialColor, initialColor, numberOfGridColumns));
        return dialog;
    }

    private IEnumerator CreateGrid(bool insertNoColor, Color? currentColor, int numberOfGridColumns)
    {
        GridLayoutGroup gridAllNotes = allNotesParent.GetComponent<GridLayoutGroup>();
        VerticalLayoutGroup paddingParent = allNotesParent.parent.GetComponent<VerticalLayoutGroup>();

        gridAllNotes.constraintCount = numberOfGridColumns;
        int allNotesPadding = paddingParent.padding.left + paddingParent.padding.right;
        // Cell width is the parent's width minus its left and right padding; cell height is kept.
        gridAllNotes.cellSize = new Vector2(
            (allNotesParent.parent as RectTransform).rect.width - allNotesPadding, gridAllNotes.cellSize.y);

        CreateAllNoteColors(insertNoColor);
        yield return null;
        // A null starting colour gives -1, which resolves to child 1 with the no-colour cell or
        // child 0 without it; palette index 2 resolves to child 4 or child 3.
        int noteColorIndex = currentColor == null ? -1 : NoteColors.GetColorIndex(currentColor.Value);
        int insertNoColorOffset = insertNoColor ? 2 : 1; // is 2 since there is an empty slot for highlight
        PlaceHighlight(allNotesParent.GetChild(noteColorIndex + insertNoColorOffset));
    }

    private void CreateAllNoteColors(bool insertNoColor)
    {
        int colorOffset = insertNoColor ? 1 : 0;
        // The loop runs once more when the no-colour slot is added, so every palette colour stays
        // in the grid.
        for (int i = 0; i < NoteColors.Colors.Length + colorOffset; ++i)
        {
            GameObject simpleNoteColor = Instantiate(simpleNoteColorPrefab);
            simpleNoteColor.transform.SetParent(allNotesParent, false);
            // Copied on each iteration so each listener keeps its own cell index instead of the
            // loop variable's final value.
            int colorIndex = i;
            simpleNoteColor.GetComponent<Button>().onClick.AddListener(() => OnSimpleNoteColorButtonClick(insertNoColor,
                colorIndex));

            if (insertNoColor && i == 0)
            {
                // make background white when transparent since there is a black outline
                simpleNoteColor.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                simpleNoteColor.transform.GetChild(1).GetComponent<Image>().enabled = true;
            }

            if (!insertNoColor || i != 0)
            {
                // Palette colours shift by one when the no-colour cell comes first, so cell i
                // shows Colors[i - 1].
                simpleNoteColor.transform.GetChild(0).GetComponent<Image>().color =
                    NoteColors.Colors[i - colorOffset];
            }
        }
    }

    private void OnSimpleNoteColorButtonClick(bool insertNoColor, int noteColorIndex)
    {
        // With the no-colour cell, button 0 gives null and button 3 gives Colors[2]; without it,
        // button 3 gives Colors[3].
        NewColor = insertNoColor
            ? (noteColorIndex == 0 ? null : NoteColors.Colors[noteColorIndex - 1])
            : NoteColors.Colors[noteColorIndex];

        PlaceHighlight(allNotesParent.GetChild(noteColorIndex));
    }

    /// <summary>
    /// Moves the single highlight object under the chosen cell and aligns it with that cell's first
    /// child. It is made the cell's first child, so it draws behind the cell's content.
    /// </summary>
    private void PlaceHighlight(Transform noteColorTransform)
    {
        allNotesColorHighlight.SetParent(noteColorTransform, false);
        allNotesColorHighlight.anchoredPosition = (noteColorTransform.GetChild(0) as RectTransform).anchoredPosition;
        allNotesColorHighlight.SetAsFirstSibling();
        allNotesColorHighlight.gameObject.SetActive(true);
    }
}
