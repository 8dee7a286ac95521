/*
 * Contract for types that return a translation path string for help mode.
 */
using UnityEngine;

public interface IHelpModeTranslationPath
{
	string GetTranslationPath();
}
