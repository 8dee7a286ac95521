using System.Collections.Generic;
using System.Text;

/// <summary>
/// One instrument of the score with its staves (a piano part has two). New parts are visible and
/// unmuted, and their instrument is the first General MIDI program, the acoustic grand piano.
/// </summary>
public class Part
{
    public string Name;
    public string AbbreviatedName;
    public PartInstrumentType Instrument;
    public bool IsVisible = true;
    public bool IsUnmuted = true;
    public List<Staff> Staves;

    public Part() { }

    /// <summary>
    /// Deep copy: the staves and their measures are copied too.
    /// </summary>
    public Part(Part other)
    {
        Name = other.Name;
        AbbreviatedName = other.AbbreviatedName;
        Instrument = other.Instrument;
        IsVisible = other.IsVisible;
        IsUnmuted = other.IsUnmuted;
        Staves = Staff.CopyStaves(other.Staves);
    }

    public static List<Part> CopyParts(List<Part> parts)
    {
        var newParts = new List<Part>(parts.Count);
        foreach (var part in parts)
            newParts.Add(new Part(part));
        return newParts;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendFormat("Name: {0} ({1}), Instrument: {2}\n", Name, AbbreviatedName, Instrument);
        for (int i = 0; i < Staves.Count; i++)
        {
            sb.AppendFormat("\nStaff {0} -------------------------------\n\n", i);
            sb.Append(Staves[i].ToString());
        }
        return sb.ToString();
    }
}
