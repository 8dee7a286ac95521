/*
 * Plain description of one menu entry, later turned into a row by the popup. The constructor with
 * nested infos leaves Function null, and the popup reads that as an entry that opens a sub menu.
 * The Action constructor leaves SubOptions null. Calling the first constructor with no sub options
 * gives an empty array and a null Function, so the entry is still treated as a sub menu opener.
 */
using System;

public class RightMouseContextMenuPopupItemInfo
{
    public ContextMenuOptionType                    Option;
    public string                                   Name;
    public Action                                   Function;
    public RightMouseContextMenuPopupItemInfo[]     SubOptions;
	public bool                                     IsSeparator;

    public RightMouseContextMenuPopupItemInfo( ContextMenuOptionType option, string optionName, params RightMouseContextMenuPopupItemInfo[] subOptions )
    {
        Option      = option;
        Name        = optionName;
        SubOptions  = subOptions;
    }

    public RightMouseContextMenuPopupItemInfo( ContextMenuOptionType option, string optionName, Action optionFunc )
    {
        Option      = option;
        Name        = optionName;
        Function    = optionFunc;
    }

    public RightMouseContextMenuPopupItemInfo()
    {
    }

	/// <summary>
	/// Option and Name keep their defaults, because the popup only reads IsSeparator for these
	/// entries.
	/// </summary>
	public static RightMouseContextMenuPopupItemInfo Separator()
	{
		return new RightMouseContextMenuPopupItemInfo() { IsSeparator = true };
	}
}
