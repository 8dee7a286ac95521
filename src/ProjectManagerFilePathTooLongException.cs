/// <summary>
/// Raised when a folder path is too long; its localized message is formatted with the path and the
/// limit 255.
/// </summary>
public class ProjectManagerFilePathTooLongException : ProjectManagerException
{
	public ProjectManagerFilePathTooLongException(string path)
		: base(string.Format(Language.Get("msg-error-project-manager-file-path-too-long"), path, 255))
	{
	}
}
