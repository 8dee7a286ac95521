/// <summary>
/// Raised when a folder name is too long; its localized message is formatted with the name and the
/// limit 255.
/// </summary>
public class ProjectManagerFileNameTooLongException : ProjectManagerException
{
	public ProjectManagerFileNameTooLongException(string fileName)
		: base(string.Format(Language.Get("msg-error-project-manager-file-name-too-long"), fileName, 255))
	{
	}
}
