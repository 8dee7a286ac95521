using System;

/// <summary>
/// Contents of score.meta, with paths and file times filled in after loading.
/// </summary>
public class ProjectMeta
{
	public string Title;

	public string Author;

	/// <summary>
	/// Copied from the score, so the project list can show it without loading the score file.
	/// </summary>
	public string HexColor;

	// Not saved in JSON, only loaded from file meta data
	[NonSerialized]
	public DateTime ModificationDate;

	// Not saved in JSON, only loaded from file meta data
	[NonSerialized]
	public DateTime CreationDate;

	// Not saved in JSON, only loaded from file path
	[NonSerialized]
	public string ProjectFolderPath;

	// Not saved in JSON, only loaded from file path
	[NonSerialized]
	public string ScoreFilePath;

	// Not saved in JSON, only loaded from file path
	[NonSerialized]
	public string MetaFilePath;
}
