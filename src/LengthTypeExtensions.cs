/*
 * Converts length types to power-of-two denominators and float values, and snaps arbitrary float
 * durations to a sorted table of tuplet lengths. The static constructor builds and sorts that
 * table once, before any member runs. LengthFromFloatValue then searches it for the nearest entry,
 * and Length's float constructor relies on that search.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LengthTypeExtensions
{
	/// <summary>
	/// Every entry carries a TimeModification, and the list is sorted ascending by Value.
	/// </summary>
	private static List<Length> allLengths;

	static LengthTypeExtensions()
	{
		CalculateAllLengths();
	}

	/// <summary>
	/// Index 0 is the smallest value because the table is sorted.
	/// </summary>
	public static float ShortestSupportedLength()
	{
		return allLengths[0].Value;
	}

	public static int ToPowerOfTwo(this LengthType type)
	{
		switch (type)
		{
		case LengthType.TwoHundredFiftySixth: return 256;
		case LengthType.HundredTwentyEighth: return 128;
		case LengthType.SixtyFourth: return 64;
		case LengthType.ThirtySecond: return 32;
		case LengthType.Sixteenth: return 16;
		case LengthType.Eighth: return 8;
		case LengthType.Quarter: return 4;
		case LengthType.Half: return 2;
		case LengthType.Whole: return 1;
		default:
			throw new System.ArgumentException();
		}
	}

	private static readonly float[] lengths = { 1/64.0f,1/32.0f,1/16.0f,1/8.0f,1/4.0f,1/2.0f,1/1.0f,2.0f,4.0f,8.0f,16f,32f };
	public static float ToFloatValue(this LengthType type)
	{
		// The enum's integer value indexes the table directly, so values past the twelfth entry
		// throw.
		int i = (int)type;
		if (i < lengths.Length)
			return lengths[i];
		throw new System.ArgumentException();
	}

	public static Length LengthFromFloatValue(float val)
	{
		return BinaryLengthSearch(val, allLengths);
	}

	public static LengthType TypeFromPowerOfTwo(int powerOfTwo)
	{
		switch (powerOfTwo)
		{
		case 256: return LengthType.TwoHundredFiftySixth;
		case 128: return LengthType.HundredTwentyEighth;
		case 64: return LengthType.SixtyFourth;
		case 32: return LengthType.ThirtySecond;
		case 16: return LengthType.Sixteenth;
		case 8: return LengthType.Eighth;
		case 4: return LengthType.Quarter;
		case 2: return LengthType.Half;
		case 1: return LengthType.Whole;

		}
		throw new System.Exception("Unknown type " + powerOfTwo + " in TypeFromPowerOfTwo");
	}

	private static void CalculateAllLengths()
	{
		allLengths = new List<Length>(80);

		// Starting at index 2 means the two smallest table values get no entries.
		for (var i = 2; i < lengths.Length; ++i)
		{
			var curValue = lengths[i];
			var curType = (LengthType)i;

			//triolas
			foreach (TupletType tupletType in System.Enum.GetValues(typeof(TupletType)))
			{
				switch (tupletType)
				{
				// The listed tuplet types are skipped; every other type adds one undotted entry
				// valued at the base value times the modification value.
				case TupletType.Unknown: break;
				case TupletType.Duplet: break;
				case TupletType.Sextuplet: break;
				case TupletType.Quadruplet: break;
				case TupletType.Octuplet: break;
				default:
					var timeMod = new TimeModification(tupletType);

					allLengths.Add(new Length(curValue * timeMod.Value, curType, false, timeMod));

					break;
				}
			}

			//dottedtriolas
			foreach (TupletType tupletType in System.Enum.GetValues(typeof(TupletType)))
			{
				// Dotted entries also skip Triplet and Nonuplet, and multiply by 1.5 before
				// applying the modification.
				switch (tupletType)
				{
				case TupletType.Unknown: break;
				case TupletType.Duplet: break;
				case TupletType.Sextuplet: break;
				case TupletType.Quadruplet: break;
				case TupletType.Octuplet: break;
				case TupletType.Triplet: break;
				case TupletType.Nonuplet: break;
				default:
					var timeMod = new TimeModification(tupletType);
					allLengths.Add(new Length(curValue * 1.5f * timeMod.Value, curType, true, timeMod));

					break;
				}
			}
		}

		// BinaryLengthSearch depends on this ascending order.
		allLengths.Sort((Length a, Length b) =>
        {
            return a.Value.CompareTo(b.Value);
        });
	}

	/// <summary>
	/// Logs one line per entry with its value, type, modification and dot.
	/// </summary>
	private static void PrintAllLengths()
	{
		foreach (var length in allLengths)
		{
			var timModStr = (length.TimeModification != null) ? " | " + length.TimeModification.ToString() : "";
			var dottedStr = (length.IsDotted ? " | Dotted" : "");
			Debug.Log("[" + length.Value + "] = " + length.Type.ToString() + timModStr + dottedStr);
		}
	}

	/// <summary>
	/// Narrows min and max until they are adjacent, returning early on an exact match. It then
	/// compares the last midpoint with its neighbour on val's side and returns the closer one, with
	/// ties going to the neighbour. Values beyond either end resolve to the first or last entry.
	/// </summary>
	private static Length BinaryLengthSearch(float val, IList<Length> list)
	{
		var min = 0;
		var max = list.Count - 1;
		var mid = list.Count / 2;

		while (min < max - 1)
		{
			var len = list[mid];

			if (val > len.Value)
				min = mid;
			else if (val < len.Value)
				max = mid;
			else
				return len;

			mid = (max + min) / 2;
		}

		int index;
		// For example, with Values 1, 2, 4 and val 3.5, the loop stops with mid 1. Since 3.5 > 2
		// and 4 is closer, index 2 is chosen.
		if (val > list[mid].Value)
		{
			if (mid >= (list.Count - 1))
				index = list.Count - 1;
			else if (Mathf.Abs(val - list[mid].Value) < Mathf.Abs(val - list[mid + 1].Value))
				index = mid;
			else
				index = mid + 1;
		}
		else
		{
			if (mid <= 0)
				index = 0;
			else if (Mathf.Abs(val - list[mid].Value) < Mathf.Abs(val - list[mid - 1].Value))
				index = mid;
			else
				index = mid - 1;
		}

		return list[index];
	}
}
