/*
 * Represents a clef as a clef type plus an octave shift, compared and hashed by both fields so
 * equal clefs match as dictionary keys.
 */
using System;
using System.Text;

public class Clef : IEquatable<Clef>
{
	public ClefType ClefType;
	public int OctaveChange;

	public Clef(ClefType clefType, int octaveChange = 0)
	{
		ClefType = clefType;
		OctaveChange = octaveChange;
	}

	public Clef(Clef other)
	{
		ClefType = other.ClefType;
		OctaveChange = other.OctaveChange;
	}

	/// <summary>
	/// Adds the shift to the type's middle-note octave; for example, Bass with OctaveChange -1
	/// gives 3 - 1 = 2.
	/// </summary>
	public int OctaveOfMiddleNote()
	{
		return ClefType.OctaveOfMiddleNote () + OctaveChange;
	}

	public bool Equals(Clef other)
	{
		return (ClefType == other.ClefType) && (OctaveChange == other.OctaveChange);
	}

	public override bool Equals(object _other)
	{
		var other = _other as Clef;
		if (other == null)
			return false;
		return Equals (other);
	}

	public override int GetHashCode()
	{
		return (0x00016a95 + ClefType.GetHashCode ()) * 0x00016a95 + OctaveChange.GetHashCode ();
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("[Clef Type: {0}, Octave Change: {1}]", ClefType, OctaveChange);
		return sb.ToString();
	}
}
