/*
 * Stores a tuplet ratio as numerator over denominator and caches their quotient in Value. It can
 * be built from a TupletType, whose integer value becomes the denominator, and GetTupletType maps
 * the ratio back. Equality compares the two parts rather than the quotient, so 2/3 and 4/6 are not
 * equal.
 */
using System;

public class TimeModification : IEquatable<TimeModification>
{
    public readonly int Numerator;
    public readonly int Denominator;
    public readonly float Value;
    
    public TimeModification(int numerator, int denominator)
    {
        Denominator = denominator;
        Numerator = numerator;
        // The numerator is cast to float before dividing, so 2/3 gives about 0.667 instead of
        // integer 0.
        Value = (float)Numerator / Denominator;
    }

    public TimeModification(TupletType tupletType)
    {
        // TupletType values equal their note count, so Triplet gives denominator 3, numerator 2
        // and a Value of 2/3.
        Denominator = (int) tupletType;
        Numerator = TupletTypeExtensions.GetNumeratorForTupletType(tupletType);
        Value = (float)Numerator / Denominator;
    }

    public TimeModification(TimeModification other)
    {
        Denominator = other.Denominator;
        Numerator = other.Numerator;
        Value = (float)Numerator / Denominator;
    }

    public TupletType GetTupletType()
    {
        // Only values up to Nonuplet, which is 9, have a name, so larger denominators are Unknown.
        if (Denominator > 9)
        {
            return TupletType.Unknown;
        }

        var assumedTupletType = (TupletType) Denominator;
        if (Numerator == assumedTupletType.GetNumeratorForTupletType())
        {
            return assumedTupletType;
        }

        // A numerator that differs from the table's, such as in 3/3, gives None.
        return TupletType.None;
    }

    public bool IsTuplet()
    {
        return Numerator != 1 || Denominator != 1;
    }

    public bool Equals(TimeModification other)
    {
        return Numerator == other.Numerator && Denominator == other.Denominator;
    }

    public override bool Equals(object _other)
    {
        var other = _other as TimeModification;
        if (other == null)
        {
            return false;
        }

        return Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var result = 92821 + Numerator.GetHashCode();
            result = (result * 92821) + Denominator.GetHashCode();
            // Value comes from the other two fields, so equal objects still hash alike.
            result = (result * 92821) + Value.GetHashCode();
            return result;
        }
    }

    public override string ToString()
    {
        return String.Concat("Time Mod: ",  Numerator, "/" , Denominator, " (", GetTupletType().ToString(), ")");
    }
    
}
