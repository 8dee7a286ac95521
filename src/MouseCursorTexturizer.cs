using UnityEngine;

/// <summary>
/// Shows the mouse cursor for a PointerCursorType (Normal is the system cursor). A cursor set to be
/// kept until reset (the help mode's) is not replaced by the ordinary requests made meanwhile; the
/// last of those is shown again on ResetCursorType.
/// </summary>
public static class MouseCursorTexturizer
{
	private static PointerCursorType requestedType;
	private static bool isKeptUntilReset;

	/// <param name="force">Replaces even a cursor kept until reset.</param>
	/// <param name="keepUntilReset">Ordinary requests don't replace this one until ResetCursorType.</param>
	public static void SetCursorType(PointerCursorType type, bool force, bool keepUntilReset)
	{
		if (!keepUntilReset)
			requestedType = type;

		if (isKeptUntilReset && !force)
			return;

		isKeptUntilReset = keepUntilReset;
		Apply(type);
	}

	public static void ResetCursorType()
	{
		isKeptUntilReset = false;
		Apply(requestedType);
	}

	private static void Apply(PointerCursorType type)
	{
		Texture2D texture = type == PointerCursorType.Normal ? null : Resources.Load<Texture2D>($"Textures/Cursors/{type} Cursor");
		Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
	}
}
