/*
 * Maps each of ten clef types to fixed numbers through switch tables: its staff line, the tone and
 * octave of its reference note and of its middle note, and six-entry step patterns for key
 * signature sharps and flats. Every method throws a plain Exception naming the value for any clef
 * type outside those ten cases, so a new clef type needs a case in each table.
 * Clef.OctaveOfMiddleNote reads the middle-note octave table and adds the clef's own octave shift.
 */
using System;

public static class ClefTypeExtensions
{
	/// <summary>
	/// Lines run from 1 to 5, and different clef families can share a line; for example, Alto and
	/// BaritoneF both return 3.
	/// </summary>
	public static int ToStaffLine(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return 2;
		case ClefType.FrenchViolin: return 1;
		case ClefType.Bass: return 4;
		case ClefType.BaritoneF: return 3;
		case ClefType.SubBass: return 5;
		case ClefType.Alto: return 3;
		case ClefType.Tenor: return 4;
		case ClefType.BaritoneC: return 5;
		case ClefType.MezzoSoprano: return 2;
		case ClefType.Soprano: return 1;
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	/// <summary>
	/// Returns 0 for every C clef type, 4 for Treble and FrenchViolin, and 3 for the F clef types;
	/// OctaveOfReferenceNote supplies the matching octave.
	/// </summary>
	public static int ToneOfReferenceNote(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return 4;
		case ClefType.FrenchViolin: return 4;
		case ClefType.Bass: return 3;
		case ClefType.BaritoneF: return 3;
		case ClefType.SubBass: return 3;
		case ClefType.Alto: return 0;
		case ClefType.Tenor: return 0;
		case ClefType.BaritoneC: return 0;
		case ClefType.MezzoSoprano: return 0;
		case ClefType.Soprano: return 0;
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	public static int OctaveOfReferenceNote(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return 4;
		case ClefType.FrenchViolin: return 4;
		case ClefType.Bass: return 3;
		case ClefType.BaritoneF: return 3;
		case ClefType.SubBass: return 3;
		case ClefType.Alto: return 4;
		case ClefType.Tenor: return 4;
		case ClefType.BaritoneC: return 4;
		case ClefType.MezzoSoprano: return 4;
		case ClefType.Soprano: return 4;
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	/// <summary>
	/// Tones here fall in 0 to 6; for example, Tenor gives tone 5, which OctaveOfMiddleNote places
	/// in octave 3.
	/// </summary>
	public static int ToneOfMiddleNote(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return 6;
		case ClefType.FrenchViolin: return 1;
		case ClefType.Bass: return 1;
		case ClefType.BaritoneF: return 3;
		case ClefType.SubBass: return 6;
		case ClefType.Alto: return 0;
		case ClefType.Tenor: return 5;
		case ClefType.BaritoneC: return 3;
		case ClefType.MezzoSoprano: return 2;
		case ClefType.Soprano: return 4;
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	public static int OctaveOfMiddleNote(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return 4;
		case ClefType.FrenchViolin: return 5;
		case ClefType.Bass: return 3;
		case ClefType.BaritoneF: return 3;
		case ClefType.SubBass: return 2;
		case ClefType.Alto: return 4;
		case ClefType.Tenor: return 3;
		case ClefType.BaritoneC: return 3;
		case ClefType.MezzoSoprano: return 4;
		case ClefType.Soprano: return 4;
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	/// <summary>
	/// Each call allocates a new six-element array of +1 and -1 entries, so a caller may change it
	/// freely. Treble, FrenchViolin, Bass, SubBass and Alto share one pattern; BaritoneF and
	/// BaritoneC share another, as do Tenor and Soprano.
	/// </summary>
	public static int[] KeySignatureSharpOrder(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return new int[] { -1, +1, -1, -1, +1, -1};
		case ClefType.FrenchViolin: return new int[] { -1, +1, -1, -1, +1, -1 };
		case ClefType.Bass: return new int[] { -1, +1, -1, -1, +1, -1 };
		case ClefType.BaritoneF: return new int[] { +1, -1, +1, -1, -1, +1 };
		case ClefType.SubBass: return new int[] { -1, +1, -1, -1, +1, -1 };
		case ClefType.Alto: return new int[] { -1, +1, -1, -1, +1, -1 };
		case ClefType.Tenor: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.BaritoneC: return new int[] { +1, -1, +1, -1, -1, +1 };
		case ClefType.MezzoSoprano: return new int[] { -1, +1, -1, +1, -1, +1 };
		case ClefType.Soprano: return new int[] { +1, -1, +1, -1, +1, -1 };
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}

	/// <summary>
	/// Every flat pattern strictly alternates, starting with -1 for BaritoneF, BaritoneC,
	/// MezzoSoprano and Soprano and with +1 for the rest.
	/// </summary>
	public static int[] KeySignatureFlatOrder(this ClefType clefType)
	{
		switch (clefType)
		{
		case ClefType.Treble: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.FrenchViolin: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.Bass: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.BaritoneF: return new int[] { -1, +1, -1, +1, -1, +1 };
		case ClefType.SubBass: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.Alto: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.Tenor: return new int[] { +1, -1, +1, -1, +1, -1 };
		case ClefType.BaritoneC: return new int[] { -1, +1, -1, +1, -1, +1 };
		case ClefType.MezzoSoprano: return new int[] { -1, +1, -1, +1, -1, +1 };
		case ClefType.Soprano: return new int[] { -1, +1, -1, +1, -1, +1 };
		default: throw new System.Exception("Unknown " + (clefType.GetType())+ " " + clefType);
		}
	}
}
