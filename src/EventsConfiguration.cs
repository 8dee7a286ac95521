/// <summary>
/// Two read-only switches, both true, that turn on errors for duplicate listener adds and for
/// removing listeners that do not exist.
/// </summary>
public static class EventsConfiguration
{
	public static readonly bool ErrorOnAddingDuplicateListenersInEditor = true;
	public static readonly bool ErrorOnRemovingNonExistentListener = true;
}
