/*
 * Expandable options button tagged with a context menu option type.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToolbarContextMenuButton : BaseExpandableOptionsButton
{
    public ContextMenuOptionType OptionType;

}
