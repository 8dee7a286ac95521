/// <summary>
/// Holds an inclusive range of integer indexes, so Length counts both ends: First 2 and Last 5 give
/// 4.
/// </summary>
public class IndexRange
{
	public int Length { get { return Last - First + 1; } }
	public int First;
	public int Last;

	public IndexRange(int first, int last)
	{
		First = first;
		Last = last;
	}

	public override string ToString()
	{
		return "[" + First + "," + Last + "]";
	}
}
