using System.Collections.Generic;

public static class PartInstrumentTypeExtensions
{
    /// <summary>
    /// The staves a new part of this instrument starts with, in C major: the keyboard instruments
    /// of the piano family get a treble and a bass staff, low instruments a bass staff, the viola an
    /// alto staff and everything else a treble staff. Each call returns new Clef and KeySignature
    /// objects.
    /// </summary>
    public static List<StaffInfo> ToStavesInfo(this PartInstrumentType instrument)
    {
        var staves = new List<StaffInfo>();
        if (instrument <= PartInstrumentType.clavinet)
        {
            staves.Add(new StaffInfo { Clef = new Clef(ClefType.Treble), KeySignature = new KeySignature(KeySignatureMode.Major, 0) });
            staves.Add(new StaffInfo { Clef = new Clef(ClefType.Bass), KeySignature = new KeySignature(KeySignatureMode.Major, 0) });
            return staves;
        }

        var clefType = ClefType.Treble;
        switch (instrument)
        {
            case PartInstrumentType.viola:
                clefType = ClefType.Alto;
                break;
            case PartInstrumentType.acoustic_bass:
            case PartInstrumentType.electric_bass_finger:
            case PartInstrumentType.electric_bass_pick:
            case PartInstrumentType.fretless_bass:
            case PartInstrumentType.slap_bass_1:
            case PartInstrumentType.slap_bass_2:
            case PartInstrumentType.synth_bass_1:
            case PartInstrumentType.synth_bass_2:
            case PartInstrumentType.cello:
            case PartInstrumentType.contrabass:
            case PartInstrumentType.timpani:
            case PartInstrumentType.trombone:
            case PartInstrumentType.tuba:
            case PartInstrumentType.bassoon:
                clefType = ClefType.Bass;
                break;
        }
        staves.Add(new StaffInfo { Clef = new Clef(clefType), KeySignature = new KeySignature(KeySignatureMode.Major, 0) });
        return staves;
    }
}
