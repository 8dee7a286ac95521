using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of a file browser line, or one title of its header: what it shows comes from its
/// column type, its size from its layout element.
/// </summary>
public class FileBrowserColumn : MonoBehaviour
{
    [SerializeField] private FileBrowserColumnType columnType;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Image image;

    public FileBrowserColumnType ColumnType => columnType;

    public float Width
    {
        get => layoutElement.preferredWidth;
        set => layoutElement.preferredWidth = value;
    }

    public float Height
    {
        get => layoutElement.preferredHeight;
        set => layoutElement.preferredHeight = value;
    }

    /// <summary>
    /// The image column shows the sprite; every other column shows the text.
    /// </summary>
    public void SetContent(string content, Sprite sprite)
    {
        if (columnType == FileBrowserColumnType.Image)
            image.sprite = sprite;
        else
            text.text = content;
    }
}
