/// <summary>
/// Position of a staff as part index and index within that part.
/// </summary>
public struct StaffIndex
{
    public int PartIndex;
    public int StaffIndexInPart;

    public StaffIndex(int partIndex, int staffIndexInPart)
    {
        PartIndex = partIndex;
        StaffIndexInPart = staffIndexInPart;
    }

    public override string ToString()
    {
        return PartIndex + ", " + StaffIndexInPart;
    }
}
