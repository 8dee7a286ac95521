/*
 * Turns a score and its current selection into the source text of a [Test] method, writes it to a
 * timestamped file under TestCreator and prints it to the Unity console. The text is built in one
 * StringBuilder in a fixed order: the method header, the nested parts, staves, measures and notes
 * that build expectedScore, the noteIndexes list from the selection, then the closing brace. The
 * method name _METHOD_NAME_ is emitted literally.
 */
using System.IO;
using System.Text;
using Functional;
using UnityEngine;
using static Functional.F;

public static class ScoreStringUnitTestCreator
{
    public static void CreateUnitTestFromScore(Score score, ScoreSelections selections)
    {
        var sb = new StringBuilder();
        sb.Append("\t[Test]\n\tpublic void _METHOD_NAME_()\n\t{\n\t\tScore expectedScore = Score.GetInitializedScore();\n");
        CreateMeasureStrings(sb, score);
        CreateSelectedNoteIndexesString(sb, selections);
        sb.Append("\t}\n");
        const string testsFolder = "TestCreator";
        Directory.CreateDirectory(testsFolder);
        // Milliseconds keep two exports within the same second from overwriting one another.
        var fileName = "_TEST_(" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.fff") + ").txt";
        var path = testsFolder + "/" + fileName;
        var testMethod = sb.ToString();
        File.WriteAllText(path, testMethod);
        Debug.Log(testMethod);
    }

    private static void CreateMeasureStrings(StringBuilder sb, Score score)
    {
        // Starts at 1 so the first ++n gives two tabs, the depth of statements inside the
        // generated method body.
        int n = 1;
        sb.AppendLine(CreateTabs(++n) + "expectedScore.Parts = new List<Part> {");
        foreach (var part in score.Parts)
        {
            sb.AppendLine(CreateTabs(++n) + "new Part {");
            sb.AppendLine(CreateTabs(++n) + "Staves = new List<Staff> {");
            foreach (var staff in part.Staves)
            {
                sb.AppendLine(CreateTabs(++n) + "new Staff {");
                sb.AppendLine(CreateTabs(++n) + "Measures = new List<Measure> {");
                foreach (var measure in staff.Measures)
                {
                    sb.AppendLine(CreateTabs(++n) + "UT.GetMeasure(new TimeSignature(4,4), 60, new List<Note> {");
                    n++;
                    foreach (var note in measure.Notes)
                    {
                        // Each note line begins with its length as a float literal, so 0.5 becomes
                        // 0.5f; the branches below finish the call.
                        sb.Append($"{CreateTabs(n)}UT.GetNote({note.Length.Value}f,");
                        if (note.IsRest)
                        {
                            sb.AppendLine(" isRest: true),");
                        }
                        else if (note.IsChord)
                        {
                            sb.AppendLine(" chordNotes: new List<Note> {");
                            foreach (var chordNote in note.ChordNotes)
                            {
                                // Each chord note adds one tab level, but the closing line of the
                                // chord removes only one, so a chord of two or more notes leaves
                                // the indentation deeper from there on. This changes only
                                // whitespace.
                                sb.Append($"{CreateTabs(++n)}UT.GetNote({chordNote.Length.Value}f,");
                                CreateNoteContentsString(sb, chordNote);
                            }

                            // Closes both the chord list and the enclosing GetNote call.
                            sb.AppendLine(CreateTabs(n--) + "}),");
                        }
                        else
                        {
                            CreateNoteContentsString(sb, note);
                        }
                    }
                    // Undoes the extra level added for the note lines before closing the measure's
                    // note list and GetMeasure call.
                    n--;
                    sb.AppendLine(CreateTabs(n--) + "}),");
                }
                sb.AppendLine(CreateTabs(n--) + "}");
                sb.AppendLine(CreateTabs(n--) + "},");
            }
            sb.AppendLine(CreateTabs(n--) + "}");
            sb.AppendLine(CreateTabs(n--) + "},");
        }
        sb.AppendLine(CreateTabs(n) + "};");
    }

    private static string CreateTabs(int nTabs)
    {
        // Joins the tab strings from Repeat into one string, so 3 gives three tab characters.
        return string.Concat(Repeat("\t", nTabs));
    }

    private static void CreateNoteContentsString(StringBuilder sb, Note nn)
    {
        // Named arguments keep the generated call valid whatever order Pitch declares its
        // parameters in.
        sb.Append($" pitch: new Pitch(octave: {nn.Pitch.Octave}, step: {nn.Pitch.Step}, alter: {nn.Pitch.Alter})");
        // Tie flags are written only when true, and ToLower turns True into the C# literal true.
        if (nn.IsEndOfTie)
        {
            sb.Append(", isEndOfTie: " + nn.IsEndOfTie.ToString().ToLower());
        }

        if (nn.IsStartOfTie)
        {
            sb.Append(", isStartOfTie: " + nn.IsStartOfTie.ToString().ToLower());
        }

        sb.Append("),\n");
    }

    private static void CreateSelectedNoteIndexesString(StringBuilder sb, ScoreSelections selections)
    {
        // Selected indexes are grouped into one inner list per staff, with an entry for each note
        // (each selected note of a chord too).
        var list = selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
        sb.Append("\n\t\tvar noteIndexes = new List<List<NoteIndex>> {\n");
        for (var i = 0; i < list.Count; i++)
        {
            var chord = list[i];
            sb.Append("\n\t\t\tnew List<NoteIndex> {\n");
            foreach (var indexInChord in chord)
            {
                // An IndexInChord of -1 drops the third argument, so (2, 0, -1) prints new
                // NoteIndex(2, 0) while (2, 0, 1) prints new NoteIndex(2, 0, 1).
                sb.Append($"\t\t\t\tnew NoteIndex({indexInChord.MeasureIndex}, {indexInChord.NoteIndexInMeasure}" +
                          $"{(indexInChord.IndexInChord != -1 ? ", " + indexInChord.IndexInChord : "")}),\n");
            }
            sb.Append("\t\t\t},\n");
        }

        sb.Append("\t\t};\n\n");
    }
}
