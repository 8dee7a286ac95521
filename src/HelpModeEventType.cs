/*
 * Bit flags for pointer events that combine with OR, e.g. PointerClick | Drag equals 9.
 */
using System;
using UnityEngine;

[Flags]
public enum HelpModeEventType
{
	PointerClick = 1,
	BeginDrag = 2,
	EndDrag = 4,
	Drag = 8
}
