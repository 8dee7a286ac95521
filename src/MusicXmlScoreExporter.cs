using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using MusicXml.Domain;

/// <summary>
/// Turns a score into the MusicXML domain that MusicXmlWriter writes, the reverse of
/// MusicXmlScoreImporter: one part element per part, the staves of a part told apart by the notes'
/// staff numbers. Attributes and tempo directions are written where they change; the writer
/// writes text as it is given, so all text is escaped here.
/// </summary>
public static class MusicXmlScoreExporter {
	private const int DrumsMidiChannel = 10;

	public static ScorePartWise Export(Score score, int divisions) {
		ScorePartWise xmlScore = new ScorePartWise() {
			Work = new Work() { WorkTitle = Escape(score.Title) },
			Identification = new Identification() {
				Creator = new Creator() { Type = "composer", Value = Escape(score.Author) },
				Encoding = new Encoding() {
					Software = Escape(Language.Get("app-name") + " " + Cyrolia.Version.AsString),
					EncodingDate_Surrogate = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
				}
			},
			PartList = new PartList() { ScoreParts = new List<ScorePart>() },
			Parts = new List<PartWisePart>()
		};

		// Channels run 1 to 16 as in the MIDI export: 10 is left to drum parts, and past 16 they
		// start again from 1.
		int channel = 0;
		for (int partIndex = 0; partIndex < score.Parts.Count; partIndex++) {
			Part part = score.Parts[partIndex];
			string id = "P" + (partIndex + 1);
			MidiInstrument midiInstrument = new MidiInstrument() { Id = id + "-I1" };
			if (part.Instrument == PartInstrumentType.DrumKit) {
				midiInstrument.MidiChannel = DrumsMidiChannel;
				midiInstrument.MidiProgram = 1;
			}
			else {
				channel = channel % 16 + 1;
				if (channel == DrumsMidiChannel)
					channel++;
				midiInstrument.MidiChannel = channel;
				midiInstrument.MidiProgram = (int)part.Instrument + 1;
			}
			xmlScore.PartList.ScoreParts.Add(new ScorePart() {
				Id = id,
				PartName = Escape(part.Name),
				PartAbbreviation = Escape(part.AbbreviatedName),
				MidiInstrument = midiInstrument
			});

			PartWisePart xmlPart = new PartWisePart() { Id = id, Measures = new List<MeasurePartWise>() };
			for (int measureIndex = 0; measureIndex < part.Staves[0].Measures.Count; measureIndex++)
				xmlPart.Measures.Add(ConvertMeasure(part, measureIndex, divisions));
			xmlScore.Parts.Add(xmlPart);
		}
		return xmlScore;
	}

