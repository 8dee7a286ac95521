/*
 * Manages score projects as folders under one root directory, each holding a binary score file, a
 * JSON meta file and a JSON score-settings file. The static constructor sets the root path and
 * sets it again whenever the language changes; every path these methods build starts from it.
 * Saving, renaming and copying choose folder names through ConvertToValidProjectFolderName, which
 * replaces bad characters, avoids Windows device names, shortens names that are too long and adds
 * a counter so that no existing folder is reused. Listing projects reads each meta file and
 * rebuilds any that is missing or unreadable from the score itself.
 */
using Newtonsoft.Json;

using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using System.Text.RegularExpressions;

public static class ScoreProjectManager
{
	public const string SCORE_FILE_NAME                  = "score.cornelius";
	public const string META_FILE_NAME                   = "score.meta";
	public const string SCORE_USER_FILE                  = "scoresettings.json";
	/// <summary>
	/// Used only for length checks: the folder path plus a separator plus this name must fit within
	/// MAX_PATH_LENGTH, so the longest file placed in a project folder still has room.
	/// </summary>
	public const string LONGEST_FILE_NAME                = "scoresettings.json";
	/// <summary>
	/// Added to the end of a name that had to be cut short.
	/// </summary>
	public const string SHORTENED_NAME_SUFFIX            = "-";
	public const int    MAX_FILE_NAME_LENGTH             = 255;
	public const int    MAX_PATH_LENGTH                  = 259; // If a path is longer trying to access this file using io will cause crash.
	public const int    MAX_NUMBER_OF_SCORES_IN_TRIAL    = 2;

	/// <summary>
	/// Set only through SetRootPath; a null or empty value is stored without creating any
	/// directory.
	/// </summary>
	private static string rootPath;

	static ScoreProjectManager()
	{
		Action setDefaultRootPath = () =>
		{
			const string defaultFolderName = "Cornelius Composer";
			const Environment.SpecialFolder favoriteFolder = Environment.SpecialFolder.MyDocuments;
			ScoreProjectManager.SetRootPath(Path.Combine(Environment.GetFolderPath(favoriteFolder), defaultFolderName));
		};
		setDefaultRootPath();
		// Each language change resets the root to the default folder, which replaces any path a
		// caller set earlier.
		Language.OnLanguageChanged += setDefaultRootPath;
	}

	public static void SetRootPath(string path)
	{
		rootPath = path;
		// CreateDirectory does nothing when the folder already exists, so calling this again is
		// harmless.
		if (!string.IsNullOrEmpty(path))
			Directory.CreateDirectory(rootPath);
	}

	/// <summary>
	/// Each instrument becomes one part with one staff for each of its StaffInfo entries. Every
	/// staff gets NumOfMeasures measures built from one template measure that holds a full-measure
	/// rest, the staff's key and clef, and the shared tempo and time signature. An empty instrument
	/// list gives a score with no parts, and zero measures gives empty staves.
	/// </summary>
	public static Score CreateEmptyScore(ScoreConfigData newScoreData)
	{
		List<Part> parts = new List<Part>();
		for (int i = 0; i < newScoreData.Instruments.Count; i++)
		{
			PartInstrumentType type = newScoreData.Instruments[i];

			List<StaffInfo> staffInfos = newScoreData.Instruments[i].ToStavesInfo();
			List<Staff> staves = new List<Staff>();

			foreach (var staffInfo in staffInfos)
			{
				var firstMeasure = new Measure() {
					Bpm = newScoreData.Tempo,
					KeySignature = new KeySignature(staffInfo.KeySignature),
					Clef = new Clef(staffInfo.Clef),
					TimeSignature = new TimeSignature(newScoreData.TimeSignature),
					Notes = new List<Note> { new Note() { IsRest = true, Length = new Length(newScoreData.TimeSignature.Length())} }
				};
				// The template is adjusted once, before any copies are made from it.
				firstMeasure.FixRests(0, -1);

				Staff staff = new Staff() {
					Measures = new List<Measure>(newScoreData.NumOfMeasures)
				};

				// Each measure is created from the template through Measure's copy constructor.
				for (int j = 0; j < newScoreData.NumOfMeasures; j++)
					staff.Measures.Add(new Measure(firstMeasure));

				staves.Add(staff);
			}

			parts.Add( new Part() {
				Staves = staves,
				Instrument = type,
				Name = type.ToLocalizedName(),
				AbbreviatedName = type.ToLocalizedName()
			} );
		}

		return new Score(parts) {
			Title = newScoreData.Title,
			Author = newScoreData.Composer,
			HexColor = newScoreData.HexColor
		};
	}

