using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A scroll rect dragged with a chosen mouse button (touches count as the left one), which starts
/// scrolling only once the pointer is a set distance from where it was pressed, so that a press on
/// one of its items can first become something else (a figure picked up from the library).
/// </summary>
public class ScrollRectWithCustomMouseButton : ScrollRect
{
	[SerializeField] private PointerEventData.InputButton mouseButton = PointerEventData.InputButton.Left;

	/// <summary>
	/// Squared screen distance from the press before scrolling starts.
	/// </summary>
	private float minDragDistanceToDrag;
	private Vector2 pressPosition;
	private bool isDragPending;
	private bool isDragging;
	private PointerEventData lastEventData;

	public void SetMinDragDistanceToDrag(float minDragDistance)
	{
		minDragDistanceToDrag = minDragDistance;
	}

	public bool IsDragging()
	{
		return isDragging;
	}

	/// <summary>
	/// Ends the drag in progress; the scroll rect stays still until the next press.
	/// </summary>
	public void ForceEndDrag()
	{
		isDragPending = false;
		if (isDragging)
		{
			isDragging = false;
			AsLeftButton(lastEventData, base.OnEndDrag);
		}
	}

	public override void OnInitializePotentialDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton)
			return;
		pressPosition = eventData.position;
		AsLeftButton(eventData, base.OnInitializePotentialDrag);
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton)
			return;
		isDragPending = true;
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton)
			return;
		lastEventData = eventData;
		if (!isDragging)
		{
			if (!isDragPending || (eventData.position - pressPosition).sqrMagnitude < minDragDistanceToDrag)
				return;
			isDragPending = false;
			isDragging = true;
			AsLeftButton(eventData, base.OnBeginDrag);
		}
		AsLeftButton(eventData, base.OnDrag);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton)
			return;
		isDragPending = false;
		if (!isDragging)
			return;
		isDragging = false;
		AsLeftButton(eventData, base.OnEndDrag);
	}

	// The scroll rect itself follows only the left button.
	private static void AsLeftButton(PointerEventData eventData, System.Action<PointerEventData> handler)
	{
		PointerEventData.InputButton button = eventData.button;
		eventData.button = PointerEventData.InputButton.Left;
		handler(eventData);
		eventData.button = button;
	}
}
