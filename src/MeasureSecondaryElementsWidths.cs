using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The widths of one measure column's non-note elements. Each part is the largest found across the
/// column's staves.
/// </summary>
public struct MeasureSecondaryElementsWidths : IEquatable<MeasureSecondaryElementsWidths>
{
    public float StartBarWidth; // The width of the start bar of the elements (the vertical bar with the repeat sign)
    public float ClefWidth; // The width of the clef
    public float KeySignatureWidth; // The width of sharps & flats
    public float SpaceAfterKeySignature; // The width of space between differing key signatures, if any
    public float TimeSignatureWidth; // The width of the time signature
    public float EndBarWidth; // The width of the ending bar of the elements (the vertical bar with the repeat sign)

    public float TotalWidth; // The total width of these elements

    /// <summary>
    /// Floats are compared exactly, so values that differ by rounding are not equal.
    /// </summary>
    public bool Equals(MeasureSecondaryElementsWidths other)
    {
        return TotalWidth == other.TotalWidth && StartBarWidth == other.StartBarWidth && ClefWidth == other.ClefWidth &&
               KeySignatureWidth == other.KeySignatureWidth && SpaceAfterKeySignature == other.SpaceAfterKeySignature &&
               TimeSignatureWidth == other.TimeSignatureWidth && EndBarWidth == other.EndBarWidth;
    }

    public override bool Equals(object _other)
    {
        if (!(_other is MeasureSecondaryElementsWidths other))
            return false;
        return Equals(other);
    }

    public override int GetHashCode()
    {
        // Unchecked lets the multiply-add hash wrap around instead of throwing on overflow.
        unchecked
        {
            var hashCode = -1221976234;
            hashCode = hashCode * -1521134295 + StartBarWidth.GetHashCode();
            hashCode = hashCode * -1521134295 + ClefWidth.GetHashCode();
            hashCode = hashCode * -1521134295 + KeySignatureWidth.GetHashCode();
            hashCode = hashCode * -1521134295 + SpaceAfterKeySignature.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeSignatureWidth.GetHashCode();
            hashCode = hashCode * -1521134295 + EndBarWidth.GetHashCode();
            hashCode = hashCode * -1521134295 + TotalWidth.GetHashCode();
            return hashCode;
        }
    }
}
