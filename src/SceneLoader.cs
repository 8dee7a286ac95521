using System;
using UnityEngine.SceneManagement;

public enum SceneId
{
	AppStartup,
	Intro,
	ProjectManager,
	Composer
}

/// <summary>
/// Loads the app's scenes by id. The fades belong to the scene transitioner, whose prefab isn't in
/// the repository, and no caller reads a scene history, so addToHistory and the fade times are
/// taken and not used.
/// </summary>
public static class SceneLoader
{
	public static event Action OnBeforeSceneUnload;

	public static void LoadScene(SceneId id, bool addToHistory = true, float fadeInTime = 0.25f, float fadeOutTime = 0.25f)
	{
		OnBeforeSceneUnload?.Invoke();
		SceneManager.LoadScene(id.ToSceneName());
	}
}
