/*
 * Identity extension returning the same PartInstrumentType value under its Instrument alias.
 */
using Instrument = PartInstrumentType;
using DG.Tweening;


using UnityEngine;


public static class PartInstrumentTypeExtensionsForSheetPlayer {
    public static Instrument ToInstrument(this PartInstrumentType partInstrumentType) => partInstrumentType;
}
