/*
 * Localizes an instrument under "instrument-" plus its enum name, for example "instrument-violin".
 */
using Instrument = PartInstrumentType;
public static class InstrumentsLocalizedExtensions
{
	public static string ToLocalizedName(this Instrument instrument)
	{
		return Language.Get("instrument-"+instrument);
	}
}
