/*
 * Shows one project entry in a list and passes the user's input on to its owner. Setup fills the
 * labels from a ProjectMeta, using "--" for missing values, shows or hides a color tag, and stores
 * two callbacks. Enable and Disable change the alpha of the text and tag, and SetSelected tints
 * the button's graphic. Both pointer handlers call the stored callbacks directly, so Setup must
 * run before any input. A right click, a Command-held click or a long press calls the long-press
 * callback first, and then every handled input calls the click callback. Middle-button input is
 * ignored.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProjectObject : MonoBehaviour, IPointerClickHandler, IPointerLongPressHandler
{
    [SerializeField] public TextMeshProUGUI Title = null;
    [SerializeField] public TextMeshProUGUI Author = null;
    [SerializeField] public TextMeshProUGUI ModificationDate = null;
    [SerializeField] public Image Icon = null;
    [SerializeField] public Image Tag = null;
    [SerializeField] public Button Button = null;

    private Action onLongPress = null;
    private Action onButtonClick = null;

    public void Setup(ProjectMeta projectMeta, Action onLongPress, Action onButtonClick)
    {
        if (Title != null)
            Title.text = string.IsNullOrEmpty(projectMeta.Title) ? "--" : projectMeta.Title;

        if (Author != null)
            Author.text = string.IsNullOrEmpty(projectMeta.Author) ? "--" : projectMeta.Author;

        if (ModificationDate != null)
            ModificationDate.text = projectMeta.ModificationDate == DateTime.MinValue ? "--" : projectMeta.ModificationDate.ToString("yyyy-MM-dd\nHH:mm:ss");

        if (Tag != null)
        {
            // Only null hides the tag; any other string, even an empty one, shows it and tries to
            // parse it as an HTML color.
            if (projectMeta.HexColor == null)
                Tag.enabled = false;
            else
            {
                Tag.enabled = true;
                ColorUtility.TryParseHtmlString(projectMeta.HexColor, out Color color);
                Tag.color = color;
            }
        }

        // Stored for the pointer handlers below, which call them without a null check.
        this.onLongPress = onLongPress;
        this.onButtonClick = onButtonClick;
    }

    public void Disable()
    {
        // Dims the text and tag to 40% opacity to show the entry as unavailable.
        SetAlpha(0.4f);
    }

    public void Enable()
    {
        SetAlpha(1f);
    }

    private void SetAlpha(float alpha)
    {
        if (Title != null)
            Title.SetAlpha(alpha);

        if (Author != null)
            Author.SetAlpha(alpha);

        if (ModificationDate != null)
            ModificationDate.SetAlpha(alpha);

        if (Tag != null)
            Tag.SetAlpha(alpha);
    }

    /// <summary>
    /// Highlighted uses the same orange as Selected, but at 20% opacity.
    /// </summary>
    public void SetSelected(SelectionType type)
    {
        switch (type)
        {
            case SelectionType.Normal:
                Button.targetGraphic.color = Color.white;
                break;
            case SelectionType.Highlighted:
                Button.targetGraphic.color = new Color(1, 0.7f, 0, 0.2f);
                break;
            case SelectionType.Selected:
                Button.targetGraphic.color = new Color(1, 0.7f, 0);
                break;
        }
    }

    public void OnPointerLongPress(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Middle) // Do nothing
            return;

        // Right-button input is left to OnPointerClick, which already treats a right click as a
        // long press.
        if (eventData.button == PointerEventData.InputButton.Right)
            return;

        // Long-press runs first, then the click callback, in the same order as a right click.
        onLongPress();
        onButtonClick();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Middle) // Do nothing
            return;

        // A right click or a click with either Command key held counts as a long press. The click
        // callback below runs in every case except the middle button.
        if (eventData.button == PointerEventData.InputButton.Right)
            onLongPress();
        else if (UnityService.GetKey(KeyCode.LeftCommand) || UnityService.GetKey(KeyCode.RightCommand))
            onLongPress();

        onButtonClick();
    }

    public enum SelectionType { Normal, Highlighted, Selected }
}
