/*
 * Holds one help text occurrence: its text, link id, index range and highlight graphics.
 */
using System.Collections.Generic;

public class HelpOccurrence
{
    public List<UISimpleQuad> highlightGraphics;
    public string Text;
    public string LinkID;
    public int StartIndex;
    public int EndIndexPlusOne;

    public HelpOccurrence()
    {
        highlightGraphics = new List<UISimpleQuad>(1);
    }
}
