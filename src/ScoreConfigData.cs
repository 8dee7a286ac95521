/*
 * Settings for a new score, read by CreateEmptyScore; the defaults are 4/4 time, tempo 100, four
 * measures and no instruments.
 */
using System.Collections.Generic;

public class ScoreConfigData
{
    public string HexColor;

    public string Title = "";
    public string Composer = "";
	public TimeSignature TimeSignature = new TimeSignature(4, 4);
    public int Tempo = 100;
    public int NumOfMeasures = 4;

    public List<PartInstrumentType> Instruments = new List<PartInstrumentType>();
}