	/// <summary>
	/// Rejects only null or empty titles; a title of spaces passes.
	/// </summary>
	public static bool IsValidScoreTitle(string title)
	{
		return !string.IsNullOrEmpty(title);
	}

	public static void LoadScoreSettings(string projectPath)
	{
		string scoreSettingsFilePath = Path.Combine(projectPath, SCORE_USER_FILE);
		// A project without a settings file gets the defaults written into it first, so the load
		// below always finds a file.
		if (!ScoreSettings.Exists(scoreSettingsFilePath))
		{
			// If score does not include score settings, update format
			ScoreSettings.LoadDefault();
            ScoreSettings.Active.Save(scoreSettingsFilePath);
		}

		// Path.Combine with a single argument returns that path as it is.
		ScoreSettings.Load(Path.Combine(scoreSettingsFilePath));
	}

	public static void SaveScoreSettings(string projectPath)
	{
		// Any changed settings made for this score is saved in local file
		string scoreSettingsFilePath = Path.Combine(projectPath, SCORE_USER_FILE);
		ScoreSettings.Active.Save(scoreSettingsFilePath);
	}

	public static string CreateProjectScorePath(string projectName)
	{
		// Builds the path only; nothing is checked or created on disk.
		return Path.Combine(Path.Combine(rootPath, projectName), SCORE_FILE_NAME);
	}

	public static string CreateProjectMetaPath(string projectName)
	{
		return Path.Combine(Path.Combine(rootPath, projectName), META_FILE_NAME);
	}

	public static List<ProjectMeta> LoadAllProjectMetas()
	{
		List<ProjectMeta> projectMetas = new List<ProjectMeta>();
		// Only folders directly under the root are scanned, and a folder without a score file is
		// skipped.
		string[] folderPaths = Directory.GetDirectories(rootPath);
		foreach (string folderPath in folderPaths)
		{
			string scoreFilePath = Path.Combine(folderPath, SCORE_FILE_NAME);
			string metaFilePath = Path.Combine(folderPath, META_FILE_NAME);

			ProjectMeta projectMeta = null;
			if (File.Exists(scoreFilePath))
			{
				if (File.Exists(metaFilePath))
				{
					try
					{
						// Text that deserializes to null is handled like a failed read, and the
						// score is reloaded below.
						projectMeta = JsonConvert.DeserializeObject<ProjectMeta>(File.ReadAllText(metaFilePath));
					}
					catch (Exception e)
					{
						Debug.LogWarning(e.ToString());
					}
					if (projectMeta != null)
					{
						// The dates come from the score file, not the meta file, so they follow
						// the score's own writes.
						projectMeta.ModificationDate = File.GetLastWriteTime(scoreFilePath);
						projectMeta.CreationDate = File.GetCreationTime(scoreFilePath);
					}
				}

				// With no usable meta file, the score is loaded to rebuild one; a score that fails to
				// load is logged and left out of the list.
				if (projectMeta == null)
				{
					try
					{
						projectMeta = GenerateProjectMeta(SaveLoad.LoadScore(scoreFilePath), scoreFilePath);
						// Writing the rebuilt meta lets later listings read it without loading the
						// score again.
						SaveProjectMeta(projectMeta, metaFilePath);
					}
					catch (Exception e)
					{
						Debug.LogWarning(e.ToString());
					}
				}

				if (projectMeta != null)
				{
					// The path fields come from this scan and are not read from the JSON.
					projectMeta.ProjectFolderPath = folderPath;
					projectMeta.ScoreFilePath = scoreFilePath;
					projectMeta.MetaFilePath = metaFilePath;

					projectMetas.Add(projectMeta);
				}
			}
		}
		return projectMetas;
	}

