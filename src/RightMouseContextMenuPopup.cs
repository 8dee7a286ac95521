/*
 * Implements one level of a cascading popup menu. The same class serves as the root menu and as
 * each sub menu, linked through parentMenu and subMenu. Create loads the prefab, fills it from a
 * list of item infos, and measures it. Show runs the onShow callback, activates the popup and
 * clamps its position inside the canvas. Hovering a sub menu opener starts a delayed show
 * coroutine, and hovering a leaf starts a delayed hide of the open sub menu. Entering a sub menu
 * calls stayOpen up the parent chain, which cancels those pending coroutines and keeps the chosen
 * item highlighted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RightMouseContextMenuPopup : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private GameObject              contextMenuItemPrefab;
    [SerializeField]
    private GameObject              separatorItemPrefab;
    [SerializeField]
    private float                   delayToShowSubContextMenu = 0.15f; // Delay to give the user time to move to an item that has sub menu options
    [SerializeField]
    private float                   delayToHideSubContextMenu = 0.2f; // Delay to give the user time to move to a sub menu item before hiding it
    /// <summary>
    /// Horizontal overlap, in canvas units, between a sub menu and the parent it opens from.
    /// </summary>
    [SerializeField]
    private float                   positionXOffset = 3.0f;
    /// <summary>
    /// Runs at the start of every Show; it is passed down to each sub menu created from this one.
    /// </summary>
    private Action<RightMouseContextMenuPopup> onShow;
    private RectTransform           canvas;
    private RightMouseContextMenuPopup parentMenu;
    private Image                   thisImage;
    private Color                   originalColor;
    private RightMouseContextMenuPopup  subMenu;
    /// <summary>
    /// At most one pending show and one pending hide are tracked; a field is null when nothing is
    /// pending, and the coroutines clear their own field when they finish.
    /// </summary>
    private IEnumerator             subMenuShowRoutine;
    private IEnumerator             subMenuHideRoutine;
    /// <summary>
    /// Measured size of the whole popup, computed in calculateMenuSizes and used to keep it inside
    /// the canvas.
    /// </summary>
    private float                   thisWidth;
    private float                   thisHeight;
    private List<RightMouseContextMenuPopupItem> menuItems = new List<RightMouseContextMenuPopupItem>();

    public RectTransform            Transform { get; private set; }
    /// <summary>
    /// The item whose sub menu is open; it is only set in show, so when it is not null, subMenu is
    /// not null either.
    /// </summary>
    public RightMouseContextMenuPopupItem   SelectedItem { get; private set; }

    /// <summary>
    /// Only the root menu uses this to reposition itself after a screen resize.
    /// </summary>
    private Vector3                 lastWorldPosition;

    /// <summary>
    /// Every popup, including sub menus, is instantiated from the same prefab loaded from
    /// Resources, so its serialized fields come from that prefab. Transform and the other
    /// references must be assigned before setup, because setup iterates and measures Transform.
    /// </summary>
    public static RightMouseContextMenuPopup Create(IList<RightMouseContextMenuPopupItemInfo> menuOptions, Transform parent, RectTransform canvas, RightMouseContextMenuPopup parentMenu = null, Action<RightMouseContextMenuPopup> onShow = null )
    {
        var instance = Instantiate( Resources.Load<GameObject>( "Context Menu/Context Menu Prefab" ) );
        instance.transform.SetParent( parent, false );
        var contextMenu = instance.GetComponent<RightMouseContextMenuPopup>();

        contextMenu.Transform       = contextMenu.GetComponent<RectTransform>();
        contextMenu.thisImage       = contextMenu.GetComponent<Image>();
        contextMenu.originalColor   = contextMenu.thisImage.color;
        contextMenu.canvas          = canvas;
        contextMenu.parentMenu      = parentMenu;
        contextMenu.setup( menuOptions );
        contextMenu.onShow          = onShow;

        return contextMenu;
    }

    /// <summary>
    /// Resize handling is only subscribed while the popup is active, so hidden popups are not
    /// repositioned.
    /// </summary>
    private void OnEnable()
    {
        ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
    }

    private void OnDisable()
    {
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
    }

    /// <summary>
    /// Only the direct sub menu is destroyed, and SelectedItem is cleared after RestoreColors,
    /// because RestoreColors only resets colors while an item is selected.
    /// </summary>
    public void DestroySubMenu()
    {
        if( subMenu != null )
        {
            Destroy( subMenu.gameObject );
            subMenu = null;
        }

        RestoreColors();
        SelectedItem = null;
    }

    /// <summary>
    /// The onShow callback runs before activation, so items are already validated and recolored
    /// when the popup appears.
    /// </summary>
    public void Show( Vector3 worldPosition )
    {
        onShow( this );
        gameObject.SetActive( true );
        lastWorldPosition = worldPosition;
        SetPosition( worldPosition );
    }

    /// <summary>
    /// Converts a world position into an anchored position by dividing by the canvas's uniform x
    /// scale. For example, world (400, 300) on a canvas scaled by 2 gives anchored (200, 150). Sub
    /// menu positions are multiplied by the scale before they arrive here, so the division brings
    /// them back to canvas units.
    /// </summary>
    public void SetPosition( Vector3 worldPosition )
    {
        var scaleFactor = canvas.transform.localScale.x;

        applyOffsetToStayInsideCanvas( worldPosition / scaleFactor );
    }

    /// <summary>
    /// Hides recursively down the sub menu chain, but the sub menu object itself is kept for reuse
    /// by show.
    /// </summary>
    public void Hide()
    {
        RestoreColors();

        if( subMenu != null )
        {
            subMenu.Hide();
            SelectedItem = null;
        }

        gameObject.SetActive( false );
    }

    public IEnumerable<RightMouseContextMenuPopupItem> GetPopupItems()
    {
        return menuItems;
    }

    /// <summary>
    /// Walks up to the root first, so every ancestor keeps its highlighted item and cancels its own
    /// pending coroutines. The selected button is highlighted by copying its highlighted color into
    /// its normal color. This holds even after the pointer leaves it, until RestoreColors puts the
    /// prefab's colors back.
    /// </summary>
    private void stayOpen( bool doDimColors = true )
    {
        if( parentMenu != null )
        {
            parentMenu.stayOpen();
        }

        if( SelectedItem != null )
        {
            var colors = SelectedItem.Button.colors;
            colors.normalColor = SelectedItem.Button.colors.highlightedColor;
            SelectedItem.Button.colors = colors;

            // Dim color of items
            if( doDimColors )
            {
                thisImage.color = new Color( 0.4f, 0.4f, 0.4f );
                for( int i = 0; i < menuItems.Count; ++i )
                {
                    menuItems[ i ].DimColor();
                }
            }
        }

        // Cancelling the pending hide is what keeps a sub menu open while the pointer travels from
        // its opener into it.
        stopRoutine( ref subMenuHideRoutine );
        stopRoutine( ref subMenuShowRoutine );
    }

    /// <summary>
    /// Reads the button colors from the prefab asset as the reference, so any highlight written by
    /// stayOpen is undone.
    /// </summary>
    public void RestoreColors()
    {
        if( SelectedItem != null )
        {
            SelectedItem.Button.colors = contextMenuItemPrefab.GetComponent<Button>().colors;
            thisImage.color = originalColor;
            for( int i = 0; i < menuItems.Count; ++i )
            {
                menuItems[ i ].RestoreColor();
            }
        }
    }

    // Called when entering the context menu area
    public void OnPointerEnter( PointerEventData eventData )
    {
        // Only a sub menu whose parent has a selected item reacts; entering the root menu does
        // nothing here.
        if( parentMenu != null && parentMenu.SelectedItem != null )
        {
            // Stay open due to interest
            parentMenu.stayOpen();
        }
    }

    /// <summary>
    /// Also used to refill a reused sub menu with different options.
    /// </summary>
    private void setup( IList<RightMouseContextMenuPopupItemInfo> menuOptions )
    {
        // Destroy all childs
        foreach( Transform child in Transform )
        {
            Destroy( child.gameObject );
        }

        // Destroy only takes effect at the end of the frame, so the old children are detached
        // right away. Otherwise calculateMenuSizes would still count them.
        Transform.DetachChildren();

        menuItems.Clear();

        foreach( var option in menuOptions )
        {
            if( !option.IsSeparator )
            {
                addMenuItem( option );
            }
            else
            {
                addSeparator();
            }
        }

        calculateMenuSizes();
    }

    /// <summary>
    /// Each popup repositions only its own open sub menu; the root re-applies its last show
    /// position. The sub menu's position is rescaled the same way as in show.
    /// </summary>
    private void OnScreenSizeChanged( ScreenManager.ScreenSizeChangeEventArgs ev )
    {
        // Reposition main menu
        if( parentMenu == null )
        {
            SetPosition( lastWorldPosition );
        }

        // Reposition sub menu
        if( SelectedItem != null )
        {
            var position = CalculatedSelectedItemPosition();
            var scaleFactor = canvas.transform.localScale.x;
            subMenu.SetPosition( position * scaleFactor );
        }
    }

    /// <summary>
    /// Returns the anchored position for a sub menu: this menu's right edge pulled back by
    /// positionXOffset, at the selected item's height. For example, a menu at x 100 with width 200
    /// and an offset of 3 gives x 297.
    /// </summary>
    private Vector3 CalculatedSelectedItemPosition()
    {
        return new Vector3(
                Transform.anchoredPosition.x + ( Transform.rect.width - positionXOffset),
                Transform.anchoredPosition.y + SelectedItem.transform.localPosition.y,
                0.0f
            );
    }

    /// <summary>
    /// Height is padding plus the children's heights plus one spacing between each pair. For
    /// example, with 3 children 30 high, spacing 2 and padding 4 top and bottom, the height is 4 +
    /// 90 + 4 + 4 = 102. Width uses the item prefab's preferred width, so every item is assumed to
    /// be that wide.
    /// </summary>
    private void calculateMenuSizes()
    {
        var maxHeight = 0.0f;

        foreach( RectTransform child in Transform )
        {
            maxHeight += child.rect.height;
        }

        var itemWidth = contextMenuItemPrefab.GetComponent<LayoutElement>().preferredWidth;
        var layoutGroup = GetComponent<VerticalLayoutGroup>();
        thisWidth = layoutGroup.padding.left + itemWidth + layoutGroup.padding.right;
        thisHeight = layoutGroup.padding.top + maxHeight + layoutGroup.spacing * (Transform.childCount - 1) + layoutGroup.padding.bottom;
    }

    private void addMenuItem( RightMouseContextMenuPopupItemInfo menuOption )
    {
        var item = Instantiate( contextMenuItemPrefab ).GetComponent<RightMouseContextMenuPopupItem>();
        item.transform.SetParent( Transform, false );

        // A null Function marks a sub menu opener; separators never reach this method.
        var hasSubMenu = (menuOption.Function == null);
        Action onPointerClick;
        Action onPointerEnter;

        if( !hasSubMenu )
        {
            onPointerClick = menuOption.Function;
            // Hovering a leaf schedules the open sub menu, if any, to close after the hide delay.
            // This gives the pointer time to cross sibling items on its way into the sub menu.
            onPointerEnter = () =>
            {
                RestoreColors();
                stopRoutine( ref subMenuShowRoutine );

                if( subMenuHideRoutine == null && subMenu != null )
                {
                    subMenuHideRoutine = delayedHideSubMenu();
                    StartCoroutine( subMenuHideRoutine );
                }
            };
        }
        else
        {
            // Clicking an opener shows its sub menu immediately, skipping the delay.
            onPointerClick = () =>
            {
                RestoreColors();
                stopRoutine( ref subMenuShowRoutine );
                stopRoutine( ref subMenuHideRoutine );

                if( item.IsInteractable() )
                {
                    show( menuOption, item );
                }
            };

            onPointerEnter = () =>
            {
                RestoreColors();
                stopRoutine( ref subMenuShowRoutine );
                stopRoutine( ref subMenuHideRoutine );

                // Re-entering the opener of the sub menu that is already open schedules nothing,
                // so the sub menu is not rebuilt.
                if( item.IsInteractable() && SelectedItem != item )
                {
                    subMenuShowRoutine = delayedShowSubMenu( menuOption, item );
                    StartCoroutine( subMenuShowRoutine );
                }
            };
        }

        item.Setup( menuOption.Name, menuOption.Option, hasSubMenu, onPointerClick, onPointerEnter );

        menuItems.Add( item );
    }

    private void addSeparator()
    {
        Instantiate( separatorItemPrefab ).transform.SetParent( Transform, false );
    }

    /// <summary>
    /// A single sub menu instance is reused for every opener. It is created under this menu's
    /// parent rather than inside this menu, so it stays out of this menu's layout group and child
    /// counts.
    /// </summary>
    private void show( RightMouseContextMenuPopupItemInfo menuOption, RightMouseContextMenuPopupItem item )
    {
        if( subMenu == null )
        {
            subMenu = Create( menuOption.SubOptions, Transform.parent, canvas, this, onShow );
        }
        else
        {
            // Hiding first resets the reused sub menu's colors and closes its own nested sub menu
            // while its old SelectedItem is still set.
            subMenu.Hide(); // Ensure to hide before calling setup
            subMenu.setup( menuOption.SubOptions );
        }

        // SelectedItem must be set before stayOpen, which highlights that item.
        SelectedItem = item;
        stayOpen( false ); // Necessary to highlight the parent item properly
        var position = CalculatedSelectedItemPosition();
        var scaleFactor = canvas.transform.localScale.x;
        subMenu.Show( position * scaleFactor );
    }

    /// <summary>
    /// Clears its own field when done, so later null checks see no pending show.
    /// </summary>
    private IEnumerator delayedShowSubMenu( RightMouseContextMenuPopupItemInfo menuOption, RightMouseContextMenuPopupItem item )
    {
        yield return new UnityService.WaitForSeconds( delayToShowSubContextMenu );

        show( menuOption, item );

        subMenuShowRoutine = null;
    }

    /// <summary>
    /// The hide only happens if nothing cancelled the coroutine during the delay, such as stayOpen
    /// or hovering an opener.
    /// </summary>
    private IEnumerator delayedHideSubMenu()
    {
        yield return new UnityService.WaitForSeconds( delayToHideSubContextMenu );

        if( subMenu != null )
        {
            subMenu.Hide();
            SelectedItem = null;
        }

        subMenuHideRoutine = null;
    }

    /// <summary>
    /// Assumes a canvas-centred origin, with the popup extending right and down from its position.
    /// For example, on a 1920-wide canvas with a menu 200 wide at x 850, 1050 exceeds 960, so the
    /// root moves to x 760. A sub menu is instead flipped to the parent's left. With both menus 200
    /// wide and an offset of 3, it shifts by 394, from parent x + 197 to parent x − 197. At the
    /// bottom, on a 1080-high canvas, a menu 300 high at y −400 ends at −700, which is below −540,
    /// so y becomes −240.
    /// </summary>
    private void applyOffsetToStayInsideCanvas( Vector3 anchoredPosition )
    {
        var canvasSize = canvas.rect;

        // Check if the menu is outside the canvas to the right
        if( anchoredPosition.x + thisWidth > canvasSize.width / 2.0f )
        {
            if( parentMenu == null )
            {
                // Set menu to be right edge of the screen
                anchoredPosition.x = canvasSize.width / 2.0f - thisWidth;
            }
            else
            {
                // Move to the parent's left side + offset
                anchoredPosition.x -= thisWidth + parentMenu.Transform.rect.width - 2.0f * positionXOffset;
            }
        }

        // Check if the menu is outside the canvas to the bottom
        if( anchoredPosition.y - thisHeight < -canvasSize.height / 2.0f )
        {
            // Set the menu to be to the bottom of the screen
            anchoredPosition.y = -canvasSize.height / 2.0f + thisHeight;
        }

        Transform.anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Takes the field by reference so the caller's field is cleared, keeping the null means not
    /// pending rule.
    /// </summary>
    private void stopRoutine( ref IEnumerator routine )
    {
        if( routine != null )
        {
            StopCoroutine( routine );
            routine = null;
        }
    }
}
