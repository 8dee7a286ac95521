/*
 * Builds a MusicXML 3.0 partwise document as text from a ScorePartWise object, writing work,
 * identification and part-list first and then every part's measures and notes in list order. One
 * StringBuilder and an indent counter are shared by the whole method. Each nested element follows
 * the same pattern: write the opening tag, increment indent, write the children, decrement indent,
 * then write the closing tag. If an increment and its decrement don't match, every later line is
 * shifted. writeLine supplies the leading tabs and the trailing newline, and model values are
 * concatenated straight into the markup.
 */
using MusicXml.Domain;
using System.Text;
using System.Globalization;
using System;

public static class MusicXmlWriter
{
    /// <summary>
    /// Sections are written unconditionally unless a null or value test guards them. So Work,
    /// Work.WorkTitle, Identification, Identification.Encoding, PartList, Parts and each
    /// ScorePart's MidiInstrument must all be non-null.
    /// </summary>
    public static string GetXmlScore(ScorePartWise score)
    {
        int indent = 0;
        StringBuilder sb = new StringBuilder();
        writeLine(sb, indent, "<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        writeLine(sb, indent, "<!DOCTYPE score-partwise PUBLIC \"-//Recordare//DTD MusicXML 3.0 Partwise//EN\" \"http://www.musicxml.org/dtds/partwise.dtd\">");
        writeLine(sb, indent, "<score-partwise>");
        indent++;

        // <work>
        writeLine(sb, indent, "<work>");
        indent++;
        // An empty title produces the self-closing <work-title /> rather than an empty pair of
        // tags.
        if(score.Work.WorkTitle.Length > 0)
        {
            writeLine(sb, indent, "<work-title>" + score.Work.WorkTitle + "</work-title>");
        }
        else
        {
            writeLine(sb, indent, "<work-title />");
        }
        indent--;
        writeLine(sb, indent, "</work>");

        // <identification>
        writeLine(sb, indent, "<identification>");
        indent++;
        // Only the creator element is optional here; the encoding block below is always written,
        // with Software and EncodingDate_Surrogate inserted as they come.
        if(score.Identification.Creator != null)
        {
            writeLine(sb, indent, "<creator type=\"" + score.Identification.Creator.Type + "\">" + score.Identification.Creator.Value + "</creator>");
        }
        writeLine(sb, indent, "<encoding>");
        indent++;
        writeLine(sb, indent, "<software>" + score.Identification.Encoding.Software + "</software>");
        writeLine(sb, indent, "<encoding-date>" + score.Identification.Encoding.EncodingDate_Surrogate + "</encoding-date>");
        indent--;
        writeLine(sb, indent, "</encoding>");
        indent--;
        writeLine(sb, indent, "</identification>");

        // <part-list>
        writeLine(sb, indent, "<part-list>");
        indent++;
        // The score-part ids written here are the ids the <part id> elements further down must
        // repeat. PartList.ScoreParts and Parts are walked separately, so the two lists must carry
        // matching ids.
        for(int i = 0; i < score.PartList.ScoreParts.Count; i++)
        {
            ScorePart part = score.PartList.ScoreParts[i];
            writeLine(sb, indent, "<score-part id=\"" + part.Id + "\">");
            indent++;

            // The abbreviation depends on the name: a part that has an abbreviation but no name
            // writes neither.
            if(!string.IsNullOrEmpty(part.PartName))
            {
                writeLine(sb, indent, "<part-name>" + part.PartName + "</part-name>");
                if(!string.IsNullOrEmpty(part.PartAbbreviation))
                {
                    writeLine(sb, indent, "<part-abbreviation>" + part.PartAbbreviation + "</part-abbreviation>");
                }
            }

            // A midi-instrument block is written for every part, with channel and program as plain
            // integers.
            MidiInstrument midiInstrument = score.PartList.ScoreParts[i].MidiInstrument;
            writeLine(sb, indent, "<midi-instrument id=\"" + midiInstrument.Id + "\">");
            indent++;
            int midiChannel = midiInstrument.MidiChannel;
            writeLine(sb, indent, string.Format("<midi-channel>{0}</midi-channel>", midiChannel));
            int midiProgram = midiInstrument.MidiProgram;
            writeLine(sb, indent, string.Format("<midi-program>{0}</midi-program>", midiProgram));
            indent--;
            writeLine(sb, indent, "</midi-instrument>");
            indent--;
            writeLine(sb, indent, "</score-part>");
        }
        indent--;
        writeLine(sb, indent, "</part-list>");

        // <part>
        foreach(PartWisePart part in score.Parts)
        {
            writeLine(sb, indent, "<part id=\"" + part.Id + "\">");
            indent++;
            foreach(MeasurePartWise measure in part.Measures)
            {
                // Measures are written in list order with their own Number, which the staves check
                // below also reads.
                writeLine(sb, indent, string.Format("<measure number=\"{0}\">", measure.Number));
                indent++;

                if(measure.Attributes != null)
                {
                    // Only the first MeasureAttributes entry is written. Within it, divisions,
                    // key, time, staves and clefs each appear only when set.
                    MeasureAttributes attrs = measure.Attributes[0];
                    writeLine(sb, indent, "<attributes>");
                    indent++;
                    // A divisions value of zero or less is treated as absent and left out.
                    if(attrs.Divisions > 0)
                    {
                        writeLine(sb, indent, string.Format("<divisions>{0}</divisions>", attrs.Divisions));
                    }
                    if(attrs.Key != null)
                    {
                        writeLine(sb, indent, "<key>");
                        indent++;
                        writeLine(sb, indent, string.Format("<fifths>{0}</fifths>", attrs.Key.Fifths));
                        writeLine(sb, indent, "<mode>" + attrs.Key.Mode + "</mode>");
                        indent--;
                        writeLine(sb, indent, "</key>");
                    }
                    if(attrs.Time != null)
                    {
                        writeLine(sb, indent, "<time>");
                        indent++;
                        writeLine(sb, indent, string.Format("<beats>{0}</beats>", attrs.Time.Beats));
                        writeLine(sb, indent, string.Format("<beat-type>{0}</beat-type>", attrs.Time.BeatType));
                        indent--;
                        writeLine(sb, indent, "</time>");
                    }
                    // Staves needs both more than one staff and measure number 1. A two-staff part
                    // writes <staves>2</staves> in measure 1 and nothing in measure 2.
                    if(attrs.NStaves > 1)
                    {
                        if(measure.Number == 1) // export staves on first measure only
                        {
                            writeLine(sb, indent, string.Format("<staves>{0}</staves>", attrs.NStaves));
                        }
                    }
                    // Clefs whose Sign is null are skipped entirely. clef-octave-change is written
                    // only when non-zero: an OctaveChange of -1 writes
                    // <clef-octave-change>-1</clef-octave-change>, while 0 writes nothing.
                    if(attrs.Clefs != null)
                    {
                        foreach(MusicXml.Domain.Clef clef in attrs.Clefs)
                        {
                            if(clef.Sign != null)
                            {
                                writeLine(sb, indent, string.Format("<clef number=\"{0}\">", clef.Number));
                                indent++;
                                writeLine(sb, indent, "<sign>" + clef.Sign + "</sign>");
                                writeLine(sb, indent, string.Format("<line>{0}</line>", clef.Line));
                                if(clef.OctaveChange != 0)
                                {
                                    writeLine(sb, indent, string.Format("<clef-octave-change>{0}</clef-octave-change>", clef.OctaveChange));
                                }
                                indent--;
                                writeLine(sb, indent, "</clef>");
                            }
                        }
                    }
                    indent--;
                    writeLine(sb, indent, "</attributes>");
                }

                // Every barline is written with its location attribute. Inside it, bar-style,
                // ending and repeat each appear only when present, in the order the MusicXML
                // barline content lists them.
                if(measure.Barlines != null)
                {
                    foreach(Barline barline in measure.Barlines)
                    {
                        writeLine(sb, indent, "<barline location=\"" + barline.Location + "\">");
                        indent++;
                        if(barline.BarStyle != null)
                        {
                            writeLine(sb, indent, "<bar-style>" + barline.BarStyle + "</bar-style>");
                        }
                        if(barline.Ending != null)
                        {
                            writeLine(sb, indent, string.Format("<ending number=\"{0}\" type=\"{1}\" />", barline.Ending.Number, barline.Ending.Type));
                        }
                        if(barline.Repeat != null)
                        {
                            writeLine(sb, indent, "<repeat direction=\"" + barline.Repeat.Direction + "\" />");
                        }
                        indent--;
                        writeLine(sb, indent, "</barline>");
                    }
                }

                if(measure.Directions != null)
                {
                    // Only the first direction is used, and it is always written as a metronome
                    // mark. DirectionType and its Metronome are read without null checks, so a
                    // direction entry must carry both.
                    MeasureDirection direction = measure.Directions[0];
                    writeLine(sb, indent, "<direction>");
                    indent++;
                    writeLine(sb, indent, "<direction-type>");
                    indent++;
                    writeLine(sb, indent, "<metronome>");
                    indent++;
                    writeLine(sb, indent, "<beat-unit>" + direction.DirectionType.Metronome.BeatUnit + "</beat-unit>");
                    writeLine(sb, indent, "<per-minute>" + direction.DirectionType.Metronome.PerMinute + "</per-minute>");
                    indent--;
                    writeLine(sb, indent, "</metronome>");
                    indent--;
                    writeLine(sb, indent, "</direction-type>");
                    if(direction.Sound != null)
                    {
                        // The tempo is formatted with the invariant culture so a fractional tempo
                        // keeps '.' as its decimal separator: 90.5 stays 90.5 rather than becoming
                        // 90,5 under a comma locale.
                        writeLine(sb, indent, "<sound tempo=\"" + direction.Sound.tempo.ToString(CultureInfo.InvariantCulture) + "\" />");
                    }
                    indent--;
                    writeLine(sb, indent, "</direction>");
                }

                // The foreach casts each element of MeasureElements to Note, so the list must hold
                // only notes. Children follow the sequence MusicXML's note content expects: chord,
                // pitch or rest, duration, tie, type, dot, accidental, time-modification, stem,
                // staff, beam, notations.
                foreach(MusicXml.Domain.Note note in measure.MeasureElements)
                {
                    writeLine(sb, indent, "<note>");
                    indent++;

                    // <chord /> comes before the pitch so this note sounds together with the note
                    // written before it.
                    if(note.IsChordTone == true)
                    {
                        writeLine(sb, indent, "<chord />");
                    }

                    if(note.Pitch != null)
                    {
                        writeLine(sb, indent, "<pitch>");
                        indent++;
                        writeLine(sb, indent, "<step>" + note.Pitch.Step + "</step>");
                        // alter is always written, so an unaltered pitch gets <alter>0</alter>.
                        writeLine(sb, indent, string.Format("<alter>{0}</alter>", note.Pitch.Alter));
                        writeLine(sb, indent, string.Format("<octave>{0}</octave>", note.Pitch.Octave));
                        indent--;
                        writeLine(sb, indent, "</pitch>");
                    }
                    if(note.IsRest == true)
                    {
                        writeLine(sb, indent, "<rest />");
                    }
                    writeLine(sb, indent, string.Format("<duration>{0}</duration>", note.Duration));
                    if(note.Ties != null)
                    {
                        foreach(Tie tie in note.Ties)
                        {
                            writeLine(sb, indent, "<tie type=\"" + tie.Type + "\" />");
                        }
                    }
                    writeLine(sb, indent, "<type>" + note.Type + "</type>");
                    // One <dot /> is written per dot: NDots 2 writes two lines, and 0 writes none.
                    for(int d = 0; d < note.NDots; d++)
                    {
                        writeLine(sb, indent, "<dot />");
                    }
                    if(note.Accidental != null)
                    {
                        writeLine(sb, indent, "<accidental>" + note.Accidental + "</accidental>");
                    }
                    if(note.TimeModification != null)
                    {
                        writeLine(sb, indent, "<time-modification>");
                        indent++;
                        writeLine(sb, indent, string.Format("<actual-notes>{0}</actual-notes>", note.TimeModification.ActualNotes));
                        writeLine(sb, indent, string.Format("<normal-notes>{0}</normal-notes>", note.TimeModification.NormalNotes));
                        writeLine(sb, indent, "<normal-type>" + note.TimeModification.NormalType + "</normal-type>");
                        indent--;
                        writeLine(sb, indent, "</time-modification>");
                    }
                    if(note.Stem != null)
                    {
                        writeLine(sb, indent, "<stem>" + note.Stem + "</stem>");
                    }
                    // A Staff of 0 is left out; any other value is written as given.
                    if(note.Staff != 0)
                    {
                        writeLine(sb, indent, string.Format("<staff>{0}</staff>", note.Staff));
                    }
                    if(note.Beams != null)
                    {
                        foreach(Beam beam in note.Beams)
                        {
                            writeLine(sb, indent, string.Format("<beam number=\"{0}\">{1}</beam>", beam.Number, beam.Type));
                        }
                    }
                    // Inside notations, slur and tuplet are optional, but Tied is iterated
                    // directly. A Notations object must therefore have a non-null Tied list,
                    // though it may be empty.
                    if(note.Notations != null)
                    {
                        writeLine(sb, indent, "<notations>");
                        indent++;
                        if(note.Notations.Slur != null)
                        {
                            writeLine(sb, indent, "<slur type=\"" + note.Notations.Slur.Type + "\" />");
                        }
                        foreach(Tied tied in note.Notations.Tied)
                        {
                            writeLine(sb, indent, "<tied type=\"" + tied.Type + "\" />");
                        }
                        if(note.Notations.Tuplet != null)
                        {
                            Tuplet tuplet = note.Notations.Tuplet;
                            // The bracket attribute takes HasBracket_Surrogate exactly as its
                            // string form comes out.
                            writeLine(sb, indent, string.Format("<tuplet type=\"{0}\" number=\"{1}\" bracket=\"{2}\" />", tuplet.Type, tuplet.Number, tuplet.HasBracket_Surrogate));
                        }
                        indent--;
                        writeLine(sb, indent, "</notations>");
                    }

                    indent--;
                    writeLine(sb, indent, "</note>");
                }
                indent--;
                writeLine(sb, indent, "</measure>");
            }
            indent--;
            writeLine(sb, indent, "</part>");
        }
        // This brings indent back to zero. The closing root tag is appended without writeLine, so
        // the text ends without a trailing newline.
        indent--;
        sb.Append("</score-partwise>");

        return sb.ToString();
    }

    /// <summary>
    /// Appends indent tab characters, then the line and a single '\n'. Indent 3 gives three tabs,
    /// and an indent of 0 or less gives none.
    /// </summary>
    private static void writeLine(StringBuilder sb, int indent, string line)
    {
        for(int i = 0; i < indent; i++)
        {
            sb.Append('\t');
        }
        sb.Append(line);
        sb.Append("\n");
    }
}
