using UnityEngine;
using UnityEngine.UI;

/** Translation path identifying component that alternates between 2 different locations for on and off states of a toggle. */
public class HelpModeOnOffTranslationPath : MonoBehaviour, IHelpModeTranslationPath {
	public string OnTranslationPath;
	public string OffTranslationPath;
	
	private AwesomeToggle awesomeToggle;
	private Toggle toggle;

	/// <summary>
	/// AwesomeToggle wins over Toggle when both are present.
	/// </summary>
	private void Awake() {
		awesomeToggle = GetComponent<AwesomeToggle>();
		if(awesomeToggle == null) {
			toggle = GetComponent<Toggle>();
			if(toggle == null) {
				Debug.LogError("Found no toggle components in object " + this);
			}
		}
	}
	
	/** Retrieve the path for the currently active state of the instance. */
	public string GetTranslationPath() {
		// Throws if neither toggle component was found in Awake.
		return (awesomeToggle != null ? awesomeToggle.isOn : toggle.isOn) ? OnTranslationPath : OffTranslationPath;
	}
	
	
}
