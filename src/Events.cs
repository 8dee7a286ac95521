using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The app's event bus: listeners are keyed by the event's class, and Raise calls those added for
/// the class it is raised as.
/// </summary>
public static class Events
{
	private class Listener
	{
		public Delegate Action;
		// Listeners added through a pack live as long as their owner: once it is destroyed they
		// are dropped at the next Raise.
		public Object Owner;
		public bool HasOwner;
	}

	private static readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();

	public static void AddListener<T>(Action<T> action) => Add(typeof(T), action, null);

	public static void RemoveListener<T>(Action<T> action)
	{
		if (listeners.TryGetValue(typeof(T), out List<Listener> list) && list.RemoveAll(l => l.Action.Equals(action)) > 0)
			return;
		if (EventsConfiguration.ErrorOnRemovingNonExistentListener)
			Debug.LogError($"Events: no listener of {typeof(T)} to remove ({action.Method.Name})");
	}

	public static void Raise<T>(T ev)
	{
		if (!listeners.TryGetValue(typeof(T), out List<Listener> list))
			return;
		list.RemoveAll(l => l.HasOwner && l.Owner == null);
		// A copy, as a listener may add or remove listeners while the event runs.
		foreach (Listener listener in list.ToArray())
			((Action<T>)listener.Action)(ev);
	}

	public static EventListenersPack AddListenersPack(Object owner) => new EventListenersPack(owner);

	internal static void Add(Type type, Delegate action, Object owner)
	{
		if (!listeners.TryGetValue(type, out List<Listener> list))
			listeners[type] = list = new List<Listener>();
		list.Add(new Listener { Action = action, Owner = owner, HasOwner = owner is object });
	}
}

/// <summary>
/// Adds listeners that are removed when their owner is destroyed.
/// </summary>
public class EventListenersPack
{
	private readonly Object owner;

	public EventListenersPack(Object owner)
	{
		this.owner = owner;
	}

	public EventListenersPack AddListener<T>(Action<T> action)
	{
		Events.Add(typeof(T), action, owner);
		return this;
	}
}
