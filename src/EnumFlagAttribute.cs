using UnityEngine;

/// <summary>
/// Shows an enum field in the inspector as a set of flags to tick, laid out in the given number of
/// columns.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{
	public readonly int Columns;

	public EnumFlagAttribute(int columns)
	{
		Columns = columns;
	}
}