	private static MeasurePartWise ConvertMeasure(Part part, int measureIndex, int divisions) {
		MeasurePartWise xmlMeasure = new MeasurePartWise() { Number = measureIndex + 1 };
		Measure measure = part.Staves[0].Measures[measureIndex];
		Measure previousMeasure = measureIndex > 0 ? part.Staves[0].Measures[measureIndex - 1] : null;

		// The key and time of the first staff stand for the part; clefs are given per staff.
		MeasureAttributes attributes = new MeasureAttributes() { NStaves = part.Staves.Count };
		if (previousMeasure == null)
			attributes.Divisions = divisions;
		if (previousMeasure == null || !measure.KeySignature.Equals(previousMeasure.KeySignature))
			attributes.Key = new Key() { Fifths = measure.KeySignature.Fifths, Mode = measure.KeySignature.Mode == KeySignatureMode.Minor ? "minor" : "major" };
		if (previousMeasure == null || !measure.TimeSignature.Equals(previousMeasure.TimeSignature))
			attributes.Time = new Time() { Beats = measure.TimeSignature.NBeats, BeatType = measure.TimeSignature.Beat };
		for (int staffIndex = 0; staffIndex < part.Staves.Count; staffIndex++) {
			Clef clef = part.Staves[staffIndex].Measures[measureIndex].Clef;
			if (previousMeasure == null || !clef.Equals(part.Staves[staffIndex].Measures[measureIndex - 1].Clef))
				attributes.Clefs.Add(ConvertClef(clef, staffIndex + 1));
		}
		if (previousMeasure == null || attributes.Key != null || attributes.Time != null || attributes.Clefs.Count > 0)
			xmlMeasure.Attributes = new List<MeasureAttributes>() { attributes };

		xmlMeasure.Barlines = ConvertBarlines(part.Staves[0].Measures, measureIndex);

		if (previousMeasure == null || measure.Bpm != previousMeasure.Bpm) {
			xmlMeasure.Directions = new List<MeasureDirection>() {
				new MeasureDirection() {
					DirectionType = new DirectionType() {
						Metronome = new Metronome() { BeatUnit = "quarter", PerMinute = measure.Bpm.ToString(CultureInfo.InvariantCulture) }
					},
					Sound = new Sound() { tempo = measure.Bpm }
				}
			};
		}

		for (int staffIndex = 0; staffIndex < part.Staves.Count; staffIndex++) {
			Measure staffMeasure = part.Staves[staffIndex].Measures[measureIndex];
			int staffNumber = part.Staves.Count > 1 ? staffIndex + 1 : 0;
			List<IndexRange> tuplets = staffMeasure.CalculateTuplets();
			List<BeamGroup> beamGroups = staffMeasure.CalculateBeams();
			for (int noteIndex = 0; noteIndex < staffMeasure.Notes.Count; noteIndex++) {
				Note note = staffMeasure.Notes[noteIndex];
				string tupletType = null;
				if (tuplets.Exists(t => t.First == noteIndex))
					tupletType = "start";
				else if (tuplets.Exists(t => t.Last == noteIndex))
					tupletType = "stop";

				// A note alone on its first beam level keeps its flag and is not beamed.
				BeamGroup beamGroup = null;
				IndexRange beamed = null;
				foreach (BeamGroup group in beamGroups) {
					IndexRange range = group.Contains(1) ? group[1].Find(r => r.First <= noteIndex && noteIndex <= r.Last) : null;
					if (range != null && range.Length > 1) {
						beamGroup = group;
						beamed = range;
					}
				}

				// Stems as the sheet draws them: one direction for a beamed group, none from whole
				// notes up.
				string stem = null;
				if (!note.IsRest && note.Length.Type < LengthType.Whole) {
					bool isStemDown = beamed != null ? Staff.AreStemsDown(staffMeasure.Notes, beamed.First, beamed.Last, staffMeasure.Clef) : Staff.IsStemDown(note, staffMeasure.Clef);
					stem = isStemDown ? "down" : "up";
				}

				// A chord is written as its tones, all but the first marked as chord tones; the
				// chord's slur goes on its first tone.
				for (int i = 0; i < note.GetNoteCount(); i++) {
					MusicXml.Domain.Note xmlNote = ConvertNote(note, i, divisions, staffNumber, i == 0 ? tupletType : null);
					xmlNote.IsChordTone = i > 0;
					xmlNote.Stem = stem;
					if (beamGroup != null)
						xmlNote.Beams = ConvertBeams(beamGroup, noteIndex);
					xmlMeasure.MeasureElements.Add(xmlNote);
				}
			}
		}
		return xmlMeasure;
	}

	private static MusicXml.Domain.Clef ConvertClef(Clef clef, int number) {
		MusicXml.Domain.Clef xmlClef = new MusicXml.Domain.Clef() { Number = number, OctaveChange = clef.OctaveChange };
		switch (clef.ClefType) {
			case ClefType.Treble: xmlClef.Sign = "G"; xmlClef.Line = 2; break;
			case ClefType.FrenchViolin: xmlClef.Sign = "G"; xmlClef.Line = 1; break;
			case ClefType.Bass: xmlClef.Sign = "F"; xmlClef.Line = 4; break;
			case ClefType.BaritoneF: xmlClef.Sign = "F"; xmlClef.Line = 3; break;
			case ClefType.SubBass: xmlClef.Sign = "F"; xmlClef.Line = 5; break;
			case ClefType.Alto: xmlClef.Sign = "C"; xmlClef.Line = 3; break;
			case ClefType.Tenor: xmlClef.Sign = "C"; xmlClef.Line = 4; break;
			case ClefType.BaritoneC: xmlClef.Sign = "C"; xmlClef.Line = 5; break;
			case ClefType.MezzoSoprano: xmlClef.Sign = "C"; xmlClef.Line = 2; break;
			case ClefType.Soprano: xmlClef.Sign = "C"; xmlClef.Line = 1; break;
		}
		return xmlClef;
	}

	/// <summary>
	/// One beam per level the note is beamed on. A level whose beam holds the note alone is a hook,
	/// forward at the start of the group and backward elsewhere.
	/// </summary>
	private static List<Beam> ConvertBeams(BeamGroup beamGroup, int noteIndex) {
		List<Beam> beams = new List<Beam>();
		int groupStart = beamGroup[1].Find(r => r.First <= noteIndex && noteIndex <= r.Last).First;
		// Levels are 1-based and contiguous from 1.
		for (int level = 1; beamGroup.Contains(level); level++) {
			IndexRange range = beamGroup[level].Find(r => r.First <= noteIndex && noteIndex <= r.Last);
			if (range == null)
				continue;
			string type;
			if (range.First == range.Last)
				type = noteIndex == groupStart ? "forward hook" : "backward hook";
			else if (noteIndex == range.First)
				type = "begin";
			else if (noteIndex == range.Last)
				type = "end";
			else
				type = "continue";
			beams.Add(new Beam() { Number = level, Type = type });
		}
		return beams.Count > 0 ? beams : null;
	}

