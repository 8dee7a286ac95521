/*
 * Kinds of expandable menu, with None as the default zero value.
 */
using UnityEngine;

public enum ExpandableMenuType
{
	None,
	Playing,
	Visualization
}
