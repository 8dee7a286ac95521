using System.Collections.Generic;

namespace MusicXml.Domain
{
    /// <summary>
    /// What both MusicXML roots share: the header, then either parts of measures (partwise) or
    /// measures of parts (timewise).
    /// </summary>
    public abstract class ScoreBase
    {
        public Work Work { get; set; }
        public string MovementTitle { get; set; }
        public Identification Identification { get; set; }
        public PartList PartList { get; set; }
    }

    public class ScorePartWise : ScoreBase
    {
        /// <summary>
        /// In the order of PartList.ScoreParts.
        /// </summary>
        public List<PartWisePart> Parts { get; set; }
    }

    public class ScoreTimeWise : ScoreBase
    {
        public List<MeasureTimeWise> Measures { get; set; }
    }

    public class Work
    {
        public string WorkTitle { get; set; }
    }

    public class Identification
    {
        public Creator Creator { get; set; }
        public Encoding Encoding { get; set; }
    }

    public class Creator
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class Encoding
    {
        public string Software { get; set; }
        public string Encoder { get; set; }
        /// <summary>
        /// The encoding-date text as it stands, yyyy-mm-dd.
        /// </summary>
        public string EncodingDate_Surrogate { get; set; }
    }

    public class PartList
    {
        public List<ScorePart> ScoreParts { get; set; }
    }

    public class ScorePart
    {
        public string Id { get; set; }
        public string PartName { get; set; }
        public string PartAbbreviation { get; set; }
        public MidiInstrument MidiInstrument { get; set; }
    }

    public class MidiInstrument
    {
        public string Id { get; set; }
        /// <summary>
        /// 1 to 16; 10 is percussion.
        /// </summary>
        public int MidiChannel { get; set; }
        /// <summary>
        /// 1 to 128, one more than the General MIDI patch number.
        /// </summary>
        public int MidiProgram { get; set; }
    }

    public class PartWisePart
    {
        public string Id { get; set; }
        public List<MeasurePartWise> Measures { get; set; }
    }
}
