/*
 * Base asset for one upgrade step, run as a coroutine that is given the last run version number.
 */
using System.Collections;
using UnityEngine;

public abstract class CompatibilityUpdater : ScriptableObject
{
	public abstract IEnumerator ExecuteUpdate(int lastRunVersion);
}
