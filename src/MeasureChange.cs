using System;

/// <summary>
/// One recorded change of one measure. Sorting orders by measure index, then by change type, so a
/// Delete comes before an Add or Change at the same index.
/// </summary>
public struct MeasureChange : IEquatable<MeasureChange>, IComparable<MeasureChange>
{
    public int MeasureIndex;
    public MeasureChangeType ChangeType;

    public MeasureChange(int measureIndex, MeasureChangeType changeType)
    {
        MeasureIndex = measureIndex;
        ChangeType = changeType;
    }

    public int CompareTo(MeasureChange other)
    {
        int result = MeasureIndex.CompareTo(other.MeasureIndex);
        return result != 0 ? result : ((int)ChangeType).CompareTo((int)other.ChangeType);
    }

    public bool Equals(MeasureChange other)
    {
        return MeasureIndex == other.MeasureIndex && ChangeType == other.ChangeType;
    }

    public override bool Equals(object other)
    {
        return other is MeasureChange change && Equals(change);
    }

    public override int GetHashCode()
    {
        return (92821 + MeasureIndex.GetHashCode()) * 92821 + ChangeType.GetHashCode();
    }

    public override string ToString()
    {
        return ChangeType + " " + MeasureIndex;
    }
}
