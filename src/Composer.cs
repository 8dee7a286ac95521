/*
 * Owns the score edited in the composer scene: on start it loads the project score or falls back
 * to an empty one, and it creates, imports, saves and reloads scores. Every path that shows a
 * score goes through CreateScore, which resets the clipboard, selections and undo system for it
 * and raises NewSheetCreatedEvent. projectScorePath is the saved project file, or null for a score
 * never saved. scoreTitle holds the title at load or last rename, so SaveScore can tell when the
 * project must be renamed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class Composer : MonoBehaviour
{
    [SerializeField] private ScoreObject scoreObject;
    [SerializeField] private SelectionsController selections;

    /// <summary>
    /// Set only when a score comes from an import. It is used to title a score that has no valid
    /// title when that score is first saved.
    /// </summary>
    private FileSystemPathWrapper lastImportedXmlFile;
    private string projectScorePath;
    private string scoreTitle;

    private IEnumerator Start()
    {
        ScorePools.Initialize();

        bool didLoadProjectScore = false;
        if (Overlord.ProjectScorePath != null)
        {
            didLoadProjectScore = LoadScore(Overlord.ProjectScorePath);
        }

        if (!didLoadProjectScore)
        {
            CreateEmptyScore(new ScoreConfigData());
        }

        // Stays null when loading failed, so the first save creates a new project instead of
        // writing to the failed path.
        projectScorePath = didLoadProjectScore ? Overlord.ProjectScorePath : null;
        scoreTitle = scoreObject.Score.Title;

        if (!UserSettings.Active.UniqueEvents.Contains("didSeeComposerQuickStart"))
        {
            // Shows the quick-start tips a frame after the score is created. The event is recorded
            // only when the callback gets true; otherwise the tips show again next time.
            yield return null;
            TipsDialog.Create(TipsDialog.TipsType.ComposerTips, null, isOn =>
                {
                    if (isOn)
                    {
                        UserSettings.Active.UniqueEvents.Add("didSeeComposerQuickStart");
                        UserSettings.Active.Save();
                    }
                }
            );
        }
    }

    private void OnDestroy()
    {
        UserSettings.Active.Save();
    }

    public void CreateEmptyScore(ScoreConfigData scoreData)
    {
        ScoreSettings.LoadDefault();
        Score newScore = ScoreProjectManager.CreateEmptyScore(scoreData);
        projectScorePath = null;
        CreateScore(newScore);
        UndoSystem.SetLastSaveIndex();

        lastImportedXmlFile = null;
    }

    /// <summary>
    /// Saves into the existing project unless there is none or saveCopy is set; in those cases a
    /// new project is created and becomes the current one. Returns true on success. Project errors
    /// are shown to the user and other errors are only logged; both return false.
    /// </summary>
    public bool SaveScore(bool saveCopy = false)
    {
        try
        {
            if (projectScorePath != null && !saveCopy)
            {
                if (scoreTitle != scoreObject.Score.Title)
                {
                    string currentProjectTitle = Path.GetFileName(Path.GetDirectoryName(projectScorePath));
                    // if score title changed, rename project directory and score file
                    string newProjectTitle = ScoreProjectManager.RenameProject(currentProjectTitle, scoreObject.Score.Title);
                    // After a rename, the stored path and title follow the new project, so later
                    // saves skip the rename.
                    projectScorePath = ScoreProjectManager.CreateProjectScorePath(newProjectTitle);
                    scoreTitle = scoreObject.Score.Title;
                }

                ScoreProjectManager.SaveProject(scoreObject.Score, Path.GetDirectoryName(projectScorePath));
            }
            else
            {
                // if title was not changed and there is a lastImportedXmlFile, use it to set title
                if (!ScoreProjectManager.IsValidScoreTitle(scoreObject.Score.Title) && lastImportedXmlFile != null)
                {
                    scoreObject.Score.Title = lastImportedXmlFile.GetFileNameWithoutExtension();
                }

                ProjectMeta meta = ScoreProjectManager.SaveProject(scoreObject.Score, null);
                projectScorePath = meta.ScoreFilePath;
            }

            // Start reads this global, so the composer reopens this project the next time it
            // starts.
            Overlord.ProjectScorePath = projectScorePath;
            return true;
        }
        catch (ProjectManagerException ex)
        {
            InformationDialog.Create(ex.Message);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.ToString());
        }

        return false;
    }

    public bool LoadScore(string path)
    {
        try
        {
            ScoreProjectManager.LoadScoreSettings(Path.GetDirectoryName(path));
            Score score = SaveLoad.LoadScore(path);
            // Settings overrides apply only to single-part scores, and each is cleared after use
            // so it applies once. The changed score is written back to the file. The solfege
            // override runs second, so it wins over an instrument override.
            if (score != null && score.Parts.Count == 1)
            {
                if (ScoreSettings.Active.Instrument != null)
                {
                    Part part = score.Parts[0];
                    part.Instrument = ScoreSettings.Active.Instrument.Value;
                    ScoreSettings.Active.Instrument = null;
                    part.Name = part.Instrument.ToLocalizedName();
                }

                if (ScoreSettings.Active.UseSolfegeVoices != null && ScoreSettings.Active.UseSolfegeVoices.Value)
                {
                    Part part = score.Parts[0];
                    part.Instrument = PartInstrumentType.HumanVoice;
                    ScoreSettings.Active.UseSolfegeVoices = null;
                    part.Name = part.Instrument.ToLocalizedName();
                }

                SaveLoad.SaveScore(score, path);
            }

            // A null score reaches CreateScore and is ignored there, so this returns false for it.
            CreateScore(score);
            return score != null;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.ToString());
        }
        return false;
    }

    public void ImportTestScore()
    {
        string testScoreXml = Resources.Load<TextAsset>("Scores/Test/3Instrumentos").text;
        MusicXml.Domain.ScoreBase scoreBase = MusicXml.MusicXmlParser.GetScore(testScoreXml);
        ScoreSettings.LoadDefault();
        Score score = MusicXmlScoreImporter.Import(scoreBase);
        CreateScore(score);
        UndoSystem.SetLastSaveIndex();
    }

    public void CreateScoreAfterImport(Score score, FileSystemPathWrapper scorePath)
    {
        ScoreSettings.LoadDefault();
        lastImportedXmlFile = scorePath;
        projectScorePath = null;
        CreateScore(score);
        UndoSystem.SetLastSaveIndex();
    }

    private void CreateScore(Score score)
    {
        if (score == null)
        {
            return;
        }

        ClipboardManager.SetSize(score.AllStaves.Count);
        // Selections are rebuilt for the new score before it is assigned and reloaded; mouse and
        // keyboard selections are cleared after the reload.
        selections.ClearSelections();
        selections.Selections = new ScoreSelections(score);
        scoreObject.Score = score;
        scoreObject.ReloadScore();
        selections.ClearMouseAndKeyboardSelections();

        // initialize undo system here, since it has to be null when score is created in edit menu settings
        UndoSystem.Setup(
            scoreObject.Score,
            () => selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists(),
            () => selections.GetCursorNoteIndex()
        );

        Events.Raise(new NewSheetCreatedEvent());
    }
}
