/*
 * Drives score export from a format choice to a written file. Picking a format in the choice
 * dialog stores the score object, sheet view, screenshot exporter and completion callback in the
 * static exportInfo, then opens a save panel filtered to that format's extension. Once a path is
 * chosen, a non-interactive "exporting" dialog opens; when its open animation ends, the format's
 * export method runs and the dialog closes. PDF formats reskin the sheet and capture it through
 * ScreenshotsExporter. MusicXML goes through MusicXmlScoreExporter and MusicXmlWriter, and MIDI
 * goes through MidiScoreExporter and NAudio. Each export method reports the path and a success
 * flag to onCompleteExport.
 */
using System;
using System.IO;
using DG.Tweening;
using MusicXml.Domain;
using NAudio.Midi;
using UnityEngine;

public static class ScoreExporter
{
    private const SheetSkinType SKIN_TYPE_FOR_PDF = SheetSkinType.Medium;

    private class OngoingExportInfo
    {
        public ScoreObject scoreObject;
        public SheetZoomAndDrag sheetZoomAndDrag;
        public ScreenshotsExporter screenshotsExport;
        public Action<FileSystemPathWrapper, bool> onCompleteExport;
    }

    /// <summary>
    /// This is shared by all export methods and replaced each time a format is chosen. The export
    /// methods read it, so it must be set before the save panel's callback runs.
    /// </summary>
    private static OngoingExportInfo exportInfo;


    public static void ShowExportDialog(ScoreObject scoreObject, SheetZoomAndDrag sheetZoomAndDrag, ScreenshotsExporter screenshotsExport, Action<FileSystemPathWrapper, bool> onCompleteExport)
    {
        ExportChoiceDialog.Create(
            exportType =>
            {
                exportInfo = new OngoingExportInfo() {
                    scoreObject = scoreObject,
                    sheetZoomAndDrag = sheetZoomAndDrag,
                    screenshotsExport = screenshotsExport,
                    onCompleteExport = onCompleteExport
                };
                ExportScoreUsing_StandaloneFileBrowser(
                    GetCallbackFromExportType(exportType),
                    GetExtensionsFromExportType(exportType));
            }, null, null);
    }

    /// <summary>
    /// MusicXML and compressed MusicXML share one method, which chooses plain or compressed output
    /// from the chosen path's extension. Any other enum value throws.
    /// </summary>
    private static Action<FileSystemPathWrapper, Action<bool>> GetCallbackFromExportType(ExportType type)
    {
        switch (type)
        {
            case ExportType.PDF: return ExportScoreAs_PDF;
            case ExportType.PDFWithFaces: return ExportScoreAs_PDFWithFaces;
            case ExportType.MusicXML:
            case ExportType.CompressedMusicXML: return ExportScoreAs_XML;
            case ExportType.Midi: return ExportScoreAs_Midi;
            default:
                throw new Exception("Unknown " + type.GetType() + " " + type);
        }
    }

    private static string[] GetExtensionsFromExportType(ExportType type)
    {
        switch (type)
        {
            case ExportType.PDF: return new string[] { "pdf"};
            case ExportType.PDFWithFaces: return new string[] { "pdf"};
            case ExportType.MusicXML: return new string[] { "xml"};
            case ExportType.CompressedMusicXML: return new string[] { "mxl"};
            case ExportType.Midi: return new string[] { "mid"};
            default:
                throw new Exception("Unknown " + type.GetType() + " " + type);
        }
    }

    /// <summary>
    /// Maps each type to a reverse-DNS type identifier; both PDF types share one, while the two
    /// MusicXML types differ.
    /// </summary>
    private static string GetUTIFromExportType(ExportType type)
    {
        switch (type)
        {
            case ExportType.PDF: return "com.adobe.pdf";
            case ExportType.PDFWithFaces: return "com.adobe.pdf";
            case ExportType.MusicXML: return "org.w3c.music-notation.musicxml.uncompressed";
            case ExportType.CompressedMusicXML: return "org.w3c.music-notation.musicxml";
            case ExportType.Midi: return "public.midi-audio";
            default:
                throw new Exception("Unknown " + type.GetType() + " " + type);
        }
    }

    private static void ExportScoreUsing_StandaloneFileBrowser(Action<FileSystemPathWrapper, Action<bool>> exportCallback, string[] extensions)
    {
        SFB.ExtensionFilter[] extensionFilters = new SFB.ExtensionFilter[extensions.Length];
        for (int i = 0; i < extensions.Length; ++i)
        {
            // Each filter's label is the localized text for the extension followed by a space.
            extensionFilters[i] = new SFB.ExtensionFilter(Language.Get(extensions[i]) + " ", extensions[i]);
        }
        string scoreFileName = exportInfo.scoreObject.Score.Title;
        // Every character that is invalid in a file name is replaced with '_', so a title "A/B" is
        // suggested as "A_B".
        foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
        {
            scoreFileName = scoreFileName.Replace(invalidFileNameChar, '_');
        }
        SFB.StandaloneFileBrowser.SaveFilePanelAsync(Language.Get("title-export-score-file"), "", scoreFileName, extensionFilters, (path) =>
        {
            // An empty path means the panel was dismissed; nothing is exported, and exportInfo
            // keeps its values.
            if (path.Length == 0) return;

            InformationDialog_WithoutInteraction noInteractionDialog = InformationDialog_WithoutInteraction.Create(Language.Get("exporting"));
            // The export runs only once the dialog's open animation has ended, so the "exporting"
            // message is on screen while the export blocks. The dialog is closed after
            // exportCallback returns.
            noInteractionDialog.OnEndOpenAnimation += () => {
                // The result action passed here does nothing; success reaches the caller only
                // through exportInfo.onCompleteExport.
                exportCallback(
                    new FileSystemPathWrapper(path),
                    (bool a) => { });
                noInteractionDialog.Close(false);
            };
        });
    }

