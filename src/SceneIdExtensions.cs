/// <summary>
/// Maps each SceneId to its scene name string; any value without a case, such as an undefined cast
/// integer, throws an Exception naming the type and value.
/// </summary>
public static class SceneIdExtensions
{
	public static string ToSceneName(this SceneId id)
	{
		switch (id)
		{
			case SceneId.AppStartup:
				return "App Startup";
			
			case SceneId.Intro:
				return "Intro";
			
			case SceneId.ProjectManager:
				return "Project Manager";
			
			case SceneId.Composer:
				return "Composer";
			
			default:
				throw new System.Exception($"Unknown {id.GetType()} {id}");
		}
	}
}