	/// <summary>
	/// A repeat start opens the measure and a repeat end closes it. An ending starts on its first
	/// measure and stops on its last; the second ending is left open (discontinue), as it has no
	/// repeat after it.
	/// </summary>
	private static List<Barline> ConvertBarlines(List<Measure> measures, int measureIndex) {
		Measure measure = measures[measureIndex];
		int ending = measure.RepeatEndingNumber;
		bool endingStarts = ending > 0 && (measureIndex == 0 || measures[measureIndex - 1].RepeatEndingNumber != ending);
		bool endingStops = ending > 0 && (measureIndex == measures.Count - 1 || measures[measureIndex + 1].RepeatEndingNumber != ending);
		List<Barline> barlines = new List<Barline>();
		if (measure.HasRepeatStart || endingStarts) {
			barlines.Add(new Barline() {
				Location = "left",
				BarStyle = measure.HasRepeatStart ? "heavy-light" : null,
				Ending = endingStarts ? new Ending() { Number = ending, Type = "start" } : null,
				Repeat = measure.HasRepeatStart ? new Repeat() { Direction = "forward" } : null
			});
		}
		if (measure.HasRepeatEnd || endingStops) {
			barlines.Add(new Barline() {
				Location = "right",
				BarStyle = measure.HasRepeatEnd ? "light-heavy" : null,
				Ending = endingStops ? new Ending() { Number = ending, Type = measure.HasRepeatEnd ? "stop" : "discontinue" } : null,
				Repeat = measure.HasRepeatEnd ? new Repeat() { Direction = "backward" } : null
			});
		}
		return barlines.Count > 0 ? barlines : null;
	}

	/// <summary>
	/// One tone of a note (the note itself when it is no chord); length and slur come from the
	/// note, pitch and ties from the tone.
	/// </summary>
	private static MusicXml.Domain.Note ConvertNote(Note note, int toneIndex, int divisions, int staffNumber, string tupletType) {
		Note tone = note.GetNote(toneIndex);
		Length length = note.Length;
		string type = ToXmlTypeString(length.Type);
		MusicXml.Domain.Note xmlNote = new MusicXml.Domain.Note() {
			IsRest = note.IsRest,
			Duration = (int)Math.Round(length.Value * divisions),
			Type = type,
			NDots = length.IsDotted ? 1 : 0,
			Staff = staffNumber
		};
		if (!note.IsRest)
			xmlNote.Pitch = new MusicXml.Domain.Pitch() { Step = "CDEFGAB"[tone.Pitch.Step].ToString(), Alter = tone.Pitch.Alter, Octave = tone.Pitch.Octave };
		if (length.TimeModification != null && length.TimeModification.IsTuplet()) {
			xmlNote.TimeModification = new MusicXml.Domain.TimeModification() {
				ActualNotes = length.TimeModification.Denominator,
				NormalNotes = length.TimeModification.Numerator,
				NormalType = type
			};
		}

		Notations notations = new Notations();
		if (tone.IsEndOfTie) {
			xmlNote.Ties.Add(new Tie() { Type = "stop" });
			notations.Tied.Add(new Tied() { Type = "stop" });
		}
		if (tone.IsStartOfTie) {
			xmlNote.Ties.Add(new Tie() { Type = "start" });
			notations.Tied.Add(new Tied() { Type = "start" });
		}
		// A note holds one slur: where one slur ends and the next starts, the end is kept.
		if (toneIndex == 0) {
			if (note.IsEndOfSlur)
				notations.Slur = new Slur() { Type = "stop" };
			else if (note.IsStartOfSlur)
				notations.Slur = new Slur() { Type = "start" };
		}
		if (tupletType != null)
			notations.Tuplet = new Tuplet() { Type = tupletType, Number = 1, HasBracket_Surrogate = "yes" };
		if (notations.Slur != null || notations.Tied.Count > 0 || notations.Tuplet != null)
			xmlNote.Notations = notations;
		return xmlNote;
	}

	private static string ToXmlTypeString(LengthType type) {
		switch (type) {
			case LengthType.Maxima: return "maxima";
			case LengthType.Longa: return "long";
			case LengthType.Breve: return "breve";
			case LengthType.Whole: return "whole";
			case LengthType.Half: return "half";
			case LengthType.Quarter: return "quarter";
			case LengthType.Eighth: return "eighth";
			case LengthType.Sixteenth: return "16th";
			case LengthType.ThirtySecond: return "32nd";
			case LengthType.SixtyFourth: return "64th";
			case LengthType.HundredTwentyEighth: return "128th";
			case LengthType.TwoHundredFiftySixth: return "256th";
			default:
				throw new Exception("ToXmlTypeString called with unknown type \"" + type + "\"");
		}
	}

	private static string Escape(string text) {
		return text == null ? "" : SecurityElement.Escape(text);
	}
}
