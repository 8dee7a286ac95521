using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An on/off switch: a click flips it, and each change of isOn is told to onValueChanged.
/// </summary>
public class AwesomeToggle : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private bool isOnValue;

	public Toggle.ToggleEvent onValueChanged = new Toggle.ToggleEvent();

	// A toggle that isn't interactable ignores clicks; code may still set it.
	public bool interactable = true;

	public bool isOn
	{
		get => isOnValue;
		set
		{
			if (isOnValue == value)
				return;
			isOnValue = value;
			onValueChanged.Invoke(value);
		}
	}

	/// <summary>
	/// Shows a state without telling onValueChanged, for state that changed elsewhere.
	/// </summary>
	public void SetIsOnWithoutCallback(bool value)
	{
		isOnValue = value;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!interactable)
			return;
		isOn = !isOn;
	}
}
