using System.Collections.Generic;

namespace MusicXml.Domain
{
    /// <summary>
    /// The contents of one part's measure. Attributes is null when the measure has no attributes
    /// element; MeasureElements holds the notes (and only those) in document order.
    /// </summary>
    public abstract class MeasureBase
    {
        public List<MeasureAttributes> Attributes { get; set; }
        public List<Barline> Barlines { get; set; }
        public List<MeasureDirection> Directions { get; set; }
        /// <summary>
        /// A sound element standing directly in the measure.
        /// </summary>
        public Sound Sound { get; set; }
        public List<object> MeasureElements { get; set; } = new List<object>();
    }

    public class MeasurePartWise : MeasureBase
    {
        public int Number { get; set; }
    }

    public class MeasureTimeWise
    {
        public int Number { get; set; }
        public List<TimeWisePart> Parts { get; set; }
    }

    public class TimeWisePart : MeasureBase
    {
        public string Id { get; set; }
    }

    public class MeasureAttributes
    {
        public int Divisions { get; set; }
        public Key Key { get; set; }
        public Time Time { get; set; }
        public int NStaves { get; set; } = 1;
        public List<Clef> Clefs { get; set; } = new List<Clef>();
    }

    public class Key
    {
        public int Fifths { get; set; }
        public string Mode { get; set; } = "major";
    }

    public class Time
    {
        public int Beats { get; set; }
        public int BeatType { get; set; }
    }

    public class Clef
    {
        /// <summary>
        /// The staff of the part the clef is on, from 1.
        /// </summary>
        public int Number { get; set; } = 1;
        public string Sign { get; set; }
        public int Line { get; set; }
        public int OctaveChange { get; set; }
    }

    public class Barline
    {
        /// <summary>
        /// "left", "right" or "middle".
        /// </summary>
        public string Location { get; set; }
        public string BarStyle { get; set; }
        public Ending Ending { get; set; }
        public Repeat Repeat { get; set; }
    }

    public class Ending
    {
        /// <summary>
        /// The first number of the ending's number list ("1, 2" gives 1).
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// "start", "stop" or "discontinue".
        /// </summary>
        public string Type { get; set; }
    }

    public class Repeat
    {
        /// <summary>
        /// "forward" or "backward".
        /// </summary>
        public string Direction { get; set; }
    }

    public class MeasureDirection
    {
        public DirectionType DirectionType { get; set; }
        public Sound Sound { get; set; }
    }

    public class DirectionType
    {
        public Metronome Metronome { get; set; }
    }

    public class Metronome
    {
        public string BeatUnit { get; set; }
        public string PerMinute { get; set; }
    }

    public class Sound
    {
        /// <summary>
        /// Quarter notes per minute; 0 when the sound gives none.
        /// </summary>
        public float tempo;
    }
}
