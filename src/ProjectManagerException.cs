/// <summary>
/// Base exception type for the project manager's errors; carries only a message.
/// </summary>
public class ProjectManagerException : System.Exception
{
	public ProjectManagerException(string message)
		: base(message)
	{
	}
}
