using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of key listeners that is active while its owner is; InputContextManager keeps them.
/// A listener returns true when it has used the key, and listeners added later for the same key
/// and state are then not called in that frame.
/// </summary>
public interface IInputContext
{
	void AddKeyListener(KeyCode key, KeyState state, Func<KeyCode, KeyState, bool> listener);

	/// <summary>
	/// Called when any one of the key sets is in that state.
	/// </summary>
	void AddKeySetListener(List<KeySet> keySets, KeyState state, Func<List<KeySet>, KeyState, bool> listener);
}
