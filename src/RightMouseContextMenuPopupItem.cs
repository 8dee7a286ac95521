/*
 * A single row of the popup menu. It holds the label, the sub menu arrow, the option type used for
 * validation, and the click and hover callbacks supplied by the popup. It also owns the row's
 * colors: full or 35% opacity depending on interactability, and a grey label while the menu is
 * dimmed. Setup must run before any other member, because it is where Button is fetched.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RightMouseContextMenuPopupItem : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    [SerializeField]
    private TextMeshProUGUI     label;
    [SerializeField]
    private Image               subMenuIndicator;
    private Action              onPointerClick;
    private Action              onPointerEnter;

    public ContextMenuOptionType OptionType { get; private set; }
    public TextMeshProUGUI Label{ get { return label; } }
    public Button Button { get; private set; }

    public void Setup( string labelText, ContextMenuOptionType optionType, bool hasSubMenu, Action onPointerClick = null, Action onPointerEnter = null )
    {
        label.text              = labelText;
        OptionType              = optionType;

        this.onPointerClick     = onPointerClick;
        this.onPointerEnter     = onPointerEnter;

        subMenuIndicator.gameObject.SetActive( hasSubMenu );

        Button = GetComponent<Button>();
    }

    /// <summary>
    /// The label becomes white, while the arrow keeps its own color and only takes the new alpha.
    /// </summary>
    public void RestoreColor()
    {
        var opacity = Button.interactable ? 1.0f : 0.35f;
        var color = Color.white;
        color.a = opacity;
        Label.color = color;

        color = subMenuIndicator.color;
        color.a = opacity;
        subMenuIndicator.color = color;
    }

    /// <summary>
    /// Only the label is dimmed; the sub menu arrow is left as it is.
    /// </summary>
    public void DimColor()
    {
        var color = new Color( 0.75f, 0.75f, 0.75f );
        color.a = Button.interactable ? 1.0f : 0.35f;
        Label.color = color;
    }

    public bool IsInteractable()
    {
        return Button.interactable;
    }

    public void SetInteractable( bool isInteractable )
    {
        Button.interactable = isInteractable;
        RestoreColor();
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        // Clicks on a non-interactable row are dropped, but hover callbacks still run; each hover
        // handler checks interactability where it matters.
        if( Button.interactable )
        {
            onPointerClick?.Invoke();
        }
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        onPointerEnter?.Invoke();
    }
}
