/// <summary>
/// Looks up the localized family name under "instrument-family-" plus the enum name, for example
/// "instrument-family-piano".
/// </summary>
public static class InstrumentFamilyLocalizedExtensions
{
    public static string ToLocalizedName(this InstrumentFamily instrumentFamily)
    {
	    return Language.Get("instrument-family-"+instrumentFamily);
    }
}
