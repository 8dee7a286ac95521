using System;
using UnityEngine;
using Instrument = PartInstrumentType;

/// <summary>
/// One picture per instrument family, set in the inspector in the order of InstrumentFamily; an
/// instrument shows its family's picture.
/// </summary>
[Serializable]
public class InstrumentFamilySprites
{
    public Sprite[] FamilySprites;

    public Sprite GetInstrumentSprite(Instrument instrument)
    {
        return FamilySprites[(int)instrument.ToInstrumentFamily()];
    }
}
