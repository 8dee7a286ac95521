/*
 * Context menu actions. The explicit values leave 12 and 13 unused and keep every member's value
 * distinct.
 */
using UnityEngine;

public enum ContextMenuOptionType
{
	None,
	Copy,
	Paste,
	PasteNotes,
	PasteMeasures,
	PasteMeasuresAfter,
	Cut,
	CutNotes,
	CutMeasures,
	Delete,
	DeleteNotes,
	DeleteMeasures,
	SelectAllNotes = 14,
	RepeatSection,
	AddRepeatSection,
	AddRepeatSectionEndings,
	DeleteRepeatSection,
	/// <summary>
	/// Without the explicit 35 this member would take 19, the value AddMeasures sets.
	/// </summary>
	DeleteRepeatSectionEndings = 35,
	AddMeasures = 19,
	Transpose,
	MeasureProperties,
	TimeSignature,
	Tempo,
	Clef,
	KeySignature,
	Tuplets,
	Duplet,
	Triplet,
	Quadruplet,
	Quintuplet,
	Sextuplet,
	Septuplet,
	Octuplet,
	Nonuplet
}
