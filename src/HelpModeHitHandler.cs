using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(HelpModeBlocker))]
public abstract class HelpModeHitHandler : MonoBehaviour
{
	[SerializeField] private bool isEnabled = true;
	protected bool _isEnabled = true;
	[SerializeField] private HelpModeBlocker helpModeBlocker;

	/// <summary>
	/// The getter and the setter both use _isEnabled, so the reported state matches the
	/// subscription state.
	/// </summary>
	public bool IsEnabled
	{
		get { return _isEnabled; }
		set
		{
			// The guard keeps HandleHit from being subscribed twice.
			if (_isEnabled != value)
			{
				if (value)
					helpModeBlocker.HitObjectEvent += HandleHit;
				else
					helpModeBlocker.HitObjectEvent -= HandleHit;

				_isEnabled = value;
			}
		}
	}

	protected virtual void Awake()
	{
		if (helpModeBlocker == null)
			helpModeBlocker = GetComponent<HelpModeBlocker>();

		// Awake copies the serialized flag into _isEnabled and subscribes when it is on.
		_isEnabled = isEnabled;
		if (_isEnabled)
			helpModeBlocker.HitObjectEvent += HandleHit;

		helpModeBlocker.HelpModeExitEvent += OnHelpModeExit;
	}

	protected virtual void OnValidate()
	{
		if (helpModeBlocker == null)
			helpModeBlocker = GetComponent<HelpModeBlocker>();

		// Inspector changes during play mode go through the setter, so subscriptions update.
		if (Application.isPlaying)
			IsEnabled = isEnabled;
	}

	public abstract void HandleHit(GameObject hitObject, PointerEventData eventData);

	public abstract void OnHelpModeExit();
}