	public static bool HasReachedMaxNumberOfScoresInTrial()
	{
		int projectCount = 0;

		// Counts only the root's direct subfolders that hold a score file; with the trial limit of
		// 2, two such folders already return true.
		IEnumerable<string> folderPaths = Directory.EnumerateDirectories(rootPath);
		foreach (string folderPath in folderPaths)
		{
			string scoreFilePath = Path.Combine(folderPath, SCORE_FILE_NAME);
			if (File.Exists(scoreFilePath))
			{
				projectCount++;
			}
		}

		return projectCount >= MAX_NUMBER_OF_SCORES_IN_TRIAL;
	}

	public static ProjectMeta SaveProject(Score score, string projectFolderPath = null)
	{
		if (projectFolderPath == null)
		{
			// With no folder given, the title becomes a new unique folder name, such as "Song (2)"
			// when "Song" already exists.
			projectFolderPath = Path.Combine(rootPath, ConvertToValidProjectFolderName(score.Title));
		}
		Directory.CreateDirectory(projectFolderPath);
		string projectName = Path.GetFileName(projectFolderPath);

		string scoreFilePath = Path.Combine(projectFolderPath, SCORE_FILE_NAME);
		string metaFilePath = Path.Combine(projectFolderPath, META_FILE_NAME);

		if (!IsValidScoreTitle(score.Title))
		{
			// An empty title takes the folder name, so the score and its meta never store an empty
			// title.
			score.Title = projectName;
		}

		string scoreSettingsFilePath = Path.Combine(projectFolderPath, SCORE_USER_FILE);
		ScoreSettings.Active.Save(scoreSettingsFilePath);

		// The score is written before the meta is built, because the meta reads its dates from the
		// score file.
		SaveLoad.SaveScore(score, scoreFilePath);

		ProjectMeta projectMeta = GenerateProjectMeta(score, scoreFilePath);
		projectMeta.ProjectFolderPath = projectFolderPath;
		projectMeta.ScoreFilePath = scoreFilePath;
		projectMeta.MetaFilePath = metaFilePath;

		SaveProjectMeta(projectMeta, metaFilePath);

		return projectMeta;
	}

	public static void DeleteProjects(IEnumerable<ProjectMeta> projectMetas)
	{
		foreach (ProjectMeta projectMeta in projectMetas)
		{
			if (Directory.Exists(projectMeta.ProjectFolderPath))
			{
				// Deletes recursively, including files other than the three project files; folders
				// that no longer exist are skipped.
				Directory.Delete(projectMeta.ProjectFolderPath, true);
			}
		}
	}

	public static void RenameProjectAuthorAndTitleAndChangeColor(ProjectMeta projectMeta, string newTitle, string newAuthor, string hexColor)
	{
		string metaFilePath = projectMeta.MetaFilePath;
		string scoreFilePath = projectMeta.ScoreFilePath;

		// The current values are read from the score on disk, not from projectMeta; when all three
		// match, nothing is written.
		Score score = SaveLoad.LoadScore(scoreFilePath);

		bool hasChanges = false;

		bool titleChanged = newTitle != score.Title;
		bool authorChanged = newAuthor != score.Author;
		bool colorChanged = hexColor != score.HexColor;

		hasChanges = titleChanged || authorChanged || colorChanged;

		if (hasChanges)
		{
			if (titleChanged)
			{
				score.Title = newTitle;
				projectMeta.Title = newTitle;

				// The project name is the name of the folder that holds the score file.
				string oldProjectName = Path.GetFileName(Path.GetDirectoryName(scoreFilePath));
				string newProjectName = RenameProject(oldProjectName, score.Title);

				// The new paths are rebuilt under rootPath, which assumes the project folder sits
				// directly in the root.
				scoreFilePath = CreateProjectScorePath(newProjectName);
				metaFilePath = CreateProjectMetaPath(newProjectName);

				projectMeta.MetaFilePath = metaFilePath;
				projectMeta.ScoreFilePath = scoreFilePath;
				projectMeta.ProjectFolderPath = Path.GetDirectoryName(scoreFilePath);
			}
			if (authorChanged)
			{
				projectMeta.Author = newAuthor;
				score.Author = newAuthor;
			}
			if (colorChanged)
			{
				projectMeta.HexColor = hexColor;
				score.HexColor = hexColor;
			}

			// Both files are written to the paths after the rename, so neither is left in the old
			// folder.
			SaveLoad.SaveScore(score, scoreFilePath);
			SaveProjectMeta(projectMeta, metaFilePath);
		}
	}

