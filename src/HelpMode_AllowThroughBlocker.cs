/*
 * Serializable inspector entry pairing a GameObject with allowed help-mode event flags.
 */
using UnityEngine;

[System.Serializable]
public class HelpMode_AllowThroughBlocker { 
	public GameObject GameObject;
	[EnumFlag(2)]
	public HelpModeEventType AllowedEventTypes;
	public bool TriggerHelpModeEvent = true;
}
