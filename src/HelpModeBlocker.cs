/*
 * Blocks normal input while help mode is on. An invisible image catches pointer and drag events,
 * raycasts beneath itself to find the real target, and forwards the events to that object and
 * every ancestor. ToggleSetActive switches the mode: the cursor, the notification, the input
 * context, the blocker and the locked areas. A press is handled at the end of the frame in a
 * coroutine, and a release that arrives earlier waits for it. Only objects listed in
 * allowThroughBlocker get click and drag events, and a release over the pressed object raises
 * HitObjectEvent unless its entry turns that off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Invisible UI element that hijacks all input events. This class dispatches input events to UI elements that request them.
/// </summary>
public class HelpModeBlocker : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	[SerializeField] private SheetActions sheetActions = null;
	[SerializeField] private Image mainBlocker = null;
	[SerializeField] private InputContextComponent inputContext = null;
	[SerializeField] private GameObject[] lockedAreas = null;
	[SerializeField] private UnityEngine.UI.CustomGraphicRaycaster customGraphicRaycaster = null;
	[SerializeField] private HelpMode_AllowThroughBlocker[] allowThroughBlocker = null;

	/// <summary>
	/// Reused buffer for each raycast, cleared before every call.
	/// </summary>
	private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
	/// <summary>
	/// The pressed object first, then each ancestor up to the root. Press, release, click and drag
	/// events all go to every entry.
	/// </summary>
	private readonly List<GameObject> pointerDownObjects = new List<GameObject>();

	private GameObject pointerDownObject;
	/// <summary>
	/// The allowThroughBlocker entry whose GameObject is exactly the pressed object, or null. It
	/// decides which click and drag events get through.
	/// </summary>
	private HelpMode_AllowThroughBlocker pointerDownAllowed;
	/// <summary>
	/// Non-null while a press is waiting for its end-of-frame handling. The release handling checks
	/// it to keep press and release in order.
	/// </summary>
	private Coroutine delayedPointerDown;

	/// <summary>
	/// Raised on release when the release target equals the press target, including when both are
	/// null. Subscribers such as HelpModeHitHandler receive the target and the event data.
	/// </summary>
	public event System.Action<GameObject, PointerEventData> HitObjectEvent;
	public event System.Action HelpModeExitEvent;

	public bool IsActive { get; private set; }

	private void OnValidate()
	{
		// Fills missing references in the editor from this object and from the scene.
		if (mainBlocker == null)
			mainBlocker = GetComponent<Image>();

		if (customGraphicRaycaster == null)
			customGraphicRaycaster = FindObjectOfType<UnityEngine.UI.CustomGraphicRaycaster>();
	}

	public void ToggleSetActive(bool isOn)
	{
		if (isOn)
		{
			// Stops any running sheet action before the blocker starts taking input.
			sheetActions.StopOngoingActions();

			inputContext.Enable();
			MouseCursorTexturizer.SetCursorType(PointerCursorType.Help, true, true);
			// The same id 3 is passed to HideNotify when help mode is left.
			NotificationSystem.NotifyPersistently(Language.Get("help-mode-activated") + " " + Language.Get("help-mode-press-to-exit"), 3);
		}
		else
		{
			inputContext.Disable();
			MouseCursorTexturizer.ResetCursorType();
			NotificationSystem.HideNotify(3);
			HelpModeExitEvent?.Invoke();
		}

		mainBlocker.gameObject.SetActive(isOn);

		// Each locked area follows the help mode state.
		foreach (var locked in lockedAreas)
			locked.SetActive(isOn);

		IsActive = isOn;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// A new press cancels a press that is still pending, so only the latest one is handled.
		if (delayedPointerDown != null)
			StopCoroutine(delayedPointerDown);

		delayedPointerDown = StartCoroutine(DelayedPointerDown(eventData));
	}

	private IEnumerator DelayedPointerDown(PointerEventData eventData)
	{
		yield return Yielders.EndOfFrame;

		// Raycasts at the end-of-frame point, so the target is found after this frame's updates.
		pointerDownObject = RaycastObjectUnderBlocker(eventData);
		pointerDownAllowed = FindIfAllowedThroughBlocker(pointerDownObject);

		if (pointerDownObject != null)
		{
			// The list is rebuilt only when something was hit.
			pointerDownObjects.Clear();
			pointerDownObjects.Add(pointerDownObject);

			for (Transform parentT = pointerDownObject.transform.parent; parentT != null; parentT = parentT.parent)
				pointerDownObjects.Add(parentT.gameObject);

			// Each object gets enter before down, in order from the target up to the root.
			for (int i = 0; i < pointerDownObjects.Count; i++)
			{
				ExecuteEvents.Execute(pointerDownObjects[i], eventData, ExecuteEvents.pointerEnterHandler);
				ExecuteEvents.Execute(pointerDownObjects[i], eventData, ExecuteEvents.pointerDownHandler);
			}
		}

		// Clearing this marks the press as handled. DelayedPointerUp polls for this.
		delayedPointerDown = null;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// A release that arrives before the pending press is handled waits for that press first.
		if (delayedPointerDown != null)
		{
			StartCoroutine(DelayedPointerUp(eventData));
			return;
		}

		// The release target is raycast again. A click counts only if it is the same object as the
		// press.
		GameObject pointerUpObject = RaycastObjectUnderBlocker(eventData);
		if (pointerUpObject == pointerDownObject)
		{
			// ExecuteEventIfAllowed returns false when the object may not receive clicks. In that
			// case the nearest ButtonAddons plays its click sound, but no click is sent.
			if (pointerUpObject != null && !ExecuteEventIfAllowed(pointerDownObjects, eventData, pointerDownAllowed, HelpModeEventType.PointerClick))
			{
				ButtonAddons buttonAddons = pointerUpObject.GetComponentInParent<ButtonAddons>();
				if (buttonAddons != null && buttonAddons.EnableSounds)
					buttonAddons.PlayButtonSound(buttonAddons.ClickSound);
			}

			// Allowed objects raise the hit event only if their entry sets TriggerHelpModeEvent.
			if (pointerDownAllowed == null || pointerDownAllowed.TriggerHelpModeEvent)
				HitObjectEvent?.Invoke(pointerUpObject, eventData);
		}

		// Up and exit go to all press targets wherever the pointer was released. This pairs them
		// with the enter and down sent on press.
		if (pointerDownObject != null)
		{
			for (int i = 0; i < pointerDownObjects.Count; i++)
			{
				ExecuteEvents.Execute(pointerDownObjects[i], eventData, ExecuteEvents.pointerUpHandler);
				ExecuteEvents.Execute(pointerDownObjects[i], eventData, ExecuteEvents.pointerExitHandler);
			}
		}

		pointerDownObject = null;
		pointerDownObjects.Clear();
	}

	private IEnumerator DelayedPointerUp(PointerEventData eventData)
	{
		// Waits one frame at a time until the pending press finishes, then handles the release
		// normally.
		while (delayedPointerDown != null)
			yield return null;

		OnPointerUp(eventData);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Drag events reuse the press targets and permission. They are dropped unless the pressed
		// object allows that event type.
		ExecuteEventIfAllowed(pointerDownObjects, eventData, pointerDownAllowed, HelpModeEventType.BeginDrag);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		ExecuteEventIfAllowed(pointerDownObjects, eventData, pointerDownAllowed, HelpModeEventType.EndDrag);
	}

	public void OnDrag(PointerEventData eventData)
	{
		ExecuteEventIfAllowed(pointerDownObjects, eventData, pointerDownAllowed, HelpModeEventType.Drag);
	}

	private GameObject RaycastObjectUnderBlocker(PointerEventData eventData)
	{
		raycastResults.Clear();

		// The blocker is taken out of raycasting only for this call, so it does not hit itself.
		// Only the raycaster's first result is used.
		mainBlocker.raycastTarget = false;
		customGraphicRaycaster.Raycast(eventData, raycastResults);
		mainBlocker.raycastTarget = true;

		return raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
	}

	private HelpMode_AllowThroughBlocker FindIfAllowedThroughBlocker(GameObject gameObject)
	{
		if (gameObject == null)
			return null;

		for (int i = 0; i < allowThroughBlocker.Length; i++)
		{
			// Matches the exact object only, so a child of an allowed object is not allowed.
			if (allowThroughBlocker[i].GameObject == gameObject)
				return allowThroughBlocker[i];
		}
		return null;
	}

	private static bool ExecuteEventIfAllowed(List<GameObject> gameObjects, PointerEventData eventData, HelpMode_AllowThroughBlocker allowed, HelpModeEventType eventType)
	{
		// AllowedEventTypes is tested as a flag set. The method returns true only when the events
		// were sent.
		if (allowed == null || !allowed.AllowedEventTypes.HasFlag(eventType))
			return false;

		switch (eventType)
		{
			case HelpModeEventType.PointerClick:
				for (int i = 0; i < gameObjects.Count; i++)
					ExecuteEvents.Execute(gameObjects[i], eventData, ExecuteEvents.pointerClickHandler);
				break;
			case HelpModeEventType.BeginDrag:
				for (int i = 0; i < gameObjects.Count; i++)
					ExecuteEvents.Execute(gameObjects[i], eventData, ExecuteEvents.beginDragHandler);
				break;
			case HelpModeEventType.EndDrag:
				for (int i = 0; i < gameObjects.Count; i++)
					ExecuteEvents.Execute(gameObjects[i], eventData, ExecuteEvents.endDragHandler);
				break;
			case HelpModeEventType.Drag:
				for (int i = 0; i < gameObjects.Count; i++)
					ExecuteEvents.Execute(gameObjects[i], eventData, ExecuteEvents.dragHandler);
				break;
			default:
				return false;
		}

		return true;
	}
}
