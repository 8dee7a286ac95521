/*
 * Pointer cursor kinds, with Normal as the default zero value.
 */
using UnityEngine;

public enum PointerCursorType
{
	Normal,
	Add,
	Delete,
	Resize,
	Help
}
