/*
 * Side menu entries, numbered implicitly in declared order from New at zero.
 */
using UnityEngine;

public enum SideMenuEntryType
{
	New,
	NewTestScore,
	ConfigureSheet,
	Settings,
	Unlock,
	Save,
	SaveCopy,
	Load,
	Import,
	Export,
	Help,
	Credits,
	BackToProjects,
	Exit,
	ExitApplication,
	Separator
}
