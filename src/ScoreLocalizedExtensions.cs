/*
 * Converts score enum values and key signatures into display text by looking up translation keys
 * with Language.Get, with one static extension class per type. The key signature name is assembled
 * in steps: a format string and a lowercase-minor flag are chosen from the active note-naming
 * setting, the tonic name comes from the fifths count and mode through
 * UserSettings.Active.GetLocalizedSemitoneNameOf, and the localized mode name fills the second
 * slot. Unlisted enum values and out-of-range fifths throw, except for length types, which yield
 * null instead.
 */
using System;

public static class ClefTypeLocalizedExtensions
{

    /// <summary>
    /// Maps each of the ten clef values to its own translation key; any other value throws a plain
    /// Exception naming the enum type and value, so a new ClefType member needs both a case here
    /// and a matching language entry.
    /// </summary>
    public static string
    ToLocalizedName(
        this ClefType clefType )
    {
        switch ( clefType ) {

            case ClefType.Treble:
                return Language.Get( "clef-treble" );
            case ClefType.FrenchViolin:
                return Language.Get( "clef-french-violin" );
            case ClefType.Bass:
                return Language.Get( "clef-bass" );
            case ClefType.BaritoneF:
                return Language.Get( "clef-baritone-f" );
            case ClefType.SubBass:
                return Language.Get( "clef-sub-bass" );
            case ClefType.Alto:
                return Language.Get( "clef-alto" );
            case ClefType.Tenor:
                return Language.Get( "clef-tenor" );
            case ClefType.BaritoneC:
                return Language.Get( "clef-baritone-c" );
            case ClefType.MezzoSoprano:
                return Language.Get( "clef-mezzo-soprano" );
            case ClefType.Soprano:
                return Language.Get( "clef-soprano" );

            default: throw new Exception( $"Unknown {clefType.GetType()} {clefType}" );
        }
    }

}

public static class KeySignatureLocalizedExtensions
{

    /// <summary>
    /// Builds the full key name in three steps: pick the format and minor flag for the current
    /// note-naming system, get the tonic name from ToLocalizedFifthsName, then fill the format with
    /// the tonic as argument 0 and the localized mode name as argument 1.
    /// </summary>
    public static string
    ToLocalizedKeySignatureName(
        this KeySignature keySignature )
    {
        string key_sig_fmt, minor_in_lc;
        // The setting is read on every call, so a change of note-naming system affects the next
        // name built without any cached state.
        NoteNames noteNames = UserSettings.Active.NoteNames;
        switch ( noteNames ) {
            case NoteNames.CDEFGAB:
                key_sig_fmt = Language.Get( "key-signature-format-cdeb" );
                minor_in_lc = Language.Get( "key-signature-lowercase-minor-cdeb" );
            break;
            case NoteNames.CDEFGAH:
                key_sig_fmt = Language.Get( "key-signature-format-cdeh" );
                minor_in_lc = Language.Get( "key-signature-lowercase-minor-cdeh" );
            break;
            case NoteNames.DoReMiFaSolLaSi:
                key_sig_fmt = Language.Get( "key-signature-format-doremisi" );
                minor_in_lc = Language.Get( "key-signature-lowercase-minor-doremisi" );
            break;
            case NoteNames.DoReMiFaSolLaTi:
                key_sig_fmt = Language.Get( "key-signature-format-doremiti" );
                minor_in_lc = Language.Get( "key-signature-lowercase-minor-doremiti" );
            break;
            // An unrecognized naming system throws here, before any tonic name is looked up.
            default: throw new Exception( $"Unknown {noteNames.GetType()} {noteNames}" );
        }
        string key_name = keySignature.ToLocalizedFifthsName();
        // Lowercasing applies only to minor keys and only when the translation value is exactly
        // the string "1"; any other value, including an empty one, keeps the tonic's case.
        if ( keySignature.Mode == KeySignatureMode.Minor && minor_in_lc == "1" )
            key_name = key_name.ToLower();
        // string.Format throws a FormatException if a translated format refers to a placeholder
        // index above 1, since only two arguments are passed.
        return string.Format( key_sig_fmt, key_name, keySignature.Mode.ToLocalizedKeySignatureModeName() );
    }

    /// <summary>
    /// Only the sign of Fifths matters: positive gives the sharp name, negative the flat name and
    /// zero the natural name, with no range check on the magnitude.
    /// </summary>
    public static string
    ToLocalizedKeySignatureAccidentalName(
        this KeySignature keySignature )
    {
        if ( keySignature.Fifths > 0 ) return Language.Get( "accidental-sharp" );
        if ( keySignature.Fifths < 0 ) return Language.Get( "accidental-flat" );
        return Language.Get( "accidental-natural" );
    }

