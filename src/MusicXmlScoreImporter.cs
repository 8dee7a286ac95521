/*
 * Converts a parsed MusicXML score, in either part-wise or time-wise layout, into the Score model
 * of parts, staves, measures and notes. Import builds each part's name and instrument from the
 * part list, then calls ConvertMeasure once per part per measure. The static partIndex and
 * measureIndex fields carry the current position into ConvertMeasure, which appends one Measure to
 * every staff of the part and then addresses it by measureIndex. ConvertMeasure fills in tempo,
 * barlines, time, clef and key, inheriting from the previous measure where these are absent, and
 * then converts notes through ConvertNote. After all measures exist, Import flattens the staves,
 * fills in missing tempos, fixes ties, slurs and repeats, and sets the title and author.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using MusicXml.Domain;

public static class MusicXmlScoreImporter {
	/// <summary>
	/// Shared cursor into the score being built. Import sets partIndex and measureIndex before each
	/// ConvertMeasure call, and GetClefFromXmlClefNode reports measureIndex in its exception.
	/// ConvertMeasure resets elementIndex and ConvertNote increments it.
	/// </summary>
	private static int partIndex;
	private static int measureIndex;
	private static int elementIndex;
	/// <summary>
	/// Characters that ParsePerMinuteNumber accepts as a decimal separator; the one it keeps is
	/// rewritten to '.' before parsing with the invariant culture.
	/// </summary>
	private static HashSet<char> floatingPointSeparators = new HashSet<char> {
		'.', ',', '·', '⎖', '٫'/* non-latin, arabic separator */
	};
	
	/// <summary>
	/// Tempo that FixBpms gives to measures before the first measure that has a tempo of its own.
	/// </summary>
	private const float DefaultBeatsPerMinute = 100f;
	
	
	/// <summary>
	/// Part-wise input walks each part and then its measures, while time-wise input creates all
	/// parts first and then walks the measures with their parts inside. Either way, each part's
	/// measures reach ConvertMeasure in order from 0, which ConvertMeasure needs because it indexes
	/// the measure it appends by measureIndex.
	/// </summary>
	public static Score Import(ScoreBase xmlScore) {
		Score score = new Score(new List<Part>());
		measureIndex = 0;
		partIndex = 0;
		
		if (xmlScore is ScorePartWise) {
			foreach (PartWisePart xmlPart in ((ScorePartWise)xmlScore).Parts) {
				// The staff count comes only from the first measure's first attributes block; zero
				// or one staff both give a single staff.
				int staves = 1;
				if (xmlPart.Measures[0].Attributes[0].NStaves > 1)
					staves = xmlPart.Measures[0].Attributes[0].NStaves;
				Part part = new Part() { Staves = new List<Staff>() };
				for (int i = 0; i < staves; i++)
					part.Staves.Add(new Staff() { Measures = new List<Measure>() });
				
				// Part-list entries are matched to parts by position, so partIndex is also the
				// index into ScoreParts.
				part.Name = ReplaceUnsupportedCharacters(xmlScore.PartList.ScoreParts[partIndex].PartName);
				part.AbbreviatedName = ReplaceUnsupportedCharacters(xmlScore.PartList.ScoreParts[partIndex].PartAbbreviation);

				if (xmlScore.PartList.ScoreParts[partIndex].MidiInstrument != null) {
					MidiInstrument midiInstrument = xmlScore.PartList.ScoreParts[partIndex].MidiInstrument;
					// MIDI program numbers start at 1 while PartInstrumentType starts at 0, so
					// program 25 becomes enum value 24. A missing or non-positive program becomes
					// 1, which is value 0.
					int program = xmlScore.PartList.ScoreParts[partIndex].MidiInstrument?.MidiProgram ?? 1;
					if (program <= 0)
						program = 1;
					part.Instrument = (PartInstrumentType)(program - 1);

					// Channel 10 overrides the program and makes the part a drum kit.
					if (midiInstrument != null && midiInstrument.MidiChannel == 10)
						part.Instrument = PartInstrumentType.DrumKit;
				}
				
				score.Parts.Add(part);

				// A null previous measure tells ConvertMeasure that the first measure has nothing
				// to inherit.
				measureIndex = 0;
				MeasurePartWise prevXmlMeasure = null;
				foreach (MeasurePartWise xmlMeasure in xmlPart.Measures) {
					ConvertMeasure(xmlMeasure, prevXmlMeasure, score);
					prevXmlMeasure = xmlMeasure;
					measureIndex++;
				}
				partIndex++;
			}
		}
		else {
			ScoreTimeWise xmlScoreTimeWise = (ScoreTimeWise)xmlScore;

			// The number of parts is taken from the first measure.
			for (int i = 0; i < xmlScoreTimeWise.Measures[0].Parts.Count; i++) {
				Part part = new Part() { Staves = new List<Staff>() };
				part.Name = ReplaceUnsupportedCharacters(xmlScore.PartList.ScoreParts[i].PartName);
				part.AbbreviatedName = ReplaceUnsupportedCharacters(xmlScore.PartList.ScoreParts[i].PartAbbreviation);
				int program = xmlScore.PartList.ScoreParts[i].MidiInstrument?.MidiProgram ?? 1;
				if (program <= 0)
					program = 1;
				part.Instrument = (PartInstrumentType)(program - 1);
				if (xmlScore.PartList.ScoreParts[i].MidiInstrument?.MidiChannel == 10)
					part.Instrument = PartInstrumentType.DrumKit;
				score.Parts.Add(part);
			}
			MeasureTimeWise firstMeasureXml = xmlScoreTimeWise.Measures[0];

			measureIndex = 0;
			// One previous-measure slot per part. At measure 0 each slot holds a new TimeWisePart
			// rather than null, and the staves are added on that first pass before ConvertMeasure
			// appends measures to them.
			List<TimeWisePart> prevPartXmls = new List<TimeWisePart>();
			foreach (MeasureTimeWise xmlMeasure in xmlScoreTimeWise.Measures) {
				partIndex = 0;
				foreach (TimeWisePart xmlPart in xmlMeasure.Parts) {
					int staves = 1;
					if (firstMeasureXml.Parts[partIndex].Attributes[0].NStaves > 1)
						staves = firstMeasureXml.Parts[partIndex].Attributes[0].NStaves;
					if (measureIndex == 0) {
						Part part = score.Parts[partIndex];
						for (int i = 0; i < staves; i++)
							part.Staves.Add(new Staff() { Measures = new List<Measure>() });
						prevPartXmls.Add(new TimeWisePart());
					}

					ConvertMeasure(xmlPart, prevPartXmls[partIndex], score);
					prevPartXmls[partIndex] = xmlPart;
					partIndex++;
				}
				measureIndex++;
			}
		}
		
		//merge all parts' staves to a single list
		score.UpdateAllStavesList();
		
		// FixBpms reads AllStaves, so it runs after UpdateAllStavesList. Ties, slurs and repeats
		// are fixed only once every measure of every staff exists.
		FixBpms(score);
		score.FixTiesAndSlurs(0, -1);
		score.FixRepeatSections();

		// The title prefers a non-empty work title, then the movement title. With neither, Title
		// is not assigned.
		if (xmlScore.Work == null || xmlScore.Work.WorkTitle == null || xmlScore.Work.WorkTitle == "") {
			if (xmlScore.MovementTitle != null)
				score.Title = ReplaceUnsupportedCharacters(xmlScore.MovementTitle);
		}
		else
			score.Title = ReplaceUnsupportedCharacters(xmlScore.Work.WorkTitle);
		
		// The author prefers the creator text, then the encoder, and otherwise becomes an empty
		// string.
		if (xmlScore.Identification == null || xmlScore.Identification.Creator == null || xmlScore.Identification.Creator.Value == null) {
			if (xmlScore.Identification == null || xmlScore.Identification.Encoding == null || xmlScore.Identification.Encoding.Encoder == null ||
				xmlScore.Identification.Encoding.Encoder == null)
				score.Author = "";
			else
				score.Author = ReplaceUnsupportedCharacters(xmlScore.Identification.Encoding.Encoder);
		}
		else
			score.Author = ReplaceUnsupportedCharacters(xmlScore.Identification.Creator.Value);
		
		return score;
	}
	
	
	
	/// <summary>
	/// Appends one new Measure to every staff of the current part, so the new measure always sits
	/// at measureIndex. It then fills in tempo, barlines and attributes, inherits missing values
	/// from the previous measure, adds the notes, and finishes with per-staff rest and length
	/// clean-ups.
	/// </summary>
	private static void ConvertMeasure(MeasureBase xmlMeasure, MeasureBase previousXmlMeasure, Score score) {
		elementIndex = 0;
		Part part = score.Parts[partIndex];
		foreach (Staff staff in part.Staves)
			staff.Measures.Add(new Measure());

		float bpm = 0f;
		
		// The measure's own sound tempo, rounded to three decimals, wins over directions.
		// Otherwise the first direction that yields a positive tempo is used, and 0 means no tempo
		// was found.
		if (xmlMeasure.Sound != null && xmlMeasure.Sound.tempo != 0f)
			bpm = (float) Math.Round(xmlMeasure.Sound.tempo, 3, MidpointRounding.AwayFromZero);
		else if (xmlMeasure.Directions != null) {
			for (int i = 0; i < xmlMeasure.Directions.Count; i++) {
				bpm = GetBpmFromXmlMeasure(xmlMeasure.Directions[i]);
				if (bpm > 0f)
					break;
			}
		}

		if (bpm > 0f) {
			foreach (Staff staff in part.Staves)
				staff.Measures[measureIndex].Bpm = bpm;
		}

		// Every barline is applied to every staff. An ending that is not of the discontinue type
		// sets the ending number, and backward or forward repeats mark a repeat end or start.
		if (xmlMeasure.Barlines != null) {
			foreach (Staff staff in part.Staves) {
				foreach (Barline barline in xmlMeasure.Barlines) {
					Measure measure = staff.Measures[measureIndex];
					
					if (barline.Ending != null && barline.Ending.Type != "discontinue") {
						measure.RepeatEndingNumber = barline.Ending.Number;
					}
					if (barline.Repeat != null) {
						if (barline.Repeat.Direction == "backward")
							measure.HasRepeatEnd = true;
						else if (barline.Repeat.Direction == "forward")
							measure.HasRepeatStart = true;
					}
				}
			}
		}

		// Only the first attributes block is applied here; later blocks in this measure take
		// effect when the next measure is converted. A first measure with no time element gets
		// 4/4.
		if (xmlMeasure.Attributes != null) {
			int staffIndex = 0;
			foreach (Staff staff in part.Staves) {
				Measure measure = staff.Measures[measureIndex];
				MeasureAttributes xmlAttributes = xmlMeasure.Attributes[0];
				if (xmlAttributes.Time != null)
					measure.TimeSignature = new TimeSignature(xmlAttributes.Time.Beats, xmlAttributes.Time.BeatType);
				else if (measureIndex == 0)
					measure.TimeSignature = new TimeSignature(4, 4);
				MusicXml.Domain.Clef xmlClef = null;
				// With one staff the first clef is used whatever its number; with several staves,
				// the clef whose 1-based number matches the staff is used.
				if (part.Staves.Count == 1)
					xmlClef = xmlAttributes.Clefs.Count > 0 ? xmlAttributes.Clefs[0] : null;
				else
					xmlClef = xmlAttributes.Clefs.Find(c => c.Number == staffIndex + 1);
				if (xmlClef != null)
					measure.Clef = GetClefFromXmlClefNode(xmlClef);

				if (xmlAttributes.Key != null) {
					part.Staves[staffIndex].Measures[measureIndex].KeySignature = GetKeySignatureFromKeyNode(xmlAttributes.Key);
				}
				staffIndex++;
			}
		}

		for (int staffIndex = 0; staffIndex < part.Staves.Count; staffIndex++) {
			Staff staff = part.Staves[staffIndex];
			Measure measure = staff.Measures[measureIndex];
			// With no tempo in this measure, the code falls back to the previous measure's sound
			// tempo, or else to the last of its directions that yields one, scanning backward. bpm
			// is shared across the staff loop, so once it is set, later staves skip this. FixBpms
			// later copies the value to all staves.
			if (bpm == 0f && previousXmlMeasure != null) {
				if (previousXmlMeasure.Sound != null && previousXmlMeasure.Sound.tempo != 0f)
					bpm = (float) Math.Round(previousXmlMeasure.Sound.tempo, 3, MidpointRounding.AwayFromZero);
				else if (previousXmlMeasure.Directions != null) {
					for (int i = previousXmlMeasure.Directions.Count - 1; i > -1; i--) {
						bpm = GetBpmFromXmlMeasure(previousXmlMeasure.Directions[i]);
						if (bpm > 0f)
							break;
					}
				}
				measure.Bpm = bpm;
			}


			// A missing time signature is copied from the previous measure.
			if (measure.TimeSignature == null && measureIndex > 0)
				measure.TimeSignature = new TimeSignature(staff.Measures[measureIndex - 1].TimeSignature);
			if (measure.Clef == null || measure.Clef.ClefType == ClefType.None) {
				if (measureIndex > 0) {
					// Attributes blocks after the first in the previous measure act as mid-measure
					// changes, and the last one that sets this staff's clef applies from here on.
					// Index 0 is skipped because it was applied when the previous measure was
					// converted. Failing that, the previous measure's clef is copied.
					if (previousXmlMeasure.Attributes?.Count > 1) {
						for (int i = previousXmlMeasure.Attributes.Count - 1; i > 0; i--) {
							if (previousXmlMeasure.Attributes[i].Clefs != null) {
								MusicXml.Domain.Clef xmlClef = previousXmlMeasure.Attributes[i].Clefs.Find(c => c.Number == staffIndex + 1);

								if (xmlClef != null) {
									measure.Clef = GetClefFromXmlClefNode(xmlClef);
									break;
								}
							}
						}
					}
					if (measure.Clef == null)
						measure.Clef = new Clef(staff.Measures[measureIndex - 1].Clef);
				}
			}

			// Keys are inherited the same way as clefs, and the first measure defaults to a major
			// key with no sharps or flats.
			if (measure.KeySignature == null) {
				if (measureIndex > 0) {
					if (previousXmlMeasure.Attributes?.Count > 1) {
						for (int i = previousXmlMeasure.Attributes.Count - 1; i > 0; i--) {
							MusicXml.Domain.Key xmlKey = previousXmlMeasure.Attributes[i].Key;

							if (xmlKey != null) {
								measure.KeySignature = GetKeySignatureFromKeyNode(xmlKey);
								break;
							}
						}
					}
					if (measure.KeySignature == null)
						measure.KeySignature = new KeySignature(staff.Measures[measureIndex - 1].KeySignature);
				}
				else
					measure.KeySignature = new KeySignature(KeySignatureMode.Major, 0);
			}

			// The measure after a backward repeat starts ending 2, and a measure after one in
			// ending 1 stays in ending 1. Example: measures 4 and 5 are in ending 1 and measure 5
			// ends with a backward repeat, so measure 6 becomes ending 2 unless its own barline
			// set a number.
			if (measure.RepeatEndingNumber == 0 && measureIndex > 0) {
				if (staff.Measures[measureIndex - 1].HasRepeatEnd) {//make sure the next measure opens a repeat ending
					measure.RepeatEndingNumber = 2;
				}
				else if (staff.Measures[measureIndex - 1].RepeatEndingNumber == 1) {//keep the repeat going if it was ongoing
					measure.RepeatEndingNumber = staff.Measures[measureIndex - 1].RepeatEndingNumber;
				}
			}
		}

		foreach (Staff staff in part.Staves)
			staff.Measures[measureIndex].Notes = new List<Note>();

		// Per-staff flags that decide whether FixRests and FixLongNotes run once all the notes are
		// in.
		bool[] foundRestShorterThan2048th = new bool[part.Staves.Count];
		bool[] foundNoteLongerThan1 = new bool[part.Staves.Count];
		
		for (int i = 0; i < xmlMeasure.MeasureElements.Count; i++) {
			object xmlMeasureElement = xmlMeasure.MeasureElements[i];
			if (xmlMeasureElement.GetType() != typeof(MusicXml.Domain.Note))
				continue;
			MusicXml.Domain.Note xmlNote = (MusicXml.Domain.Note)xmlMeasureElement;
			// The first staff's measure is passed only so that a rest with no type can take its
			// length from the time signature.
			Note note = ConvertNote(xmlNote, part.Staves[0].Measures[measureIndex]);
			// Staff numbers are 1-based, and a staff number of 0 puts the note on the first staff.
			int partStaveIndex = xmlNote.Staff > 0 ? xmlNote.Staff - 1 : 0;

			if (!xmlNote.IsChordTone) {
				// A non-chord note whose length type compares at or above Breve flags its staff:
				// rests flag it for FixRests, other notes for FixLongNotes.
				if (note.Length.Type >= LengthType.Breve) {
					if (note.IsRest)
						foundRestShorterThan2048th[partStaveIndex] = true;
					else
						foundNoteLongerThan1[partStaveIndex] = true;
				}
				part.Staves[partStaveIndex].Measures[measureIndex].Notes.Add(note);
			}
			else {
				// A chord tone joins the last note already on its staff, and Last throws if that
				// staff has no note yet. The first chord tone turns that note into a chorded note
				// and replaces it in the list, and later tones reuse it. Slur flags move from the
				// tone to the chord.
				Measure measureToAddNote = part.Staves[partStaveIndex].Measures[measureIndex];
				Note lastNote = measureToAddNote.Notes.Last();
				Note chordNote;
				if (lastNote.ChordNotes == null) {
					chordNote = Note.CreateChordedNote(lastNote);
					measureToAddNote.Notes[measureToAddNote.Notes.Count - 1] = chordNote;
				}
				else {
					chordNote = lastNote;
				}

				if (note.IsStartOfSlur) {
					chordNote.IsStartOfSlur = true;
					note.IsStartOfSlur = false;
				}
				if (note.IsEndOfSlur) {
					chordNote.IsEndOfSlur = true;
					note.IsEndOfSlur = false;
				}

				chordNote.AddToChord(note);
			}
			Measure normalMeasure = part.Staves[partStaveIndex].Measures[measureIndex];
			// More than one dot is resolved only after the note's last chord tone has been added,
			// so the split copies the whole chord. A single dot is already in the length through
			// ConvertNote's 1.5 factor.
			if (xmlNote.NDots > 1) {
				if (i >= xmlMeasure.MeasureElements.Count - 1 ||
					!(xmlMeasure.MeasureElements[i + 1] is MusicXml.Domain.Note nextXmlNote && nextXmlNote.IsChordTone))
					ProcessMultipleDottedNotes(normalMeasure, xmlNote);
			}
		}

		int staffInd = 0;
		foreach (Staff staff in part.Staves) {
			Measure measure = staff.Measures[measureIndex];//if a measure was left empty, fill it with a whole rest
			if (measure.Notes.Count == 0) {
				Note n = new Note() {
					IsRest = true,
					Length = new Length(measure.TimeSignature.Length())
				};
				measure.Notes.Add(n);
				// A whole-measure rest whose type lands at or above Breve also needs FixRests.
				if (n.Length.Type >= LengthType.Breve)
					foundRestShorterThan2048th[staffInd] = true;
			}
			measure.FixOverflowsAndUnderflows();//fix measure overflows and underflows
			if (foundRestShorterThan2048th[staffInd])
				measure.FixRests(0, -1);
			if (foundNoteLongerThan1[staffInd])
				measure.FixLongNotes();
			staffInd++;
		}
	}
	
	
	/// <summary>
	/// Returns a direction's sound tempo rounded to three decimals. Otherwise it returns the
	/// metronome's per-minute value times the beat unit's ToFloatValue, or else 0; a per-minute
	/// value that cannot be parsed yields 0.
	/// </summary>
	private static float GetBpmFromXmlMeasure(MeasureDirection direction) {
		if (direction.Sound != null && direction.Sound.tempo != 0f)
			return (float) Math.Round(direction.Sound.tempo, 3, MidpointRounding.AwayFromZero);
		else if (direction.DirectionType?.Metronome != null) {
			Metronome metronome = direction.DirectionType.Metronome;
			return ParsePerMinute(metronome.PerMinute) * GetLengthValueFromNoteType(metronome.BeatUnit);
		}
		return 0;
	}
	
	/// <summary>
	/// Fifths outside -7..7 are shifted by the nearest multiple of 12: 9 becomes 9 - 12 = -3, and
	/// -8 becomes -8 + 12 = 4. Any mode other than major or minor yields major with the fifths set
	/// to 0.
	/// </summary>
	private static KeySignature GetKeySignatureFromKeyNode(MusicXml.Domain.Key keyNode) {
		int fifths = keyNode.Fifths;
		if (Mathf.Abs(fifths) > 7)
			fifths -= (int)(12f * Mathf.Round(fifths / 12f));   //get flats/sharps in range -7 - 7

		KeySignatureMode mode;
		if (keyNode.Mode == "major")
			mode = KeySignatureMode.Major;
		else if (keyNode.Mode == "minor")
			mode = KeySignatureMode.Minor;
		else {
			mode = KeySignatureMode.Major;
			fifths = 0;
		}
		return new KeySignature(mode, fifths) ;
	}
	
	/// <summary>
	/// Maps sign and line to a ClefType, with TAB and percussion falling back to treble. Any other
	/// sign or line throws UnknownClefException with the current measureIndex.
	/// </summary>
	private static Clef GetClefFromXmlClefNode(MusicXml.Domain.Clef xmlClef) {
		string xmlClefType = xmlClef.Sign;
		int xmlLine = xmlClef.Line;
		ClefType clefType;

		if (xmlClefType == "G") {
			if (xmlLine == 2)
				clefType = ClefType.Treble;
			else if (xmlLine == 1)
				clefType = ClefType.FrenchViolin;
			else
				throw new UnknownClefException(measureIndex);
		}
		else if (xmlClefType == "F") {
			if (xmlLine == 4)
				clefType = ClefType.Bass;
			else if (xmlLine == 3)
				clefType = ClefType.BaritoneF;
			else if (xmlLine == 5)
				clefType = ClefType.SubBass;
			else
				throw new UnknownClefException(measureIndex);
		}
		else if (xmlClefType == "C") {
			if (xmlLine == 3)
				clefType = ClefType.Alto;
			else if (xmlLine == 4)
				clefType = ClefType.Tenor;
			else if (xmlLine == 5)
				clefType = ClefType.BaritoneC;
			else if (xmlLine == 2)
				clefType = ClefType.MezzoSoprano;
			else if (xmlLine == 1)
				clefType = ClefType.Soprano;
			else
				throw new UnknownClefException(measureIndex);
		}
		else if (xmlClefType == "TAB") {
			clefType = ClefType.Treble;
		}
		else if (xmlClefType == "percussion") {
			clefType = ClefType.Treble;
		}
		else
			throw new UnknownClefException(measureIndex);
		return new Clef(clefType, xmlClef.OctaveChange);
	}
	
	/// <summary>
	/// Splits the measure's last note into NDots + 1 tied pieces, where piece i uses the written
	/// type minus i. With two dots the note becomes type, type - 1 and type - 2. Piece 0 overwrites
	/// the existing note. Later pieces are copies of a snapshot taken before any change, appended
	/// after it.
	/// </summary>
	private static void ProcessMultipleDottedNotes(Measure measure, MusicXml.Domain.Note xmlNote) {
		//assuming single dotted notes would be interpreted correctly by MusicXML

		Note note = measure.Notes.Last();
		Note copyNote = new Note(measure.Notes.Last());
		for (int i = 0; i <= xmlNote.NDots; i++) {
			if (i > 0)
				note = new Note(copyNote);
				
			TimeModification timeModification = null;
			if (xmlNote.TimeModification != null)
				timeModification = new TimeModification(xmlNote.TimeModification.NormalNotes, xmlNote.TimeModification.ActualNotes);
				
			LengthType lengthType = GetLengthTypeFromXmlTypeString(xmlNote.Type);
			// Throws when type minus NDots would fall below enum value 0.
			if ((int)lengthType < xmlNote.NDots) {
				throw new NoteTooShortException(512f, false);
			}
			lengthType -= i;
			float lengthValue = lengthType.ToFloatValue();
			note.Length = new Length(lengthValue, lengthType, false, timeModification);
			// Chord members get the same length as the main note of their piece.
			if (note.IsChord) {
				for (int j = 0; j < note.ChordNotes.Count; j ++) {
					note.ChordNotes[j].Length = new Length(lengthValue, lengthType, false, timeModification);
				}
			}
			// Ties chain the pieces: the first piece starts a tie, the last ends it, and middle
			// pieces do both. Slur start stays only on the first piece and slur end only on the
			// last. Rests get neither.
			if (!note.IsRest) {
				int notesCount = note.GetNoteCount();
				for (int j = 0; j < notesCount; j++) {
					Note n = note.GetNote(j);
					if (i == 0)
						n.IsStartOfTie = true;
					else if (i == xmlNote.NDots)
						n.IsEndOfTie = true;
					else {
						n.IsStartOfTie = true;
						n.IsEndOfTie = true;
					}
				}
				if (i == 0)
					note.IsEndOfSlur = false;
				else if (i == xmlNote.NDots)
					note.IsStartOfSlur = false;
				else {
					note.IsStartOfSlur = false;
					note.IsEndOfSlur = false;
				}
			}
			if (i > 0) {
				measure.Notes.Add(note);
			}
		}
	}
	
	private static float GetLengthValueFromNoteType(string type) {
		return GetLengthTypeFromXmlTypeString(type).ToFloatValue();
	}
	
	/// <summary>
	/// Both 'long' and 'longa' are accepted, as are '32nd' and '32th'. Any other string, including
	/// an empty one, throws.
	/// </summary>
	private static LengthType GetLengthTypeFromXmlTypeString(string type) {
		switch (type) {
			case "maxima":
				return LengthType.Maxima;
			case "long":
			case "longa":
				return LengthType.Longa;
			case "breve":
				return LengthType.Breve;
			case "whole":
				return LengthType.Whole;
			case "half":
				return LengthType.Half;
			case "quarter":
				return LengthType.Quarter;
			case "eighth":
				return LengthType.Eighth;
			case "16th":
				return LengthType.Sixteenth;
			case "32nd":
			case "32th":
				return LengthType.ThirtySecond;
			case "64th":
				return LengthType.SixtyFourth;
			default:
				throw new Exception("getLengthTypeFromString called with unknown type \"" + type + "\"");
		}
	}
	
	
	/// <summary>
	/// Builds one Note from tie and slur flags, the rest flag, the length and the pitch. The
	/// measure is read only for its time signature, when a rest has an empty type.
	/// </summary>
	private static Note ConvertNote(MusicXml.Domain.Note xmlNote, Measure measure) {
		elementIndex++;
		Note note = new Note();
		
		if (xmlNote.Ties != null) {
			foreach (Tie tie in xmlNote.Ties) {
				if (tie.Type == "start") {
					note.IsStartOfTie = true;
				}
				else if (tie.Type == "stop") {
					note.IsEndOfTie = true;
				}
			}
		}
		note.IsRest = xmlNote.IsRest;
		TimeModification timeModification = null;
		if (xmlNote.TimeModification != null)
			timeModification = new TimeModification(xmlNote.TimeModification.NormalNotes, xmlNote.TimeModification.ActualNotes);

		LengthType type;
		float lengthValue;
		bool isDotted;
		// A rest with no type fills the measure. The code checks whether the measure length, or
		// that length divided by 1.5, lies closer to a standard length value. If the divided value
		// fits better, the rest takes that shorter type as dotted.
		if (note.IsRest && xmlNote.Type == "") {//special case - skip length detection and try to detect if it's a triplet
			lengthValue = measure.TimeSignature.Length();
			LengthType wholeMeasureLengthType = LengthTypeExtensions.LengthFromFloatValue(lengthValue).Type;
			LengthType wholeMeasureTripletLengthType = LengthTypeExtensions.LengthFromFloatValue(lengthValue / 1.5f).Type;
			isDotted = Mathf.Abs(lengthValue / 1.5f - wholeMeasureTripletLengthType.ToFloatValue()) <
			           Mathf.Abs(lengthValue - wholeMeasureLengthType.ToFloatValue());
			if (isDotted)
				type = wholeMeasureTripletLengthType;
			else
				type = wholeMeasureLengthType;
		}
		else {
			// The base value is scaled by the tuplet's Value when one is present, then by 1.5 for
			// exactly one dot. More dots are handled later by ProcessMultipleDottedNotes.
			type = GetLengthTypeFromXmlTypeString(xmlNote.Type);
			lengthValue = type.ToFloatValue();
			if (timeModification != null) {
				lengthValue *= timeModification.Value;
			}
			if (xmlNote.NDots == 1) {
				lengthValue *= 1.5f;
			}
			isDotted = xmlNote.NDots == 1;
		}
		note.Length = new Length(lengthValue, type, isDotted, timeModification);

		if (xmlNote.Pitch != null) {
			// The step's first character gives the tone index, from C as 0 up to B as 6.
			// Alterations beyond one sharp or flat go through SimplifyPitch.
			note.Pitch = new Pitch(xmlNote.Pitch.Octave, ToneNameToTone(xmlNote.Pitch.Step[0]), xmlNote.Pitch.Alter);
			if (Mathf.Abs(note.Pitch.Alter) > 1)
				note.Pitch.SimplifyPitch();
		}

		if (xmlNote.Notations != null) {
			Notations xmlNotations = xmlNote.Notations;
			if (xmlNotations.Slur != null) {
				// A continue slur sets no flag.
				if (xmlNotations.Slur.Type == "start") {
					note.IsStartOfSlur = true;
				}
				else if (xmlNotations.Slur.Type == "continue") {
				}
				else if (xmlNotations.Slur.Type == "stop") {
					note.IsEndOfSlur = true;
				}
			}
		}

		return note;
	}
	
	private static int ToneNameToTone(char step) {
		switch (step) {
			case 'C':
				return 0;
			case 'D':
				return 1;
			case 'E':
				return 2;
			case 'F':
				return 3;
			case 'G':
				return 4;
			case 'A':
				return 5;
			case 'B':
				return 6;
			default:
				throw new Exception("toneNameToTone called with unknown tone name \"" + step + "\"");
		}
	}
	

	/// <summary>
	/// Decodes the five predefined XML entities, with &amp;amp; replaced last so that
	/// '&amp;amp;lt;' ends as '&amp;lt;' rather than '&lt;'. Null passes through.
	/// </summary>
	private static string ReplaceUnsupportedCharacters(string str) {
		if (str == null)
			return null;
		return str.Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
	}
	
	/// <summary>
	/// Accepts a single number or a dash-separated range. For a single number, a failed parse (-1)
	/// or a non-positive value gives 0. Example: '60-72' splits into '60' and '72' and yields 66.
	/// </summary>
	private static float ParsePerMinute(string perMinute) {
		int dashIndex = perMinute.IndexOf('-');
		if (dashIndex < 0) {
			float val = ParsePerMinuteNumber(perMinute);
			if (val > 0)
				return val;
			return 0;
		}
		else
			return ParsePerMinuteRange(perMinute.Substring(0, dashIndex).Trim(),
				perMinute.Substring(dashIndex+1, perMinute.Length - dashIndex - 1).Trim());
	}
	
	/// <summary>
	/// Keeps the first run of digits together with its separator. Leading non-digits are blanked,
	/// and the first other character after a digit blanks the rest. Example: '96,5 bpm' becomes
	/// '96.5' and parses to 96.5. Only the last separator survives, so '1.000,5' gives 1000.5.
	/// Returns -1 when nothing parses.
	/// </summary>
	private static float ParsePerMinuteNumber(string perMinuteValue) {
		int separatorIndex = -1;
		bool digitFound = false;
		char[] perMinuteChars = perMinuteValue.ToCharArray();
		CultureInfo cultureInfo = CultureInfo.InvariantCulture;
		for (int charIndex = 0; charIndex < perMinuteChars.Length; charIndex++) {
			char currentChar = perMinuteChars[charIndex];
			if (char.IsDigit(currentChar)) {
				digitFound = true;
				continue;
			}
			if (floatingPointSeparators.Contains(currentChar)) {
				separatorIndex = charIndex;
			}
			else if (!char.IsDigit(currentChar)) {
				if (digitFound) {
					while (charIndex < perMinuteChars.Length)
						perMinuteChars[charIndex++] = ' ';
					break;
				}
			}
			perMinuteChars[charIndex] = ' ';
		}
		if (separatorIndex > -1) {
			perMinuteChars[separatorIndex] = '.';
			cultureInfo = CultureInfo.InvariantCulture;//country that uses decimal point as the float separator
		}
		if (!float.TryParse(Regex.Replace(new string(perMinuteChars), @"\s", ""),
			NumberStyles.Float|NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite, cultureInfo, out float outputVal))
			return -1;
		return outputVal;
	}
	
	/// <summary>
	/// Averages the two ends when both parse, with 0 counting as parsed. If only one end parses,
	/// that end is returned, and if neither does, 0. Example: 'abc' and '80' give -1 and 80, so the
	/// result is 80.
	/// </summary>
	private static float ParsePerMinuteRange(string first, string second) {
		float firstVal = ParsePerMinuteNumber(first);
		float secondVal = ParsePerMinuteNumber(second);
		if (firstVal >= 0 && secondVal >= 0)
			return (firstVal + secondVal)/2;
		if (firstVal < 0 && secondVal < 0)
			return 0;
		if (firstVal > secondVal)
			return firstVal;
		return secondVal;
	}


	/// <summary>
	/// For each measure index, takes the first non-zero Bpm on the first staff of each part in part
	/// order. Failing that, it carries the previous tempo forward or uses DefaultBeatsPerMinute,
	/// then writes the value to every staff. Example: tempos 0, 120, 0 become 100, 120, 120. The
	/// measure count comes from the first staff.
	/// </summary>
	private static void FixBpms(Score score) {
		int lastMeasureIndex = score.AllStaves[0].Measures.Count;
		float lastBpm = 0f;
		for (int measureIndex = 0; measureIndex < lastMeasureIndex; measureIndex++) {
			float bpm = 0f;
			foreach (Part part in score.Parts) {
				Measure measure = part.Staves[0].Measures[measureIndex];
				if (measure.Bpm != 0) {
					bpm = measure.Bpm;
					break;
				}
			}
			if (bpm == 0)
				bpm = lastBpm > 0 ? lastBpm : DefaultBeatsPerMinute;
			foreach (Part part in score.Parts) {
				foreach (Staff staff in part.Staves) {
					staff.Measures[measureIndex].Bpm = bpm;
				}
			}
			lastBpm = bpm;
		}
	}
}
