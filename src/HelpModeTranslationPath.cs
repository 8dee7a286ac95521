/*
 * Supplies a fixed, inspector-set translation path to help-mode lookups.
 */
using UnityEngine;

public class HelpModeTranslationPath : MonoBehaviour, IHelpModeTranslationPath {
	public string TranslationPath;
	
	public string GetTranslationPath() {
		return TranslationPath;
	}
}
