/*
 * Builds and drives the sheet editor's right-click menu. The popup is created lazily on the first
 * Show and reused after that. It is destroyed when the language changes, so the next Show rebuilds
 * it with freshly translated labels. Each leaf entry hides the menu and then calls into
 * sheetActions.contextMenuActions. ValidateOptions is handed to the popup as its show callback, so
 * item interactability is refreshed every time the main menu or one of its sub menus is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class RightMouseContextMenu : MonoBehaviour
{
    [SerializeField]
    private SheetActions    sheetActions;
    [SerializeField]
    private SelectionsController selections;
    [SerializeField]
    private Transform       contextMenuParent;
    [SerializeField]
    private RectTransform   uiCanvas;
    [SerializeField]
    private ScoreObject     scoreObject;
    private RightMouseContextMenuPopup contextMenu;

    /// <summary>
    /// Subscribes for the component's whole lifetime rather than only while enabled, so a language
    /// change is noticed even while the menu is hidden.
    /// </summary>
    private void Awake ()
    {
        Language.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        Language.OnLanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Safe to call before the menu has ever been built; it does nothing in that case.
    /// </summary>
    public void Hide()
    {
        if( contextMenu == null )
        {
            return;
        }

        contextMenu.Hide();
    }

    /// <summary>
    /// Lazily builds the popup on first use or after a language change destroyed it; the popup then
    /// validates its items and positions itself at worldPosition.
    /// </summary>
    public void Show( Vector3 worldPosition )
    {
        if( contextMenu == null )
        {
            SetupMainContextMenu();
        }

        contextMenu.Show( worldPosition );
    }

    /// <summary>
    /// Only reports the top-level popup's own active flag; sub menus are not checked.
    /// </summary>
    public bool IsContextMenuOpen()
    {
        return contextMenu != null && contextMenu.gameObject.activeSelf;
    }

    /// <summary>
    /// Labels are resolved through Language.Get at construction, which is why OnLanguageChanged
    /// must throw the popup away instead of relabeling it. Entries built with the Action
    /// constructor are leaves. Entries built with nested infos have a null Function, and the popup
    /// treats those as sub menu openers. Tuplet leaves wrap the call in a lambda to bind the
    /// TupletType argument.
    /// </summary>
    private void SetupMainContextMenu()
    {
        var items = new List<RightMouseContextMenuPopupItemInfo>
        {
            // Notes
            new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Copy, Language.Get( "copy" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.Copy ) ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.Paste,
                Language.Get( "paste" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.PasteNotes, Language.Get( "notes" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.PasteNotes ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.PasteMeasures, Language.Get( "measures" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.PasteMeasures ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.PasteMeasuresAfter, Language.Get( "measures-after" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.PasteMeasuresAfter ) )
            ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.Cut,
                Language.Get( "cut" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.CutNotes, Language.Get( "notes" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.CutNotes ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.CutMeasures, Language.Get( "measures" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.CutMeasures ) )
            ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.Delete,
                Language.Get( "delete" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.DeleteNotes, Language.Get( "notes" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.DeleteNotes ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.DeleteMeasures, Language.Get( "measures" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.DeleteMeasures ) )
            ),
            RightMouseContextMenuPopupItemInfo.Separator(),
            new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.SelectAllNotes, Language.Get( "select-all" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.SelectAllNotes, false ) ),
            new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Transpose, Language.Get( "transpose" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.Transpose ) ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.Tuplets,
                Language.Get( "tuplets" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Duplet, Language.Get( "duplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Duplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Triplet, Language.Get( "triplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Triplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Quadruplet, Language.Get( "quadruplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Quadruplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Quintuplet, Language.Get( "quintuplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Quintuplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Sextuplet, Language.Get( "sextuplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Sextuplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Septuplet, Language.Get( "septuplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Septuplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Octuplet, Language.Get( "octuplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Octuplet ) ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Nonuplet, Language.Get( "nonuplet" ), () => ExecuteAfterHiding( () => sheetActions.contextMenuActions.ReplaceWithTuplet( TupletType.Nonuplet ) ) )
            ),
            RightMouseContextMenuPopupItemInfo.Separator(),
            // Measures
            new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.AddMeasures, Language.Get( "add-measures" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.AddMeasures, false ) ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.RepeatSection,
                Language.Get( "repeat-sections" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.AddRepeatSection, Language.Get( "add" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.AddRepeatSection ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.DeleteRepeatSection, Language.Get( "delete" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.DeleteRepeatSection ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.AddRepeatSectionEndings, Language.Get( "add-repeat-endings" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.AddRepeatSectionEnding ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.DeleteRepeatSectionEndings, Language.Get( "delete-repeat-endings" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.DeleteRepeatSectionEnding ) )
            ),
            new RightMouseContextMenuPopupItemInfo
            (
                ContextMenuOptionType.MeasureProperties,
                Language.Get( "measure-properties" ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Clef, Language.Get( "clef" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.ChangeClef ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.KeySignature, Language.Get( "key-signature" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.ChangeKeySignature ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.TimeSignature, Language.Get( "time-signature" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.ChangeTimeSignature ) ),
                new RightMouseContextMenuPopupItemInfo( ContextMenuOptionType.Tempo, Language.Get( "tempo" ), () => ExecuteAfterHiding( sheetActions.contextMenuActions.ChangeBpm ) )
            )
        };

        // No parent menu is passed because this is the root popup; ValidateOptions is passed as
        // onShow and is inherited by every sub menu the popup creates.
        contextMenu = RightMouseContextMenuPopup.Create( items, contextMenuParent, uiCanvas, null, ValidateOptions);
    }

    /// <summary>
    /// The parameter is the popup being shown, root or sub menu, and it shadows the field, so only
    /// that popup's items are checked. Setting an item non-interactable also recolors it. For a sub
    /// menu opener, it also stops that sub menu from opening, because the popup checks
    /// IsInteractable before showing one.
    /// </summary>
    private void ValidateOptions( RightMouseContextMenuPopup contextMenu )
    {
        foreach( var item in contextMenu.GetPopupItems() )
        {
            var option = item.OptionType;
            var optionIsValid = sheetActions.contextMenuActions.IsOptionCurrentlyValid( option, true );

            item.SetInteractable( optionIsValid );
        }
    }

    /// <summary>
    /// Destroy is deferred by Unity until the end of the frame, but nulling the field right away
    /// makes the next Show rebuild the menu. DestroySubMenu is called first, because the sub menu
    /// is a sibling object under the same parent rather than a child, so it would survive the
    /// parent's destruction.
    /// </summary>
    private void OnLanguageChanged()
    {
        if( contextMenu != null )
        {
            contextMenu.DestroySubMenu();

            Destroy( contextMenu.gameObject );
            contextMenu = null;
        }
    }

    /// <summary>
    /// The menu and any open sub menu are hidden before the action runs. Whatever the action does
    /// happens with the menu already closed, even if the action throws.
    /// </summary>
    private void ExecuteAfterHiding( System.Action action, bool onlyIfSelected = true )
    {
        Hide();
        action.Invoke();
    }
}
