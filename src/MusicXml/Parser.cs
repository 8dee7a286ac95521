/*
 * Defines the exceptions for an imported MusicXML document that lacks a required element or
 * attribute. Every concrete type derives from the abstract MusicXMLParserException, so one catch
 * of the base covers them all. Each constructor looks up a localized message through Language.Get,
 * fills in where the problem is (part id, measure number, note number) with string.Format, and
 * passes the result to the base, which appends the localized import-failed text. The types carry
 * no data beyond that message, so a caller that needs the location has only the text to read it
 * from.
 */
using System;

namespace MusicXml
{
    public abstract class MusicXMLParserException : Exception
    {
        /// <summary>
        /// The final message is the specific text, a space, then the general import-failed text; a
        /// missing clef, for example, yields the clef message followed by the failure notice.
        /// </summary>
        public MusicXMLParserException(string message) : base(message + " " + Language.Get("msg-import-failed")) { }
    }

    public class ParserPartListMissingException : MusicXMLParserException
    {
        /// <summary>
        /// The part-list and score-part exceptions take no arguments, so their localized text is
        /// used without formatting.
        /// </summary>
        public ParserPartListMissingException() : base(Language.Get("msg-error-parser-score-parts-list-node-missing")) { } 
    }

    public class ParserScorePartsMissingException : MusicXMLParserException
    {
        public ParserScorePartsMissingException() : base(Language.Get("msg-error-parser-score-part-missing")) { } 
    }

    public class ParserScorePartIdMissingException : MusicXMLParserException
    {
        public ParserScorePartIdMissingException() : base(Language.Get("msg-error-parser-score-part-attributes-missing")) { } 
    }

    public class ParserPartwisePartsMissingException : MusicXMLParserException
    {
        public ParserPartwisePartsMissingException() : base(Language.Get("msg-error-parser-score-part-nodes-missing")) { } 
    }

    public class ParserPartwisePartIdMissingException : MusicXMLParserException
    {
        public ParserPartwisePartIdMissingException() : base(Language.Get("msg-error-parser-score-part-nodes-attributes-missing")) { } 
    }

    public class ParserPartsDontMatchScorePartsInPartListException : MusicXMLParserException
    {
        /// <summary>
        /// The message carries no ids, so it does not say which part differs.
        /// </summary>
        public ParserPartsDontMatchScorePartsInPartListException() : base(Language.Get("msg-error-parser-score-part-ids-dont-match-part-list")) { } 
    }

    public class ParserPartwiseMeasuresMissingException : MusicXMLParserException
    {
        /// <summary>
        /// The part id fills placeholder {0} of the localized text.
        /// </summary>
        public ParserPartwiseMeasuresMissingException(string partId) : base(string.Format(Language.Get("msg-error-parser-measure-nodes-missing"), partId)) { } 
    }

    public class ParserTimewiseMeasuresMissingException : MusicXMLParserException
    {
        public ParserTimewiseMeasuresMissingException() : base(Language.Get("msg-error-parser-score-measure-nodes-missing")) { } 
    }

    public class ParserTimewisePartsMissingException : MusicXMLParserException
    {
        /// <summary>
        /// These measure-level exceptions are located by measure number alone, which fills {0}.
        /// </summary>
        public ParserTimewisePartsMissingException(int measureNumber) : base(string.Format(Language.Get("msg-error-parser-part-nodes-missing"), measureNumber)) { } 
    }

    public class ParserTimewisePartIdMissingException : MusicXMLParserException
    {
        public ParserTimewisePartIdMissingException(int measureNumber) : base(string.Format(Language.Get("msg-error-parser-part-nodes-attributes-missing"), measureNumber)) { } 
    }

    public class ParserMeasureAttributesMissingException : MusicXMLParserException
    {
        /// <summary>
        /// Part id fills {0} and measure number {1}; the divisions, time-signature and clef
        /// exceptions below use the same order.
        /// </summary>
        public ParserMeasureAttributesMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-measure-nodes-attributes-missing"), partId, measureNumber)) { } 
    }

    public class ParserDivisionsMissingException : MusicXMLParserException
    {
        /// <summary>
        /// If a localized text refers to a placeholder with no matching argument, string.Format
        /// throws FormatException while the exception is being built.
        /// </summary>
        public ParserDivisionsMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-divisions-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserTimeSignatureMissingException : MusicXMLParserException
    {
        public ParserTimeSignatureMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-time-signature-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserTimeSignatureNBeatsMissingException : MusicXMLParserException
    {
        public ParserTimeSignatureNBeatsMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-time-signature-nbeats-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserTimeSignatureBeatTypeMissingException : MusicXMLParserException
    {
        public ParserTimeSignatureBeatTypeMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-time-signature-beat-type-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserClefMissingException : MusicXMLParserException
    {
        public ParserClefMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-clef-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserClefSignMissingException : MusicXMLParserException
    {
        public ParserClefSignMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-clef-symbol-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserClefLineMissingException : MusicXMLParserException
    {
        public ParserClefLineMissingException(string partId, int measureNumber) : base(string.Format(Language.Get("msg-error-parser-clef-line-node-missing"), partId, measureNumber)) { } 
    }

    public class ParserNoteDurationMissingException : MusicXMLParserException
    {
        /// <summary>
        /// The note number is passed first, then part id and measure number, so in these note texts
        /// {0} is the note, {1} the part and {2} the measure, unlike the constructor's parameter
        /// order.
        /// </summary>
        public ParserNoteDurationMissingException(string partId, int measureNumber, int noteNumber) : base(string.Format(Language.Get("msg-error-parser-note-duration-missing"), noteNumber, partId, measureNumber)) { } 
    }

    public class ParserNotePitchMissingException : MusicXMLParserException
    {
        /// <summary>
        /// Same argument order as the duration exception: note number, part id, measure number.
        /// </summary>
        public ParserNotePitchMissingException(string partId, int measureNumber, int noteNumber) : base(string.Format(Language.Get("msg-error-parser-note-pitch-missing"), noteNumber, partId, measureNumber)) { } 
    }

    public class ParserNotePitchStepMissingException : MusicXMLParserException
    {
        public ParserNotePitchStepMissingException(string partId, int measureNumber, int noteNumber) : base(string.Format(Language.Get("msg-error-parser-note-pitch-step-missing"), noteNumber, partId, measureNumber)) { } 
    }

    public class ParserNotePitchOctaveMissingException : MusicXMLParserException
    {
        public ParserNotePitchOctaveMissingException(string partId, int measureNumber, int noteNumber) : base(string.Format(Language.Get("msg-error-parser-note-pitch-octave-missing"), noteNumber, partId, measureNumber)) { } 
    }
}
