/*
 * Describes a note duration as a float value together with the base type, dot and optional tuplet
 * modification that account for it. The float constructor snaps a raw value to the nearest
 * tabulated length. IsExpectedLength checks that Value agrees with what the type, dot and tuplet
 * imply.
 */
using System;

public class Length : IEquatable<Length>
{
	public float Value;
	public LengthType Type;
	public bool IsDotted;
	public TimeModification TimeModification;

	public Length(Length other)
	{
		Value = other.Value;
		Type = other.Type;
		IsDotted = other.IsDotted;
		TimeModification = (other.TimeModification != null) ? new TimeModification(other.TimeModification) : null;
	}

	public Length(float lengthValue)
	{
		Value = lengthValue;
		var l = LengthTypeExtensions.LengthFromFloatValue(lengthValue);
		Type = l.Type;
		IsDotted = l.IsDotted;

		// A modification of exactly 1 is stored as null, the same as a length with no tuplet.
		if (l.TimeModification.Value == 1.0f)
			TimeModification = null;
		else
			TimeModification = new TimeModification(l.TimeModification);
	}

	public Length(float lengthValue, LengthType lenType, bool isDotted, TimeModification timeMod)
	{
		Value = lengthValue;
		Type = lenType;
		IsDotted = isDotted;
		TimeModification = (timeMod == null) ? null : new TimeModification(timeMod);
	}

	/// <summary>
	/// Accepts only powers of two from 1 to 256, leaves TimeModification null, and takes Value from
	/// the undotted type even when isDotted is set.
	/// </summary>
	private Length(int powerOfTwo, bool isDotted = false)
	{
		Type = LengthTypeExtensions.TypeFromPowerOfTwo(powerOfTwo);
		Value = LengthTypeExtensions.ToFloatValue(Type);
		IsDotted = isDotted;
	}

	/// <summary>
	/// Multiplies the type's value by 1.5 when dotted, then by the modification value for a tuplet.
	/// </summary>
	public float GetExpectedLength()
	{
		var l = LengthTypeExtensions.ToFloatValue(Type);
		if (IsDotted)
			l *= 1.5f;

		if ((TimeModification != null) && TimeModification.IsTuplet())
			l *= TimeModification.Value;

		return l;
	}

	/// <summary>
	/// With the default margin of 0, only exact float equality passes.
	/// </summary>
	public bool IsExpectedLength(float margin = 0)
	{
		var diff = Value - GetExpectedLength();

		if (diff >= 0)
			return diff <= margin;

		return diff >= -margin;
	}

	public static Length CreateFromPowerOfTwo(int powerOfTwo, bool isDotted = false)
	{
		return new Length(powerOfTwo, isDotted);
	}

	/// <summary>
	/// Equality and hashing use Value alone, so lengths of different types with equal values
	/// compare equal.
	/// </summary>
	public bool Equals(Length other)
	{
		return (Value == other.Value);
	}

	public override bool Equals(object _other)
	{
		var other = _other as Length;
		if (other == null)
			return false;
		return Equals(other);
	}

	public override int GetHashCode()
	{
		return 0x00016a95 + Value.GetHashCode();
	}

	public override string ToString()
	{
		return Type.ToString() + " (Value: " + Value + (IsDotted ? ", Dotted" : "") + ((TimeModification != null && TimeModification.IsTuplet()) ? ", TimeMod: " + TimeModification : "") + ")";
	}
}
