using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Note
    {
        /// <summary>
        /// Sounds with the note before it instead of after it.
        /// </summary>
        public bool IsChordTone { get; set; }
        public bool IsRest { get; set; }
        /// <summary>
        /// Null for rests.
        /// </summary>
        public Pitch Pitch { get; set; }
        /// <summary>
        /// In divisions of a quarter note.
        /// </summary>
        public int Duration { get; set; }
        public List<Tie> Ties { get; set; } = new List<Tie>();
        /// <summary>
        /// The written note type ("quarter", "16th"...); empty when the note gives none.
        /// </summary>
        public string Type { get; set; } = "";
        public int NDots { get; set; }
        public string Accidental { get; set; }
        public string Stem { get; set; }
        public TimeModification TimeModification { get; set; }
        /// <summary>
        /// The staff of the part, from 1; 0 when the note names none.
        /// </summary>
        public int Staff { get; set; }
        public List<Beam> Beams { get; set; }
        public Notations Notations { get; set; }
    }

    public class Pitch
    {
        /// <summary>
        /// "C" to "B".
        /// </summary>
        public string Step { get; set; }
        /// <summary>
        /// Semitones, rounded to the nearest whole one.
        /// </summary>
        public int Alter { get; set; }
        public int Octave { get; set; }
    }

    public class Tie
    {
        /// <summary>
        /// "start" or "stop".
        /// </summary>
        public string Type { get; set; }
    }

    public class Beam
    {
        public int Number { get; set; } = 1;
        /// <summary>
        /// "begin", "continue", "end", "forward hook" or "backward hook".
        /// </summary>
        public string Type { get; set; }
    }

    public class TimeModification
    {
        public int ActualNotes { get; set; }
        public int NormalNotes { get; set; }
        public string NormalType { get; set; }
    }

    public class Notations
    {
        /// <summary>
        /// The first slur of the note.
        /// </summary>
        public Slur Slur { get; set; }
        public List<Tied> Tied { get; set; } = new List<Tied>();
        public Tuplet Tuplet { get; set; }
    }

    public class Slur
    {
        /// <summary>
        /// "start", "continue" or "stop".
        /// </summary>
        public string Type { get; set; }
    }

    public class Tied
    {
        public string Type { get; set; }
    }

    public class Tuplet
    {
        /// <summary>
        /// "start" or "stop".
        /// </summary>
        public string Type { get; set; }
        public int Number { get; set; } = 1;
        /// <summary>
        /// The bracket attribute's text, "yes" or "no"; null when the tuplet gives none.
        /// </summary>
        public string HasBracket_Surrogate { get; set; }
    }
}
