/*
 * Builds a fixed palette of Unity colors from 0–255 channel values and offers an index lookup plus
 * three palettes of seven colors each. The Cyrolia preset reuses Colors entries by index, while
 * the Tubes and Colorblind presets build their colors anew, so editing Colors changes Cyrolia
 * only.
 */
using UnityEngine;

public class NoteColors
{
    /// <summary>
    /// Not an entry of Colors, so GetColorIndex returns -1 for it.
    /// </summary>
    public static readonly Color BaseColor = getColor(0x57, 0x57, 0x57);

    /// <summary>
    /// Order matters: GetColorIndex returns positions in this array and the Cyrolia preset picks
    /// entries by index, so inserting or reordering entries shifts both.
    /// </summary>
    public static readonly Color[] Colors = new[]
    {
        getColor(0xE5, 0x19, 0x24),
        getColor(0x00, 0x9D, 0x3D),
        getColor(0xFE, 0xDF, 0x00),
        getColor(0x00, 0x84, 0xB8),
        getColor(0xEB, 0x5E, 0x1E),
        getColor(0xD7, 0xD6, 0xD6),

        getColor(0xB9, 0x36, 0x89),
        getColor(0xB1, 0x53, 0x9E),
        getColor(0x70, 0x37, 0x94),
        getColor(0xFF, 0xFF, 0xFF),
        getColor(0x86, 0x86, 0x86),
        getColor(0xF8, 0xB2, 0x33),

        getColor(0xF3, 0x78, 0x20),
        getColor(0x4C, 0xDA, 0xFC),
        getColor(0x33, 0x49, 0x9E),
        getColor(0xFF, 0xEF, 0x2C),
        getColor(0xCC, 0x9B, 0x00),
        getColor(0xC0, 0xF9, 0x23),

        getColor(0x67, 0x87, 0x0F),
        getColor(0xFF, 0x43, 0x74),
        getColor(0xC6, 0x05, 0x05),
        getColor(0xAA, 0x49, 0x1D),
        getColor(0x60, 0x27, 0x0E),
        getColor(0x5B, 0x5B, 0x5B),

        getColor(0x3A, 0x3A, 0x3A),
        getColor(0x14, 0x14, 0x14)
    };

    /// <summary>
    /// Array.IndexOf compares with Color.Equals, an exact component match, so only a color built
    /// from the same byte values finds its slot, and the first match wins.
    /// </summary>
    public static int GetColorIndex(Color color)
    {
        return System.Array.IndexOf(Colors, color);
    }

    /// <summary>
    /// Scales each channel to Unity's 0–1 range, e.g. 0x57 (87) becomes 87/255 ≈ 0.341.
    /// </summary>
    private static Color getColor(int r, int g, int b)
    {
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    /// <summary>
    /// A new array on each call, so callers can edit it without touching Colors.
    /// </summary>
    public static Color[] GenerateCyroliaPresetNoteColors()
    {
        return new[]
        {
            //red, green, yellow, blue, darker orange, light gray, pink
            Colors[0], Colors[1], Colors[2], Colors[3], Colors[4], Colors[5], Colors[6]
        };
    }

    /// <summary>
    /// These decimal values repeat palette entries, e.g. 229,25,36 is 0xE5,0x19,0x24 in Colors[0],
    /// but they are built anew here.
    /// </summary>
    public static Color[] GenerateTubesPresetNoteColors()
    {
        return new[]
        {
            getColor(229, 25, 36),
            getColor(235, 94, 30),
            getColor(254, 223, 0),
            getColor(192, 249, 35),
            getColor(0, 132, 184),
            getColor(112, 55, 148),
            getColor(185, 54, 137)
        };
    }

    /// <summary>
    /// The second, third and sixth colors are absent from Colors, so GetColorIndex returns -1 for
    /// them.
    /// </summary>
    public static Color[] GenerateColorblindPresetNoteColors()
    {
        return new[]
        {
            getColor(0x33, 0x49, 0x9E),
            getColor(0x48, 0x8f, 0xe5),
            getColor(0xa3, 0x55, 0xae),
            getColor(0xff, 0x43, 0x74),
            getColor(0xf3, 0x78, 0x20),
            getColor(0xf8, 0xd1, 0x00),
            getColor(0xff, 0xff, 0xff)
        };
    }
}
