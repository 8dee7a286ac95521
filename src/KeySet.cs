using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A key combination, such as Alt+Left: keys that must all be held together.
/// </summary>
public class KeySet
{
	public readonly List<KeyCode> Keys;

	public KeySet(IEnumerable<KeyCode> keys)
	{
		Keys = new List<KeyCode>(keys);
	}

	/// <summary>
	/// Down: all keys are held and one of them went down this frame. Held: all are held after that
	/// frame. Release: one of them was let go this frame while the others were still held or let
	/// go with it. An empty set never matches.
	/// </summary>
	public bool Matches(KeyState state)
	{
		if (Keys.Count == 0)
			return false;

		bool anyDown = false, anyUp = false;
		foreach (KeyCode key in Keys)
		{
			bool up = UnityService.GetKeyUp(key);
			if (!UnityService.GetKey(key) && !up)
				return false;
			anyDown |= UnityService.GetKeyDown(key);
			anyUp |= up;
		}

		switch (state)
		{
			case KeyState.Down:
				return anyDown && !anyUp;
			case KeyState.Held:
				return !anyDown && !anyUp;
			default:
				return anyUp;
		}
	}
}
