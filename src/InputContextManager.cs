using System.Collections.Generic;

/// <summary>
/// The input contexts open in the current scene; they belong to the scene's objects, so a scene
/// change clears them. Each is open at a focus depth: the screen's own contexts at 0, a dialog or
/// the help mode over them deeper. Only the contexts at the deepest open depth get the keys.
/// </summary>
public static class InputContextManager
{
	private static readonly Dictionary<IInputContext, int> contexts = new Dictionary<IInputContext, int>();

	/// <summary>
	/// Opens the context at that depth (an open one moves to it).
	/// </summary>
	public static void Push(IInputContext context, int focusDepth)
	{
		contexts[context] = focusDepth;
	}

	/// <summary>
	/// Closes the context, so the ones under it get the keys again once no other is at its depth.
	/// </summary>
	public static void Remove(IInputContext context)
	{
		contexts.Remove(context);
	}

	/// <summary>
	/// True while the context is open at the deepest open depth.
	/// </summary>
	public static bool IsProcessed(IInputContext context)
	{
		if (!contexts.TryGetValue(context, out int depth))
			return false;
		foreach (int otherDepth in contexts.Values)
		{
			if (otherDepth > depth)
				return false;
		}
		return true;
	}

	public static void ClearContexts()
	{
		contexts.Clear();
	}
}
