using System;
using UnityEngine;

/// <summary>
/// Tells listeners of changes of the screen's size and safe area. The [Application] prefab that
/// would carry the component watching the screen isn't in the repository, so the watcher is made
/// before the first scene loads.
/// </summary>
public static class ScreenManager
{
	public class ScreenSizeChangeEventArgs : EventArgs
	{
		// Width divided by height.
		public float AspectRatio;
	}

	public class SafeAreaChangeEventArgs : EventArgs
	{
		// The part of the screen clear of notches and rounded corners, in pixels.
		public Rect SafeArea;
	}

	public static event Action<ScreenSizeChangeEventArgs> ScreenSizeChanged;
	public static event Action<SafeAreaChangeEventArgs> SafeAreaChanged;

	// The screen the UI is laid out for at a multiplier of 1: a desktop display 1080 pixels high at
	// 96 dots per inch.
	const float referenceDpi = 96f;
	const float referenceScreenHeight = 1080f;

	static int lastWidth, lastHeight;
	static Rect lastSafeArea;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void CreateScreenWatcher()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;
		lastSafeArea = Screen.safeArea;
		var watcher = new GameObject("[Screen Watcher]");
		watcher.AddComponent<ScreenWatcher>();
		UnityEngine.Object.DontDestroyOnLoad(watcher);
	}

	/// <summary>
	/// Tells the listeners when the screen's size or safe area differ from the last check.
	/// </summary>
	static void CheckScreen()
	{
		if (Screen.width != lastWidth || Screen.height != lastHeight)
		{
			lastWidth = Screen.width;
			lastHeight = Screen.height;
			ScreenSizeChanged?.Invoke(new ScreenSizeChangeEventArgs { AspectRatio = (float)lastWidth / lastHeight });
		}

		if (Screen.safeArea != lastSafeArea)
		{
			lastSafeArea = Screen.safeArea;
			SafeAreaChanged?.Invoke(new SafeAreaChangeEventArgs { SafeArea = lastSafeArea });
		}
	}

	// Checks the screen once a frame.
	class ScreenWatcher : MonoBehaviour
	{
		void Update() => CheckScreen();
	}

	public static Rect GetSafeArea()
	{
		return Screen.safeArea;
	}

	/// <summary>
	/// The safe area as the camera sees it, in world units.
	/// </summary>
	public static Rect GetSafeAreaInWorldUnits(Camera camera)
	{
		Rect safeArea = GetSafeArea();
		Vector3 min = camera.ScreenToWorldPoint(safeArea.min);
		Vector3 max = camera.ScreenToWorldPoint(safeArea.max);
		return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
	}

	/// <summary>
	/// How much larger than on the reference screen the UI must be drawn to keep the same size in
	/// inches: denser screens and shorter ones (in pixels) get a larger multiplier. A screen that
	/// doesn't tell its density counts as the reference density.
	/// </summary>
	public static float GetUIScaleMultiplier()
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : referenceDpi;
		return dpi / referenceDpi * (referenceScreenHeight / Screen.height);
	}
}
