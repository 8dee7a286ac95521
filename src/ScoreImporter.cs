/*
 * Lets the user pick a score file, reads it as MusicXML (.xml, .musicxml or compressed .mxl) or
 * MIDI, converts it into a Score and passes the result to the caller. The file panel opens
 * asynchronously. After a path is chosen, an "importing" dialog opens, and work starts only when
 * its open animation ends. ImportScoreFromPath picks the reader by extension. Each failure stage
 * shows a dialog and passes a null score. The wrapped callback calls the caller first and then
 * closes the dialog.
 */
using MusicXml;
using MusicXml.Domain;
using NAudio.Midi;
using System;
using System.IO;
using UnityEngine;

public static class ScoreImporter
{
    /// <summary>
    /// The callback gets the score, or null on failure, together with the chosen path.
    /// </summary>
    public static void ImportScore(Action<Score, FileSystemPathWrapper> onScoreImported)
    {
        ImportScoreUsing_StandaloneFileBrowser(
            (scorePath, cleanupCallback) =>
            {
                // Wraps the caller's callback so the dialog closes only after the caller has used
                // the score.
                Action<Score> processScore = (score) =>
                {
                    onScoreImported(score, scorePath);
                    cleanupCallback(score != null);
                };

                ImportScoreFromPath(scorePath, processScore);
            });
    }

    private static void ImportScoreUsing_StandaloneFileBrowser(Action<FileSystemPathWrapper, /* cleanupCallback */ Action<bool>> onPathChosen)
    {
        SFB.StandaloneFileBrowser.OpenFilePanelAsync(
            title: Language.Get("title-import-musicxml-score-file"),
            directory: "",
            extensions: new SFB.ExtensionFilter[] {
                new SFB.ExtensionFilter(Language.Get("all-supported-files"), new string[] { "xml", "musicxml", "mxl", "mid", "midi" }),
                new SFB.ExtensionFilter(Language.Get("xml-files"), new string[] { "xml", "musicxml", "mxl" }),
                new SFB.ExtensionFilter(Language.Get("midi-files"), new string[] { "mid", "midi" }),
            },
            multiselect: false,
            (paths) =>
            {
                // Cancelling the panel returns here without calling the caller's callback at all.
                if (paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
                    return;

                var noInteractionDialog = InformationDialog_WithoutInteraction.Create(Language.Get("importing"));
                // Work runs only after the dialog's open animation has finished.
                noInteractionDialog.OnEndOpenAnimation += () =>
                {
                    try
                    {
                        for (int i = 0; i < paths.Length; i++)
                        {
                            paths[i] = paths[i].Replace("file://", "").Replace("%20", " ");
                            Debug.Log("Import from: " + paths[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning(ex.ToString() + "\n\npaths: |||" + string.Join("|||", paths));
                        noInteractionDialog.Close();
                        return;
                    }

                    // Only the first path is used. The close callback closes the dialog whatever
                    // the success flag is.
                    onPathChosen(
                        new FileSystemPathWrapper(paths[0]),
                        (success) => noInteractionDialog.Close());
                };
            });
    }

    private static void ImportScoreFromPath(FileSystemPathWrapper scorePath, Action<Score> processScore)
    {
        ImportType importType;
        string xmlScoreContents = null;
        Stream midiFileStream = null;

        try
        {
            // The extension is lower-cased first, so "Song.MXL" gives ".mxl".
            string extension = scorePath.GetExtension().ToLower();
            if (extension == ".xml" || extension == ".musicxml")
            {
                xmlScoreContents = scorePath.ReadAllText();
                importType = ImportType.MusicXML;
            }
            else if (extension == ".mxl")
            {
                xmlScoreContents = ArchiverMXL.DecompressXML(scorePath);
                importType = ImportType.MusicXML;
            }
            else if (extension == ".mid" || extension == ".midi")
            {
                midiFileStream = scorePath.OpenRead();
                importType = ImportType.Midi;
            }
            else
            {
                // Any other extension is thrown here and reported by the first catch below.
                throw new ImportUnsupportedFileTypeException();
            }
        }
        catch (ImportUnsupportedFileTypeException e)
        {
            InformationDialog.Create(e.Message);
            processScore(null);
            return;
        }
        catch (IOException e)
        {
            InformationDialog.Create(Language.Get("msg-error-read-file") + " " + Language.Get("msg-import-failed"));
            Debug.LogWarning(e.ToString());
            processScore(null);
            return;
        }
        catch (Exception e)
        {
            OnUnknownException(processScore, e);
            return;
        }

        // Every branch that did not throw has set importType.
        if (importType == ImportType.MusicXML)
            ImportScoreFromMusicXmlContents(xmlScoreContents, scorePath, processScore);
        else
            ImportScoreFromMidiContents(midiFileStream, scorePath, processScore);
    }

    private static void ImportScoreFromMusicXmlContents(string xmlScoreContents, FileSystemPathWrapper scorePath, Action<Score> processScore)
    {
        try
        {
            // Parsing and conversion have separate try blocks. Parser errors reach the outer
            // catches, and conversion errors reach the inner ones.
            var scoreBase = MusicXmlParser.GetScore(xmlScoreContents);

            try
            {
                var score = MusicXmlScoreImporter.Import(scoreBase);
                // The imported score starts with no color.
                score.HexColor = null;

                // An invalid title is replaced by the file name, such as "my song" for "my
                // song.mxl".
                if (!ScoreProjectManager.IsValidScoreTitle(score.Title))
                    score.Title = scorePath.GetFileNameWithoutExtension();

                processScore(score);
            }
            catch (MusicXMLImporterException e)
            {
                InformationDialog.Create(e.Message);
                processScore(null);
            }
            catch (Exception e)
            {
                OnUnknownException(processScore, e);
            }
        }
        catch (MusicXMLParserException e)
        {
            InformationDialog.Create(e.Message);
            processScore(null);
        }
        catch (Exception e)
        {
            OnUnknownException(processScore, e);
        }
    }

    private static void ImportScoreFromMidiContents(Stream midiFileStream, FileSystemPathWrapper scorePath, Action<Score> processScore)
    {
        try
        {
            // NAudio reads the file with strict checking turned off.
            var midiFile = new MidiFile(midiFileStream, false);

            try
            {
                var midiScore = MidiScoreImporter.Import(midiFile, 0.125f);
                midiScore.HexColor = null;

                if (!ScoreProjectManager.IsValidScoreTitle(midiScore.Title))
                    midiScore.Title = scorePath.GetFileNameWithoutExtension();

                processScore(midiScore);
            }
            catch (MusicXMLImporterException e)
            {
                // Importer errors from the MIDI conversion are shown with their own message.
                InformationDialog.Create(e.Message);
                processScore(null);
            }
            catch (Exception e)
            {
                OnUnknownException(processScore, e);
            }
        }
        catch (Exception e)
        {
            OnUnknownException(processScore, e);
        }
    }

    /// <summary>
    /// Shows a generic failure message, logs the exception and passes a null score.
    /// </summary>
    private static void OnUnknownException(Action<Score> processScore, Exception e)
    {
        InformationDialog.Create(Language.Get("msg-unknown-error") + " " + Language.Get("msg-import-failed"));
        Debug.LogWarning(e.ToString());
        processScore(null);
    }
}