	public static void DuplicateProjects(IEnumerable<ProjectMeta> projectMetas)
	{
		foreach (ProjectMeta projectMeta in projectMetas)
		{
			string projectFolderPath = projectMeta.ProjectFolderPath;

			if (Directory.Exists(projectFolderPath))
			{
				string projectFolderName = Path.GetFileName(projectFolderPath);
				// The folder already exists, so the name comes back with a counter, such as "Song"
				// becoming "Song (2)", or "Song (3)" if that is taken too.
				string duplicateProjectFolderName = Path.GetFileName(ConvertToValidProjectFolderName(projectFolderName));

				CopyProject(projectFolderName, duplicateProjectFolderName);
			}
		}
	}

	public static void CopyProject(string projectName, string newProjectName)
	{
		// Converted again in case the name is taken; a name that is still free comes back
		// unchanged.
		newProjectName = ConvertToValidProjectFolderName(newProjectName);

		string projectFolderPath = Path.Combine(rootPath, projectName);
		string newProjectFolderPath = Path.Combine(rootPath, newProjectName);

		// Only the score, meta and settings files are copied; each one is skipped when it is
		// missing from the source.
		Directory.CreateDirectory(newProjectFolderPath);

		string sourceScorePath = Path.Combine(projectFolderPath, SCORE_FILE_NAME);
		string targetScorePath = Path.Combine(newProjectFolderPath, SCORE_FILE_NAME);
		if (File.Exists(sourceScorePath))
		{
			File.Copy(sourceScorePath, targetScorePath);
		}

		string sourceMetaPath = Path.Combine(projectFolderPath, META_FILE_NAME);
		string targetMetaPath = Path.Combine(newProjectFolderPath, META_FILE_NAME);
		if (File.Exists(sourceMetaPath))
		{
			File.Copy(sourceMetaPath, targetMetaPath);
		}

		string sourceScoreSettingPath = Path.Combine(projectFolderPath, SCORE_USER_FILE);
		string targetScoreSettingPath = Path.Combine(newProjectFolderPath, SCORE_USER_FILE);
		if (File.Exists(sourceScoreSettingPath))
		{
			File.Copy(sourceScoreSettingPath, targetScoreSettingPath);
		}
	}

	/// <summary>
	/// Returns the folder name actually used, which callers need because a counter or shortening
	/// may change it.
	/// </summary>
	public static string RenameProject(string projectName, string newProjectName)
	{
		// Compared before the counter is added, since the project's own folder counts as taken; a
		// name that cleans to the current one keeps the folder.
		if (projectName == ConvertToValidFileName(newProjectName))
		{
			return projectName;
		}

		// A target that is taken gets a counter, so renaming "A" to "B" while "B" exists moves the
		// folder to "B (2)".
		newProjectName = ConvertToValidProjectFolderName(newProjectName);

		string oldProjectPath = Path.Combine(rootPath, projectName);
		string newProjectPath = Path.Combine(rootPath, newProjectName);

		// When the old folder is missing, nothing moves, but the new name is still returned.
		if (Directory.Exists(oldProjectPath))
		{
			Directory.Move(oldProjectPath, newProjectPath);
		}

		return newProjectName;
	}