    private static void ExportScoreAs_PDF(FileSystemPathWrapper path, Action<bool> onExportResult)
    {
        SheetSkinType sheetSkinType = exportInfo.scoreObject.DynamicValuesConfig.SkinType;
        // The sheet is captured in the Medium skin, then put back to the skin read just before.
        exportInfo.sheetZoomAndDrag.SkinSheet(SKIN_TYPE_FOR_PDF);
        bool result = exportInfo.screenshotsExport.ExportToPDF(path);
        exportInfo.sheetZoomAndDrag.SkinSheet(sheetSkinType);
        exportInfo.onCompleteExport(path, result);
        onExportResult(result);
    }

    /// <summary>
    /// For the capture, note faces are forced on and note animations off, and the Large skin is
    /// applied. Both settings and the previous skin are restored before the result is reported.
    /// </summary>
    private static void ExportScoreAs_PDFWithFaces(FileSystemPathWrapper path, Action<bool> onExportResult)
    {
        SheetSkinType sheetSkinType = exportInfo.scoreObject.DynamicValuesConfig.SkinType;
        bool noteFacesEnabled = ScoreSettings.Active.UseNoteFaces;
        bool noteAnimationsEnabled = ScoreSettings.Active.UseNoteAnimations;
        ScoreSettings.Active.UseNoteFaces = true;
        ScoreSettings.Active.UseNoteAnimations = false;
        exportInfo.sheetZoomAndDrag.SkinSheet(SheetSkinType.Large);
        bool result = exportInfo.screenshotsExport.ExportToPDF(path);
        ScoreSettings.Active.UseNoteFaces = noteFacesEnabled;
        ScoreSettings.Active.UseNoteAnimations = noteAnimationsEnabled;
        exportInfo.sheetZoomAndDrag.SkinSheet(sheetSkinType);
        exportInfo.onCompleteExport(path, result);
        onExportResult(result);
    }

    private static void ExportScoreAs_XML(FileSystemPathWrapper path, Action<bool> onExportResult)
    {
        bool success = ExportScore(path);
        exportInfo.onCompleteExport(path, success);
        onExportResult(success);
    }

    private static void ExportScoreAs_Midi(FileSystemPathWrapper path, Action<bool> onExportResult)
    {
        bool success = ExportScoreMidi(path);
        exportInfo.onCompleteExport(path, success);
        onExportResult(success);
    }

    private static bool ExportScore(FileSystemPathWrapper scorePath)
    {
        try
        {
            // The score is converted to MusicXML text first; the target extension then decides
            // whether it is written as plain text or compressed through ArchiverMXL.
            string xmlScore = MusicXmlWriter.GetXmlScore(MusicXmlScoreExporter.Export(exportInfo.scoreObject.Score, 960));
            string extension = scorePath.GetExtension();
            if (extension == ".xml" || extension == ".musicxml")
            { //Save as XML               
                scorePath.WriteAllText(xmlScore);
            }
            else if (extension == ".mxl")
            {
                ArchiverMXL.CompressXML(scorePath, xmlScore);
            }
            else
            { //Invalid file extension               
                // Any other extension lands in the first catch, which shows that exception's own
                // message.
                throw new ExportUnsupportedFileTypeException();
            }
            return true;
        }
        catch (ExportUnsupportedFileTypeException e)
        {
            InformationDialog.Create(e.Message, null, null, null, false);
        }
        catch (Exception e)
        {
            // Any other failure shows a generic localized error and logs the exception. In both
            // catch cases the method returns false.
            InformationDialog.Create(Language.Get("msg-error-write-file") + " " + Language.Get("msg-export-failed"), null, null, null, false);
            Debug.LogWarning(e.ToString());
        }
        return false;
    }

    private static bool ExportScoreMidi(FileSystemPathWrapper scorePath)
    {
        try
        {
            MidiEventCollection midiCollection = MidiScoreExporter.Export(exportInfo.scoreObject.Score);
            // PrepareForExport is run on the collection before NAudio's MidiFile.Export writes it
            // to the opened stream.
            midiCollection.PrepareForExport();
            using (Stream fileStream = scorePath.OpenWrite())
            {
                NAudio.Midi.MidiFile.Export(fileStream, midiCollection);
            }
            return true;
        }
        catch (IOException e)
        {
            InformationDialog.Create(Language.Get("msg-error-write-file") + " " + Language.Get("msg-export-failed"), null, null, null, false);
            Debug.LogWarning(e.ToString());
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.ToString());
        }        
        return false;
    }
}
