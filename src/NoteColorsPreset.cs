/// <summary>
/// Four palette choices; NoteColors has no generator for Custom.
/// </summary>
public enum NoteColorsPreset
{
    Cyrolia,
    Tubes,
    Custom,
    Colorblind
}
