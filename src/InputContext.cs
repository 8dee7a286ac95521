using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The listeners of one input context, called in the order they were added when the context is
/// the one InputContextManager processes.
/// </summary>
public class InputContext : IInputContext
{
	private class Listener
	{
		public KeyCode Key;
		public List<KeySet> KeySets;
		public KeyState State;
		public Func<KeyCode, KeyState, bool> OnKey;
		public Func<List<KeySet>, KeyState, bool> OnKeySet;
	}

	private readonly List<Listener> listeners = new List<Listener>();
	private readonly HashSet<(KeyCode, KeyState)> usedThisFrame = new HashSet<(KeyCode, KeyState)>();

	public void AddKeyListener(KeyCode key, KeyState state, Func<KeyCode, KeyState, bool> listener)
	{
		listeners.Add(new Listener { Key = key, State = state, OnKey = listener });
	}

	public void AddKeySetListener(List<KeySet> keySets, KeyState state, Func<List<KeySet>, KeyState, bool> listener)
	{
		listeners.Add(new Listener { KeySets = keySets, State = state, OnKeySet = listener });
	}

	/// <summary>
	/// Calls the listeners whose key or key set is in their state this frame, skipping keys that an
	/// earlier listener has used.
	/// </summary>
	public void ProcessKeys()
	{
		usedThisFrame.Clear();
		foreach (Listener listener in listeners.ToArray())
		{
			if (listener.OnKey != null)
			{
				if (!IsInState(listener.Key, listener.State) || usedThisFrame.Contains((listener.Key, listener.State)))
					continue;
				if (listener.OnKey(listener.Key, listener.State))
					usedThisFrame.Add((listener.Key, listener.State));
			}
			else
			{
				KeySet matched = listener.KeySets.Find(set => set.Matches(listener.State) && !set.Keys.Exists(key => usedThisFrame.Contains((key, listener.State))));
				if (matched == null)
					continue;
				if (listener.OnKeySet(listener.KeySets, listener.State))
				{
					foreach (KeyCode key in matched.Keys)
						usedThisFrame.Add((key, listener.State));
				}
			}
		}
	}

	private static bool IsInState(KeyCode key, KeyState state)
	{
		switch (state)
		{
			case KeyState.Down:
				return UnityService.GetKeyDown(key);
			case KeyState.Held:
				return UnityService.GetKey(key) && !UnityService.GetKeyDown(key);
			default:
				return UnityService.GetKeyUp(key);
		}
	}
}
