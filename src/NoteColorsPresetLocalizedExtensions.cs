/*
 * Gives each note color preset its display name by looking up a fixed language key; the four
 * presets each have their own key, and any other value throws an exception naming the enum type
 * and value.
 */
using System;

public static class NoteColorsPresetLocalizedExtensions
{
    public static string ToLocalizedName(this NoteColorsPreset preset)
    {
        switch (preset)
        {
            case NoteColorsPreset.Cyrolia:
                return Language.Get("note-colors-classic");
            case NoteColorsPreset.Tubes:
                return Language.Get("note-colors-alternative");
            case NoteColorsPreset.Custom:
                return Language.Get("note-colors-custom");
            case NoteColorsPreset.Colorblind:
                return Language.Get("note-colors-colorblind");
            default:
                throw new Exception($"Unknown {preset.GetType()} {preset}");
        }
    }
}
