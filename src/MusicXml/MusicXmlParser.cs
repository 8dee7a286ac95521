/*
 * Turns MusicXML text into a ScorePartWise or ScoreTimeWise, chosen by the root element's name.
 * GetScore reads the header first, and the part-list comes before the parts because every part
 * element is matched to it through InPartListOrder. Each measure's contents, whichever root layout
 * they come from, go through ReadMeasure, which fills attributes, barlines, directions, sound and
 * notes, and checks each part's first measure. Numbers are read by GetInt, ParseInt and
 * ParseDouble with the invariant culture and rounded to whole values. A missing required element
 * throws its Parser*Exception at once, and no partially built score is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MusicXml
{
    // Inside the namespace, so that the domain's Clef, Note, Pitch and TimeModification win over
    // the score model's global ones.
    using MusicXml.Domain;

    /// <summary>
    /// Reads MusicXML text (score-partwise or score-timewise) into the domain classes. The parts come
    /// out in the order of the part-list, and the first measure of each part must hold attributes
    /// with divisions and a clef for every staff; the Parser*Exceptions tell what is missing.
    /// </summary>
    public static class MusicXmlParser
    {
        /// <summary>
        /// Throws instead of returning null when the text is not usable. Malformed XML makes
        /// XDocument.Load throw an XmlException, which is not caught here, so it reaches the caller
        /// as such.
        /// </summary>
        public static ScoreBase GetScore(string xmlContents)
        {
            // The DOCTYPE names the DTD at musicxml.org; it is neither fetched nor read.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            // With DTD processing set to Ignore and no resolver, the DOCTYPE is skipped, not
            // refused, so files that carry one still load.
            XDocument document;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlContents), settings))
                document = XDocument.Load(reader);
            XElement root = document.Root;

            ScoreBase score;
            // Any root other than score-timewise, including an unknown one, is read as partwise.
            // Such a file then fails on the missing part-list or part elements.
            if (root.Name.LocalName == "score-timewise")
                score = new ScoreTimeWise();
            else
                score = new ScorePartWise();

            // The explicit string cast of an XElement gives null for a missing element, so
            // WorkTitle is null when work has no work-title.
            XElement work = root.Element("work");
            if (work != null)
                score.Work = new Work { WorkTitle = (string)work.Element("work-title") };
            // Null when the score has no movement-title.
            score.MovementTitle = (string)root.Element("movement-title");
            // Identification stays null when the element is absent.
            score.Identification = GetIdentification(root.Element("identification"));
            // Read before the parts, since both paths below need its ids to order and check the
            // part elements.
            score.PartList = GetPartList(root.Element("part-list"));

            // The pattern variable also serves as the partwise branch's typed reference; the else
            // branch can only be the timewise score made above.
            if (score is ScorePartWise partWise)
                partWise.Parts = GetPartWiseParts(root, score.PartList);
            else
                ((ScoreTimeWise)score).Measures = GetTimeWiseMeasures(root, score.PartList);
            return score;
        }

        private static Identification GetIdentification(XElement element)
        {
            // A score without identification is allowed, unlike one without a part-list.
            if (element == null)
                return null;
            Identification identification = new Identification();
            // The composer is the score's author; other creators (lyricist, arranger) only stand in.
            XElement creator = element.Elements("creator").FirstOrDefault(c => (string)c.Attribute("type") == "composer") ?? element.Element("creator");
            // Value joins the text of the element and all its descendants. Type is null when the
            // chosen creator has no type attribute.
            if (creator != null)
                identification.Creator = new Creator { Type = (string)creator.Attribute("type"), Value = creator.Value };
            XElement encoding = element.Element("encoding");
            if (encoding != null)
            {
                // Each of the three fields is null when its child element is missing.
                identification.Encoding = new Encoding
                {
                    Software = (string)encoding.Element("software"),
                    Encoder = (string)encoding.Element("encoder"),
                    EncodingDate_Surrogate = (string)encoding.Element("encoding-date")
                };
            }
            return identification;
        }

        private static PartList GetPartList(XElement element)
        {
            // The part-list is required, and so is at least one score-part in it.
            if (element == null)
                throw new ParserPartListMissingException();
            List<XElement> scorePartElements = element.Elements("score-part").ToList();
            if (scorePartElements.Count == 0)
                throw new ParserScorePartsMissingException();

            PartList partList = new PartList { ScoreParts = new List<ScorePart>() };
            foreach (XElement scorePartElement in scorePartElements)
            {
                // A score-part without an id can't be matched to a part element, so it is refused
                // here.
                string id = (string)scorePartElement.Attribute("id");
                if (id == null)
                    throw new ParserScorePartIdMissingException();
                ScorePart scorePart = new ScorePart
                {
                    Id = id,
                    PartName = (string)scorePartElement.Element("part-name"),
                    PartAbbreviation = (string)scorePartElement.Element("part-abbreviation")
                };
                // Only the first midi-instrument is read. A missing midi-channel or midi-program
                // gives 0 through GetInt.
                XElement midiInstrument = scorePartElement.Element("midi-instrument");
                if (midiInstrument != null)
                {
                    scorePart.MidiInstrument = new MidiInstrument
                    {
                        Id = (string)midiInstrument.Attribute("id"),
                        MidiChannel = GetInt(midiInstrument.Element("midi-channel")),
                        MidiProgram = GetInt(midiInstrument.Element("midi-program"))
                    };
                }
                partList.ScoreParts.Add(scorePart);
            }
            return partList;
        }

        private static List<PartWisePart> GetPartWiseParts(XElement root, PartList partList)
        {
            // In a partwise score the parts are direct children of the root.
            List<XElement> partElements = root.Elements("part").ToList();
            if (partElements.Count == 0)
                throw new ParserPartwisePartsMissingException();
            // All ids are checked before ordering, so the matching in InPartListOrder compares
            // only non-null ids.
            if (partElements.Any(p => p.Attribute("id") == null))
                throw new ParserPartwisePartIdMissingException();

            List<PartWisePart> parts = new List<PartWisePart>();
            // Parts come out in the part-list's order, not the file's.
            foreach (XElement partElement in InPartListOrder(partElements, partList))
            {
                string id = (string)partElement.Attribute("id");
                List<XElement> measureElements = partElement.Elements("measure").ToList();
                // Every part needs at least one measure, since its first measure carries the
                // required attributes.
                if (measureElements.Count == 0)
                    throw new ParserPartwiseMeasuresMissingException(id);

                PartWisePart part = new PartWisePart { Id = id, Measures = new List<MeasurePartWise>() };
                for (int i = 0; i < measureElements.Count; i++)
                {
                    // The first measure of every part is passed as first, so each part gets the
                    // attributes, divisions and clef checks.
                    MeasurePartWise measure = new MeasurePartWise { Number = GetMeasureNumber(measureElements[i], i) };
                    ReadMeasure(measureElements[i], measure, id, measure.Number, i == 0);
                    part.Measures.Add(measure);
                }
                parts.Add(part);
            }
            return parts;
        }

        private static List<MeasureTimeWise> GetTimeWiseMeasures(XElement root, PartList partList)
        {
            // In a timewise score the measures are direct children of the root, and each holds one
            // part element per part.
            List<XElement> measureElements = root.Elements("measure").ToList();
            if (measureElements.Count == 0)
                throw new ParserTimewiseMeasuresMissingException();

            List<MeasureTimeWise> measures = new List<MeasureTimeWise>();
            for (int i = 0; i < measureElements.Count; i++)
            {
                MeasureTimeWise measure = new MeasureTimeWise { Number = GetMeasureNumber(measureElements[i], i), Parts = new List<TimeWisePart>() };
                List<XElement> partElements = measureElements[i].Elements("part").ToList();
                if (partElements.Count == 0)
                    throw new ParserTimewisePartsMissingException(measure.Number);
                // Checked per measure, so the exception can name the measure by its number.
                if (partElements.Any(p => p.Attribute("id") == null))
                    throw new ParserTimewisePartIdMissingException(measure.Number);

                // Each measure reorders its own part elements, so every measure must hold exactly
                // the part-list's parts.
                foreach (XElement partElement in InPartListOrder(partElements, partList))
                {
                    TimeWisePart part = new TimeWisePart { Id = (string)partElement.Attribute("id") };
                    // Only the parts of the file's first measure get the first-measure checks.
                    // This matches the partwise path, where each part's first measure is checked.
                    ReadMeasure(partElement, part, part.Id, measure.Number, i == 0);
                    measure.Parts.Add(part);
                }
                measures.Add(measure);
            }
            return measures;
        }

        /// <summary>
        /// One part element for each score-part, in the part-list's order.
        /// </summary>
        private static List<XElement> InPartListOrder(List<XElement> partElements, PartList partList)
        {
            // For each score-part, this takes the first part element with the same id, or null
            // when there is none.
            List<XElement> ordered = partList.ScoreParts
                .Select(scorePart => partElements.FirstOrDefault(p => (string)p.Attribute("id") == scorePart.Id))
                .ToList();
            // For example, part-list P1,P2 with parts P2,P1 gives P1,P2. Parts P1 alone fail the
            // count check. Parts P1,P3 leave a null for P2. Parts P1,P1 pass the count check but
            // leave a null for P2.
            if (partElements.Count != partList.ScoreParts.Count || ordered.Contains(null))
                throw new ParserPartsDontMatchScorePartsInPartListException();
            return ordered;
        }

        /// <summary>
        /// The number attribute is text ("12", "12a", "X1"); its first run of digits is used, else
        /// the measure's place from 1.
        /// </summary>
        private static int GetMeasureNumber(XElement measureElement, int index)
        {
            // For example, "12a" gives "12", and "X1" skips the X and gives "1". A missing
            // attribute, or one such as "A" with no digits, gives an empty string.
            string digits = new string(((string)measureElement.Attribute("number") ?? "")
                .SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
            // The fallback counts from 1, so the third measure element without a usable number
            // becomes 3.
            return digits.Length > 0 ? int.Parse(digits, CultureInfo.InvariantCulture) : index + 1;
        }

        private static void ReadMeasure(XElement measureElement, MeasureBase measure, string partId, int measureNumber, bool isFirstMeasure)
        {
            // Counts every note element, grace and cue notes included. The number given in note
            // exceptions is therefore the note's place among all notes of the measure, from 1.
            int noteNumber = 0;
            // Children are visited in document order. Elements not named in the switch, such as
            // forward, backup or print, are passed over unread.
            foreach (XElement element in measureElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "attributes":
                        // The lists stay null until their first element, so null means the measure
                        // has none. MeasureElements, by contrast, starts as an empty list.
                        if (measure.Attributes == null)
                            measure.Attributes = new List<MeasureAttributes>();
                        measure.Attributes.Add(GetAttributes(element, partId, measureNumber));
                        break;
                    case "barline":
                        if (measure.Barlines == null)
                            measure.Barlines = new List<Barline>();
                        measure.Barlines.Add(GetBarline(element));
                        break;
                    case "direction":
                        if (measure.Directions == null)
                            measure.Directions = new List<MeasureDirection>();
                        measure.Directions.Add(GetDirection(element));
                        break;
                    case "sound":
                        // A later sound element in the same measure replaces an earlier one, so
                        // only the last one is kept.
                        measure.Sound = GetSound(element);
                        break;
                    case "note":
                        // Skipping grace and cue notes before GetNote also spares them its
                        // duration check.
                        noteNumber++;
                        // Grace and cue notes take no time of their own; they are left out.
                        if (element.Element("grace") != null || element.Element("cue") != null)
                            break;
                        // MeasureElements therefore holds only Note objects.
                        measure.MeasureElements.Add(GetNote(element, partId, measureNumber, noteNumber));
                        break;
                }
            }

            // Later measures may lack attributes, divisions and clefs without error.
            if (isFirstMeasure)
            {
                // The importer takes the staff count, the first clefs and the divisions from here.
                if (measure.Attributes == null)
                    throw new ParserMeasureAttributesMissingException(partId, measureNumber);
                // Only the measure's first attributes element is checked. Divisions or clefs given
                // in a later one in the same measure do not count.
                MeasureAttributes attributes = measure.Attributes[0];
                // Divisions is 0 when the element is missing, and it is also 0 when a value such
                // as "0.4" rounds down to it.
                if (attributes.Divisions <= 0)
                    throw new ParserDivisionsMissingException(partId, measureNumber);
                // With two staves, clefs numbered 1 and 2 pass. A lone clef without a number
                // defaults to staff 1, so staff 2 then fails. With one staff, any clef suffices
                // whatever its number. A staff count of 0 or less runs no loop, so no clef is
                // needed.
                for (int staff = 1; staff <= attributes.NStaves; staff++)
                {
                    bool hasClef = attributes.NStaves == 1 ? attributes.Clefs.Count > 0 : attributes.Clefs.Any(c => c.Number == staff);
                    if (!hasClef)
                        throw new ParserClefMissingException(partId, measureNumber);
                }
            }
        }

        private static MeasureAttributes GetAttributes(XElement element, string partId, int measureNumber)
        {
            MeasureAttributes attributes = new MeasureAttributes();
            XElement divisions = element.Element("divisions");
            // Left at 0 when absent, which the first-measure check in ReadMeasure refuses.
            if (divisions != null)
                attributes.Divisions = GetInt(divisions);

            // Keys given by steps instead of fifths are not read.
            XElement key = element.Element("key");
            // Key stays null when there is no key or when the key has no fifths. Mode falls back
            // to "major" when it is not given.
            if (key?.Element("fifths") != null)
                attributes.Key = new Key { Fifths = GetInt(key.Element("fifths")), Mode = (string)key.Element("mode") ?? "major" };

            // A senza-misura time, or no time element at all, leaves Time null.
            XElement time = element.Element("time");
            if (time != null && time.Element("senza-misura") == null)
            {
                // A metered time signature needs both elements, and the exception names which one
                // is missing.
                if (time.Element("beats") == null)
                    throw new ParserTimeSignatureNBeatsMissingException(partId, measureNumber);
                if (time.Element("beat-type") == null)
                    throw new ParserTimeSignatureBeatTypeMissingException(partId, measureNumber);
                // Composite beats ("3+2") add up.
                attributes.Time = new Time
                {
                    Beats = time.Element("beats").Value.Split('+').Sum(b => ParseInt(b)),
                    BeatType = GetInt(time.Element("beat-type"))
                };
            }

            // Stays 1, the default, when the element is absent.
            XElement staves = element.Element("staves");
            if (staves != null)
                attributes.NStaves = GetInt(staves);

            // All clef elements of this attributes element are kept, in document order.
            foreach (XElement clefElement in element.Elements("clef"))
            {
                XElement sign = clefElement.Element("sign");
                if (sign == null)
                    throw new ParserClefSignMissingException(partId, measureNumber);
                // The sign is trimmed so that the comparisons with "G", "F" and "C" below are not
                // upset by surrounding whitespace.
                Clef clef = new Clef { Sign = sign.Value.Trim() };
                // The number attribute replaces the default staff 1.
                XAttribute number = clefElement.Attribute("number");
                if (number != null)
                    clef.Number = ParseInt(number.Value);
                XElement line = clefElement.Element("line");
                // Only G, F and C clefs are told apart by their line.
                if (line == null && (clef.Sign == "G" || clef.Sign == "F" || clef.Sign == "C"))
                    throw new ParserClefLineMissingException(partId, measureNumber);
                if (line != null)
                    clef.Line = GetInt(line);
                // OctaveChange stays 0 when there is no clef-octave-change.
                XElement octaveChange = clefElement.Element("clef-octave-change");
                if (octaveChange != null)
                    clef.OctaveChange = GetInt(octaveChange);
                attributes.Clefs.Add(clef);
            }
            return attributes;
        }

        private static Barline GetBarline(XElement element)
        {
            // A barline without a location attribute is read as "right". BarStyle is null when
            // there is no bar-style.
            Barline barline = new Barline
            {
                Location = (string)element.Attribute("location") ?? "right",
                BarStyle = (string)element.Element("bar-style")
            };
            XElement ending = element.Element("ending");
            if (ending != null)
            {
                // The number may list several endings ("1, 2"); the first one is kept.
                string numbers = (string)ending.Attribute("number") ?? "";
                // For example, "1, 2" gives "1", so Number becomes 1. A missing or digit-free
                // attribute gives an empty string and then 0.
                string first = new string(numbers.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
                barline.Ending = new Ending
                {
                    Number = first.Length > 0 ? int.Parse(first, CultureInfo.InvariantCulture) : 0,
                    Type = (string)ending.Attribute("type")
                };
            }
            // Repeat stays null when the barline has no repeat element. Direction is null when the
            // repeat lacks the attribute.
            XElement repeat = element.Element("repeat");
            if (repeat != null)
                barline.Repeat = new Repeat { Direction = (string)repeat.Attribute("direction") };
            return barline;
        }

        private static MeasureDirection GetDirection(XElement element)
        {
            // DirectionType is created even without a metronome, so callers can read its Metronome
            // without a null check on DirectionType.
            MeasureDirection direction = new MeasureDirection { DirectionType = new DirectionType() };
            // Only the first metronome across all direction-type children is read.
            XElement metronome = element.Elements("direction-type").Elements("metronome").FirstOrDefault();
            if (metronome != null)
            {
                direction.DirectionType.Metronome = new Metronome
                {
                    BeatUnit = (string)metronome.Element("beat-unit"),
                    PerMinute = (string)metronome.Element("per-minute")
                };
                // A metronome that gives no rate (beat unit = beat unit) tells no tempo.
                if (direction.DirectionType.Metronome.BeatUnit == null || direction.DirectionType.Metronome.PerMinute == null)
                    direction.DirectionType.Metronome = null;
            }
            // A sound inside a direction goes to the direction, not to the measure's own Sound.
            XElement sound = element.Element("sound");
            if (sound != null)
                direction.Sound = GetSound(sound);
            return direction;
        }

        private static Sound GetSound(XElement element)
        {
            Sound sound = new Sound();
            // Without a tempo attribute the field keeps its default 0. A non-numeric tempo makes
            // ParseDouble throw a FormatException.
            XAttribute tempo = element.Attribute("tempo");
            if (tempo != null)
                sound.tempo = (float)ParseDouble(tempo.Value);
            return sound;
        }

        private static Note GetNote(XElement element, string partId, int measureNumber, int noteNumber)
        {
            // The explicit string cast gives null for a missing accidental or stem. Staff is 0
            // when there is no staff element.
            Note note = new Note
            {
                IsChordTone = element.Element("chord") != null,
                IsRest = element.Element("rest") != null,
                Type = ((string)element.Element("type") ?? "").Trim(),
                NDots = element.Elements("dot").Count(),
                Accidental = (string)element.Element("accidental"),
                Stem = (string)element.Element("stem"),
                Staff = element.Element("staff") != null ? GetInt(element.Element("staff")) : 0
            };

            // Every kept note, rests included, needs a duration.
            XElement duration = element.Element("duration");
            if (duration == null)
                throw new ParserNoteDurationMissingException(partId, measureNumber, noteNumber);
            // Stored in the unit set by the part's divisions.
            note.Duration = GetInt(duration);

            // Rests keep Pitch null, and so skip the pitch checks.
            if (!note.IsRest)
            {
                // Unpitched (percussion) notes are placed where their display step and octave say.
                XElement pitch = element.Element("pitch");
                XElement unpitched = element.Element("unpitched");
                string stepName = "step", octaveName = "octave";
                // When a note has both pitch and unpitched, pitch wins.
                if (pitch == null && unpitched != null)
                {
                    pitch = unpitched;
                    stepName = "display-step";
                    octaveName = "display-octave";
                }
                if (pitch == null)
                    throw new ParserNotePitchMissingException(partId, measureNumber, noteNumber);
                // The step and octave element names follow the choice above, so the checks apply
                // to display-step and display-octave for unpitched notes.
                if (pitch.Element(stepName) == null)
                    throw new ParserNotePitchStepMissingException(partId, measureNumber, noteNumber);
                if (pitch.Element(octaveName) == null)
                    throw new ParserNotePitchOctaveMissingException(partId, measureNumber, noteNumber);
                // The step is trimmed. The octave is rounded like every other number here.
                note.Pitch = new Pitch
                {
                    Step = pitch.Element(stepName).Value.Trim(),
                    // Microtonal alters ("0.5") round to the nearest semitone.
                    Alter = pitch.Element("alter") != null ? GetInt(pitch.Element("alter")) : 0,
                    Octave = GetInt(pitch.Element(octaveName))
                };
            }

            // Every tie element is kept, in document order. Type is null when the attribute is
            // missing.
            foreach (XElement tie in element.Elements("tie"))
                note.Ties.Add(new Tie { Type = (string)tie.Attribute("type") });

            // A missing actual-notes or normal-notes gives 0. NormalType is null when the element
            // is missing.
            XElement timeModification = element.Element("time-modification");
            if (timeModification != null)
            {
                note.TimeModification = new TimeModification
                {
                    ActualNotes = GetInt(timeModification.Element("actual-notes")),
                    NormalNotes = GetInt(timeModification.Element("normal-notes")),
                    NormalType = (string)timeModification.Element("normal-type")
                };
            }

            // Beams stays null for a note without beams and is created at its first beam.
            foreach (XElement beam in element.Elements("beam"))
            {
                if (note.Beams == null)
                    note.Beams = new List<Beam>();
                // A beam without a number attribute counts as beam 1. Its type is the element's
                // text, used untrimmed.
                note.Beams.Add(new Beam { Number = beam.Attribute("number") != null ? ParseInt(beam.Attribute("number").Value) : 1, Type = beam.Value });
            }

            // All notations elements of the note are searched together, and for each kind the
            // first match across them is taken.
            List<XElement> notations = element.Elements("notations").ToList();
            if (notations.Count > 0)
            {
                note.Notations = new Notations();
                XElement slur = notations.Elements("slur").FirstOrDefault();
                if (slur != null)
                    note.Notations.Slur = new Slur { Type = (string)slur.Attribute("type") };
                // Only the first tied element is added, so this list holds at most one entry.
                XElement tied = notations.Elements("tied").FirstOrDefault();
                if (tied != null)
                    note.Notations.Tied.Add(new Tied { Type = (string)tied.Attribute("type") });
                XElement tuplet = notations.Elements("tuplet").FirstOrDefault();
                if (tuplet != null)
                {
                    // The number defaults to 1 when the attribute is absent. HasBracket_Surrogate
                    // keeps the attribute's raw text, or null.
                    note.Notations.Tuplet = new Tuplet
                    {
                        Type = (string)tuplet.Attribute("type"),
                        Number = tuplet.Attribute("number") != null ? ParseInt(tuplet.Attribute("number").Value) : 1,
                        HasBracket_Surrogate = (string)tuplet.Attribute("bracket")
                    };
                }
            }
            return note;
        }

        /// <summary>
        /// 0 when the element is missing.
        /// </summary>
        private static int GetInt(XElement element)
        {
            // Both a missing element and the value 0 give 0.
            return element == null ? 0 : ParseInt(element.Value);
        }

        /// <summary>
        /// Numbers may be written with decimals ("-1.0", "0.5"); they round to the nearest whole.
        /// </summary>
        private static int ParseInt(string text)
        {
            // Halves round away from zero, so "0.5" gives 1, "-0.5" gives -1 and "2.5" gives 3.
            return (int)Math.Round(ParseDouble(text), MidpointRounding.AwayFromZero);
        }

        private static double ParseDouble(string text)
        {
            // NumberStyles.Float with the invariant culture takes "." as the decimal mark on any
            // device, and it accepts a sign and an exponent. Empty or non-numeric text throws a
            // FormatException.
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
