/*
 * Loads help text rows from a CSV resource and reads cells by entry index, skipping the leading
 * rows.
 */
using Ideafixxxer.CsvParser;
using UnityEngine;

public class HelpData
{
    private string[][] strings;

    private const int HeaderSize = 2;

    public int SheetLength;

    public void Load()
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization/Help Localization");
        strings = CsvParser.Parse(asset.text);
        SheetLength = strings.Length - 1 - HeaderSize;
    }

    public string Get(int index)
    {
        // Index 0 reads row 3, because the header rows plus one more are skipped; SheetLength
        // subtracts the same three.
        return strings[index + HeaderSize + 1][3];
    }

    public string GetOld(int index)
    {
        return strings[index + HeaderSize + 1][4];
    }

    public string GetId(int index)
    {
        return strings[index + HeaderSize + 1][1]; // 1 is the id column
    }

    public string GetImagesRTFCode(int index)
    {
        return strings[index + HeaderSize + 1][2];
    }
}