	public static string ConvertToValidProjectFolderName(string projectFolderName)
	{
		projectFolderName = ScoreProjectManager.ConvertToValidFileName(projectFolderName);

		// Ensure there are no names of System IO that will cause issue
		// https://docs.microsoft.com/en-us/windows/desktop/FileIO/naming-a-file
		// https://stackoverflow.com/a/19521061
		if (Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.MetroPlayerX86 ||
			Application.platform == RuntimePlatform.MetroPlayerX64 ||
			Application.platform == RuntimePlatform.MetroPlayerARM ||
			Application.platform == RuntimePlatform.WindowsEditor)
		{

			// Windows will silently strip trailing periods. Anyway, the file name with a single period
			// at the end represents the current directory always exists, so we cannot create a directory with this name.
			if (projectFolderName.EndsWith("."))
			{
				// Only the last period is replaced: "Notes." becomes "Notes_".
				projectFolderName = projectFolderName.Substring(0, projectFolderName.Length - 1) + "_";
			}

			// Since these device names are the reserved keywords, the folder or file name cannot include these words.
			Regex systemReservedNamingRule = new Regex(@"^(CON|PRN|AUX|NUL|COM\d|LPT\d) *(|\..+)$", RegexOptions.IgnoreCase);
			Match match = systemReservedNamingRule.Match(projectFolderName);
			if (match.Success)
			{
				projectFolderName = "_" + projectFolderName;
			}
		}

		// Each attempt starts again from this cleaned name, so counters never pile up as " (2)
		// (3)".
		string nameWithoutExtension = projectFolderName;

		string projectPath;
		int counter = 1;

		do
		{
			projectFolderName = nameWithoutExtension;

			// The first attempt adds no counter; later attempts add " (2)", " (3)", and so on.
			if (counter > 1)
			{
				projectFolderName += " (" + counter + ")";
			}

			projectPath = Path.Combine(rootPath, projectFolderName);
			// Each value is how far the name or path goes over its limit; a value of zero or less
			// means it fits.
			int maxNameLen = projectFolderName.Length - ScoreProjectManager.MAX_FILE_NAME_LENGTH;
			int maxPathLen = projectPath.Length + 1 + ScoreProjectManager.LONGEST_FILE_NAME.Length -
				ScoreProjectManager.MAX_PATH_LENGTH;
			// Example: a root of 200 characters and a 50-character name give a path of 251, and
			// 251 + 1 + 18 − 259 = 11, so the name must lose 11 characters.
			int maxOverlap = Mathf.Max(maxNameLen, maxPathLen);

			if (maxOverlap > 0)
			{
				if (nameWithoutExtension.Length -
					1 - ScoreProjectManager.SHORTENED_NAME_SUFFIX.Length >= maxOverlap)
				{
					// In that example, 38 characters are kept and the suffix is added, giving a
					// 39-character name whose longest file path is exactly 259. The cut removes
					// one extra character to make room for the one-character suffix.
					projectFolderName =
						nameWithoutExtension.Substring(0, nameWithoutExtension.Length -
						maxOverlap - 1) +
						ScoreProjectManager.SHORTENED_NAME_SUFFIX;
					if (counter > 1)
					{
						projectFolderName += " (" + counter + ")";
					}
					projectPath = Path.Combine(rootPath, projectFolderName);
				}
				else if (maxNameLen > maxPathLen)
				{
					throw new ProjectManagerFileNameTooLongException(projectFolderName);
				}
				else
				{
					throw new ProjectManagerFilePathTooLongException(projectPath);
				}
			}

			++counter;
		} while (Directory.Exists(projectPath));

		return projectFolderName;
	}

	/// <summary>
	/// The dates are read from the score file, so it must be written first; the path fields are
	/// left for the caller to fill in.
	/// </summary>
	private static ProjectMeta GenerateProjectMeta(Score score, string scoreFilePath)
	{
		return new ProjectMeta
		{
			Title = score.Title,
			Author = score.Author,
			HexColor = score.HexColor,
			ModificationDate = File.GetLastWriteTime(scoreFilePath),
			CreationDate = File.GetCreationTime(scoreFilePath)
		};
	}

	private static void SaveProjectMeta(ProjectMeta projectMeta, string metaFilePath)
	{
		// The meta file is overwritten each time it is saved.
		string metaText = JsonConvert.SerializeObject(projectMeta);
		File.WriteAllText(metaFilePath, metaText);
	}

	private static string ConvertToValidFileName(string fileName)
	{
		// A null or empty name becomes the localized default name, which is returned without any
		// character replacement.
		if (!IsValidScoreTitle(fileName))
		{
			fileName = Language.Get("new-score");
			return fileName;
		}

		foreach (char c in Path.GetInvalidFileNameChars())
		{
			// Each character that Path reports as invalid in file names becomes an underscore; for
			// example, "a/b" becomes "a_b".
			fileName = fileName.Replace(c, '_');
		}

		return fileName;
	}
}
