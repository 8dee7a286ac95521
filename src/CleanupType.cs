/*
 * Bit flags for cleanup steps that combine with OR, e.g. DeselectAll | Reload equals 5.
 */
using System;
using UnityEngine;

[Flags]
public enum CleanupType
{
	DeselectAll = 1,
	Reselect = 2,
	Reload = 4,
	ReloadPitches = 8,
	Select = 16,
	ProcessAllTiesAndSlurs = 0x100
}