    /// <summary>
    /// Returns the tonic name for Fifths from -7 to 7 by passing a fixed pair of numbers to
    /// GetLocalizedSemitoneNameOf; any other count throws ArgumentException. In the major table,
    /// each step up in Fifths adds 4 modulo 7 to the first number, while the second number rises to
    /// 1 at Fifths 6 and 7 and falls to -1 from Fifths -2 downward.
    /// </summary>
    public static string
    ToLocalizedFifthsName(
        this KeySignature keySignature )
    {
        // Every mode other than Major, not only Minor, falls through to the second table.
        if ( keySignature.Mode == KeySignatureMode.Major ) {
            switch ( keySignature.Fifths ) {

                case  7: return UserSettings.Active.GetLocalizedSemitoneNameOf(0, 1);
                case  6: return UserSettings.Active.GetLocalizedSemitoneNameOf(3, 1);
                case  5: return UserSettings.Active.GetLocalizedSemitoneNameOf(6, 0);
                case  4: return UserSettings.Active.GetLocalizedSemitoneNameOf(2, 0);
                case  3: return UserSettings.Active.GetLocalizedSemitoneNameOf(5, 0);
                case  2: return UserSettings.Active.GetLocalizedSemitoneNameOf(1, 0);
                case  1: return UserSettings.Active.GetLocalizedSemitoneNameOf(4, 0);
                case  0: return UserSettings.Active.GetLocalizedSemitoneNameOf(0, 0);
                case -1: return UserSettings.Active.GetLocalizedSemitoneNameOf(3, 0);
                case -2: return UserSettings.Active.GetLocalizedSemitoneNameOf(6,-1);
                case -3: return UserSettings.Active.GetLocalizedSemitoneNameOf(2,-1);
                case -4: return UserSettings.Active.GetLocalizedSemitoneNameOf(5,-1);
                case -5: return UserSettings.Active.GetLocalizedSemitoneNameOf(1,-1);
                case -6: return UserSettings.Active.GetLocalizedSemitoneNameOf(4,-1);
                case -7: return UserSettings.Active.GetLocalizedSemitoneNameOf(0,-1);

                default: throw new ArgumentException( $"ToLocalizedFifthsName called with {keySignature}");
            }
        }
        else {
            // Each minor entry equals the major entry three fifths higher. For example, minor
            // Fifths 0 passes (5, 0), the same pair as major Fifths 3, and minor -7 passes (5,
            // -1), as major -4 does.
            switch ( keySignature.Fifths ) {

                case  7: return UserSettings.Active.GetLocalizedSemitoneNameOf(5, 1);
                case  6: return UserSettings.Active.GetLocalizedSemitoneNameOf(1, 1);
                case  5: return UserSettings.Active.GetLocalizedSemitoneNameOf(4, 1);
                case  4: return UserSettings.Active.GetLocalizedSemitoneNameOf(0, 1);
                case  3: return UserSettings.Active.GetLocalizedSemitoneNameOf(3, 1);
                case  2: return UserSettings.Active.GetLocalizedSemitoneNameOf(6, 0);
                case  1: return UserSettings.Active.GetLocalizedSemitoneNameOf(2, 0);
                case  0: return UserSettings.Active.GetLocalizedSemitoneNameOf(5, 0);
                case -1: return UserSettings.Active.GetLocalizedSemitoneNameOf(1, 0);
                case -2: return UserSettings.Active.GetLocalizedSemitoneNameOf(4, 0);
                case -3: return UserSettings.Active.GetLocalizedSemitoneNameOf(0, 0);
                case -4: return UserSettings.Active.GetLocalizedSemitoneNameOf(3, 0);
                case -5: return UserSettings.Active.GetLocalizedSemitoneNameOf(6,-1);
                case -6: return UserSettings.Active.GetLocalizedSemitoneNameOf(2,-1);
                case -7: return UserSettings.Active.GetLocalizedSemitoneNameOf(5,-1);


                default: throw new ArgumentException( $"ToLocalizedFifthsName called with {keySignature}" );
            }
        }
    }

}

public static class KeySignatureModeLocalizedExtensions
{
    
    public static string
    ToLocalizedKeySignatureModeName(
        this KeySignatureMode mode )
    {
        // Major and Minor are the only modes given names, which matches the two branches in
        // ToLocalizedFifthsName.
        switch ( mode ) {
            case KeySignatureMode.Major: return Language.Get( "major" );
            case KeySignatureMode.Minor: return Language.Get( "minor" );
            default: throw new Exception( $"Invalid Key Signature Mode{mode}" );
        }
    }

}

public static class LengthTypeLocalizedExtensions
{

    /// <summary>
    /// Unlike the other lookups here, an unlisted length returns null rather than throwing, so
    /// callers must handle a null name. LengthType.None still maps to its own translation key.
    /// </summary>
    public static string GetName( this LengthType type )
    {
        switch ( type ) {
            case LengthType.TwoHundredFiftySixth: return Language.Get("length-two-hundred-fifty-sixth");
            case LengthType.HundredTwentyEighth: return Language.Get("length-hundred-twenty-eighth");
            case LengthType.SixtyFourth: return Language.Get("length-sixty-fourth");
            case LengthType.ThirtySecond: return Language.Get("length-thirty-second");
            case LengthType.Sixteenth: return Language.Get("length-sixteenth");
            case LengthType.Eighth: return Language.Get("length-eighth");
            case LengthType.Quarter: return Language.Get("length-quarter");
            case LengthType.Half: return Language.Get("length-half");
            case LengthType.Whole: return Language.Get("length-whole");
            case LengthType.Breve: return Language.Get("length-breve");
            case LengthType.Longa: return Language.Get("length-longa");
            case LengthType.Maxima: return Language.Get("length-maxima");
            case LengthType.None: return Language.Get("length-none");
            default: return null;
        }
    }
}

public static class TupletTypeLocalizedExtensions
{
    /// <summary>
    /// Covers tuplets from duplet to nonuplet; any other TupletType value throws with the value in
    /// the message.
    /// </summary>
    public static string
    ToLocalizedName(
        this TupletType tupletType )
    {
        switch ( tupletType ) {
            case TupletType.Duplet: return Language.Get( "duplet" );
            case TupletType.Triplet: return Language.Get( "triplet" );
            case TupletType.Quadruplet: return Language.Get( "quadruplet" );
            case TupletType.Quintuplet: return Language.Get( "quintuplet" );
            case TupletType.Sextuplet: return Language.Get( "sextuplet" );
            case TupletType.Septuplet: return Language.Get( "septuplet" );
            case TupletType.Octuplet: return Language.Get( "octuplet" );
            case TupletType.Nonuplet: return Language.Get( "nonuplet" );
            default: throw new Exception( $"Wrong TupletType {tupletType}" );
        }
    }
}
