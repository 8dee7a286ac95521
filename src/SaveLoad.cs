/*
 * Writes and reads scores as binary files, and makes a score title distinct from the folders under
 * the relative "Scores" directory. The duplicate check cuts each title at its first run of
 * whitespace followed by a digit, and then counts the folders that share that prefix.
 */
using System;
using System.IO;

public static class SaveLoad
{
    const string scoresPath = "Scores";

	public static void SaveScore(Score score, string path)
	{
		// Stamped before writing, so each saved file records the program version that wrote it.
		score.ProgramVersion = Cyrolia.Version.AsInt;

        // FileMode.Create replaces any existing file at this path.
        using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
		    score.Save(writer);
    }

	public static Score LoadScore(string path)
	{
		// FileMode.Open needs the file to exist; a missing file throws instead of returning a
		// score.
		using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
            return Score.Load(reader);
    }

    /// <summary>
    /// If no folder matches, the title is returned unchanged; otherwise the prefix is returned with
    /// the match count appended. For example, "Song" with existing folders "Song" and "Song 1"
    /// gives "Song 2".
    /// </summary>
    public static string PreventDuplicateScoreTitles(string title)
    {
        int scoreTitleCount = 0;

        // strip numbers after last space, in order to "normalize" the title
        string strippedTitle = stripDigitsAfterSeparator(title);

        // check title duplicity
        if (UnifiedIO.Directory.Exists(scoresPath))
        {
            string[] scorePaths = UnifiedIO.Directory.GetDirectories(scoresPath, null, SearchOption.TopDirectoryOnly);
            foreach (string scorePath in scorePaths)
            {
                // Compares against the folder name only, not the full directory path.
                if (strippedTitle == stripDigitsAfterSeparator(Path.GetFileName(scorePath)))
                {
                    scoreTitleCount++;
                }
            }
        }

        if (scoreTitleCount != 0) // duplicity detected
        {
            return strippedTitle + " " + scoreTitleCount;
        }
        else // no duplicity detected
        {
            return title;
        }
    }

    /// <summary>
    /// Every character that Path reports as invalid in file names is replaced with an underscore.
    /// </summary>
    private static string removeInvalidFilenameChars(string s)
	{
        // Strips invalid filename characters from string
        foreach (char invalidFilenameChar in System.IO.Path.GetInvalidFileNameChars())
        {
            if (s.IndexOf(invalidFilenameChar) != -1)
            {
                s = s.Replace(invalidFilenameChar, '_');
            }
        }

        return s;
    }

    /// <summary>
    /// Returns the text before the first whitespace that is directly followed by a digit, leaving
    /// that whitespace out. For example, "Opus 3 B" gives "Opus", while "Opus B3" has no such
    /// whitespace and comes back whole.
    /// </summary>
    private static string stripDigitsAfterSeparator(string s)
    {
        bool lastWasSeparator = false;
        for (int i = 0; i < s.Length; i++)
        {
            if (lastWasSeparator)
            {
                if (Char.IsDigit(s[i]))
                {
                    return s.Substring(0, i - 1);
                }
                else
                {
                    lastWasSeparator = false;
                }
            }
            else if (Char.IsWhiteSpace(s[i]))
            {
                lastWasSeparator = true;
            }
        }
        return s;
    }
}
