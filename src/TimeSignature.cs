/*
 * Models a time signature as a beat count and a beat note. BeatValue is derived from the beat
 * through LengthType, so measure lengths and beat groupings come out in the float units that
 * ToFloatValue returns.
 */
using System;

public class TimeSignature : IEquatable<TimeSignature>
{
    public readonly int NBeats;
    public readonly int Beat;
    
    public readonly float BeatValue;

    public TimeSignature(int nBeats, int beat)
    {
        NBeats = nBeats;
        Beat = beat;
        
        var beatLengthType = LengthTypeExtensions.TypeFromPowerOfTwo(beat);
        BeatValue = beatLengthType.ToFloatValue();
    }

    public TimeSignature(TimeSignature other)
    {
        NBeats = other.NBeats;
        Beat = other.Beat;
        BeatValue = other.BeatValue;
    }

    public float Length()
    {
        // For 3/4 this is three times the quarter's value.
        return NBeats * BeatValue;
    }

    public float StrongBeatInterval()
    {
        // Counts divisible by three group beats in threes and other counts in twos: 6/8 gives 3
        // beats, 4/4 gives 2, and 3/4 also gives 3. A single beat stands alone.
        if (NBeats > 1)
        {
            if (NBeats % 3 == 0)
            {
                return BeatValue * 3;
            }

            return BeatValue * 2;
        }

        return BeatValue;
    }

    public float BeatUnitLength()
    {
        // Multiples of three other than 3 itself, such as 6/8 or 12/8, are treated as compound,
        // with three beats per unit, while 3/4 keeps one beat per unit.
        if (NBeats != 3 && NBeats % 3 == 0)
        {
            return BeatValue * 3;
        }

        return BeatValue;
    }

    public float BeatSubUnitLength()
    {
        // For those same compound counts the sub-unit is one written beat; otherwise it is half a
        // beat.
        if (NBeats != 3 && NBeats % 3 == 0)
        {
            return BeatValue;
        }
        
        return BeatValue / 2;
    }

    public bool Equals(TimeSignature other)
    {
        return NBeats == other.NBeats && BeatValue == other.BeatValue;
    }

    public override bool Equals(object _other)
    {
        var other = _other as TimeSignature;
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
            var result = 92821 + NBeats.GetHashCode();
            result = (result * 92821) + Beat.GetHashCode();
            return result;
        }
    }

    public override string ToString()
    {
        return NBeats + "/" + Beat;
    }
}
