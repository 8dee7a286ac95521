/*
 * Holds a key signature as a mode plus a signed count of fifths. It converts that count into
 * affected steps and semitones, and computes the count after transposition. GetAccidentalsOrder
 * reads the step order table at the bottom, while AffectsStep encodes the same order as a switch.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;

public class KeySignature : IEquatable<KeySignature>
{
	public KeySignatureMode Mode;
	public int Fifths;

	public KeySignature(KeySignatureMode mode, int fifths)
	{
		Mode = mode;
		Fifths = fifths;
	}

	public KeySignature(KeySignature other)
	{
		Mode = other.Mode;
		Fifths = other.Fifths;
	}

	// Gets the steps of the accidentals for this key signature.
	public List<int> GetAccidentalsOrder()
	{
		// Zero returns null, not an empty list. Negative counts read the order table from the
		// front, positive counts from the back: Fifths -2 gives 6,2 and Fifths 3 gives 3,0,4.
		if (Fifths == 0)
			return null;

		var result = new List<int>();

		if (Fifths < 0)
		{
			for (var i = 0; i < -Fifths; ++i)
				result.Add(fullAccidentalsOrder[i]);
		}
		else
		{
			var len = fullAccidentalsOrder.Length;
			for (var i = len - 1; i >= len - Fifths; --i)
				result.Add(fullAccidentalsOrder[i]);
		}

		return result;
	}

	/// <summary>
	/// A step is affected once the count's magnitude reaches its position in the order; for
	/// example, Fifths -3 affects steps 6, 2 and 5. Steps outside 0 to 6 reach the logged error and
	/// return false.
	/// </summary>
	public bool AffectsStep(int step)
	{
		if (Fifths == 0)
			return false;

		if (Fifths < 0)
		{
			switch (step)
			{
			case 6: return (Fifths < 0);
			case 2: return (Fifths < -1);
			case 5: return (Fifths < -2);
			case 1: return (Fifths < -3);
			case 4: return (Fifths < -4);
			case 0: return (Fifths < -5);
			case 3: return (Fifths < -6);
			}
		}
		else
		{
			switch (step)
			{
			case 3: return (Fifths > 0);
			case 0: return (Fifths > 1);
			case 4: return (Fifths > 2);
			case 1: return (Fifths > 3);
			case 5: return (Fifths > 4);
			case 2: return (Fifths > 5);
			case 6: return (Fifths > 6);
			}
		}

		Debug.LogError(string.Format("Error: Tried to check if step {0} is affected by key signature with Fifths {1}!", step, Fifths));
		return false;
	}

	/// <summary>
	/// Maps semitones 0 to 11 onto fifths from -4 to 7; for example, 7 gives 1 and 5 gives -1. Any
	/// other input throws ArgumentException.
	/// </summary>
	public static int SemitoneToFifth(int semitone)
	{
		switch (semitone)
		{
		case 0: return 0;
		case 1: return 7;
		case 2: return 2;
		case 3: return -3;
		case 4: return 4;
		case 5: return -1;
		case 6: return 6;
		case 7: return 1;
		case 8: return -4;
		case 9: return 3;
		case 10: return -2;
		case 11: return 5;
		}
		throw new System.ArgumentException("SemitoneToFifth called with " + semitone);
	}

	/// <summary>
	/// Covers Fifths -7 to 7 for each mode, and any other count throws. Each minor entry is the
	/// major entry plus 9 semitones mod 12: Fifths 0 gives 0 in major and 9 in minor.
	/// </summary>
	public int FifthsToSemitone()
	{
		if (Mode == KeySignatureMode.Major)
		{
			switch (Fifths)
			{
			case 7: return 1;
			case 6: return 6;
			case 5: return 11;
			case 4: return 4;
			case 3: return 9;
			case 2: return 2;
			case 1: return 7;
			case 0: return 0;
			case -1: return 5;
			case -2: return 10;
			case -3: return 3;
			case -4: return 8;
			case -5: return 1;
			case -6: return 6;
			case -7: return 11;
			}
		}
		else
		{
			switch (Fifths)
			{
			case 7: return 10;
			case 6: return 3;
			case 5: return 8;
			case 4: return 1;
			case 3: return 6;
			case 2: return 11;
			case 1: return 4;
			case 0: return 9;
			case -1: return 2;
			case -2: return 7;
			case -3: return 0;
			case -4: return 5;
			case -5: return 10;
			case -6: return 3;
			case -7: return 8;
			}
		}

		throw new System.ArgumentException("FifthsToSemitone called with " + Fifths);
	}

	/// <summary>
	/// Wraps the sum into 0 to 11 before the lookup; for example, 10 + 4 gives semitone 2, which is
	/// 2 fifths.
	/// </summary>
	public static int CalculateKeySignatureFifthsForTranspose(int initialSemitone, int value)
	{
		var semitone = initialSemitone + value;
		while (semitone >= 12) semitone -= 12;
		while (semitone < 0) semitone += 12;

		var retvalue = KeySignature.SemitoneToFifth(semitone);
		// When shifting down, results 5, 6 and 7 become -7, -6 and -5; semitone 11 thus yields -7
		// instead of 5.
		if (value < 0)
		{
			switch (retvalue)
			{
			case 5: retvalue = -7; break;
			case 6: retvalue = -6; break;
			case 7: retvalue = -5; break;
			}
		}

		return retvalue;
	}

	public bool Equals(KeySignature other)
	{
		return (Mode == other.Mode) && (Fifths == other.Fifths);
	}

	public override bool Equals(object _other)
	{
		var other = _other as KeySignature;
		if (other == null)
			return false;
		return Equals(other);
	}

	public override int GetHashCode()
	{
		return (0x00016a95 + Mode.GetHashCode()) * 0x00016a95 + Fifths.GetHashCode();
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("[Mode: {0}, Fifths: {1}]", Mode, Fifths);
		return sb.ToString();
	}

	/// <summary>
	/// Step numbers in the order used for negative Fifths; positive Fifths read the table back to
	/// front.
	/// </summary>
	private static readonly int[] fullAccidentalsOrder = { 6, 2, 5, 1, 4, 0, 3 };
}
