using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// What the main pointer did this frame. Moved is every frame the pointer stays down after the
/// press, whether or not it moved; LongPress takes one such frame's place.
/// </summary>
public enum PointerPhase
{
	None,
	Began,
	Moved,
	LongPress,
	Ended,
	Canceled,
}

public enum InputMode
{
	Mouse,
	Touch,
}

/// <summary>
/// The main pointer (the left mouse button, or the first finger down) as one phase a frame, read
/// from UnityService so that a replayed session drives it too. It updates itself on the first read
/// in a frame, and works from what is held rather than from this frame's down and up flags, so a
/// frame that nobody read loses no press or release.
/// </summary>
public static class PointerInput
{
	/// <summary>
	/// Seconds a press must stay within MoveThreshold to become a long press.
	/// </summary>
	public const float LongPressTime = 0.5f;
	/// <summary>
	/// Screen pixels the pointer must move from where it was pressed before HasMoved is set.
	/// </summary>
	public const float MoveThreshold = 10f;

	private static int lastUpdatedFrame = -1;
	private static PointerPhase phase;
	private static InputMode inputMode;
	private static bool hasMoved;
	private static bool isPressed;
	private static bool isLongPressDone;
	private static int fingerId;
	private static float pressTime;
	private static Vector2 pressPosition;
	private static Vector2 position;
	private static Vector3 lastMousePosition;

	public static PointerPhase Phase
	{
		get { Refresh(); return phase; }
	}

	/// <summary>
	/// True once the pointer has gone MoveThreshold from where it was pressed; kept until the next
	/// press, so the release frame still tells a drag from a tap.
	/// </summary>
	public static bool HasMoved
	{
		get { Refresh(); return hasMoved; }
	}

	/// <summary>
	/// Touch while any finger is down; otherwise Mouse once the mouse is pressed or moves.
	/// </summary>
	public static InputMode InputMode
	{
		get { Refresh(); return inputMode; }
	}

	/// <summary>
	/// Screen position of the touch at that index, or of the mouse; an index with no touch gives
	/// the main pointer's position.
	/// </summary>
	public static Vector2 GetPointerPosition(int index = 0)
	{
		Refresh();
		if (inputMode == InputMode.Touch && index >= 0 && index < UnityService.touchCount)
			return UnityService.GetTouch(index).position;
		if (inputMode == InputMode.Mouse)
			return UnityService.mousePosition;
		return position;
	}

	/// <summary>
	/// Index of the touch with this finger id among this frame's touches, or -1.
	/// </summary>
	public static int GetTouchIndexByFingerId(int id)
	{
		for (int i = 0; i < UnityService.touchCount; i++)
		{
			if (UnityService.GetTouch(i).fingerId == id)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Whether a UI object is under the pointer: for touch, the touch at that index; for the mouse,
	/// index is the button (0 left, 1 right, 2 middle), as the event system's pointer ids count them.
	/// </summary>
	public static bool IsPointerOverUI(int index = 0)
	{
		Refresh();
		if (inputMode == InputMode.Touch)
			return index < UnityService.touchCount && EventSystem.current.IsPointerOverGameObject(UnityService.GetTouch(index).fingerId);
		return EventSystem.current.IsPointerOverGameObject(-1 - index);
	}

	/// <summary>
	/// The press in progress will not become a long press (a drag has started from it).
	/// </summary>
	public static void SetCancelLongPress()
	{
		Refresh();
		isLongPressDone = true;
	}

	private static void Refresh()
	{
		int frame = UnityService.frameCount;
		if (frame == lastUpdatedFrame)
			return;
		// A clock that went back is a new session (a replay, a restarted engine): no press carries over.
		if (frame < lastUpdatedFrame)
			isPressed = false;
		lastUpdatedFrame = frame;

		bool pressedNow;
		bool canceled = false;
		if (UnityService.touchCount > 0)
		{
			inputMode = InputMode.Touch;
			// The press follows the finger that began it; a new press takes the first finger.
			int index = isPressed ? GetTouchIndexByFingerId(fingerId) : 0;
			if (index >= 0)
			{
				Touch touch = UnityService.GetTouch(index);
				canceled = touch.phase == TouchPhase.Canceled;
				pressedNow = !canceled && touch.phase != TouchPhase.Ended;
				if (!isPressed)
					fingerId = touch.fingerId;
				position = touch.position;
			}
			else
			{
				pressedNow = false;
			}
		}
		else
		{
			Vector3 mousePosition = UnityService.mousePosition;
			bool mouseDown = UnityService.GetMouseButton(0);
			if (mouseDown || mousePosition != lastMousePosition)
				inputMode = InputMode.Mouse;
			lastMousePosition = mousePosition;
			// A finger that was down and is gone without an Ended phase still ends the press.
			pressedNow = inputMode == InputMode.Mouse && mouseDown;
			if (inputMode == InputMode.Mouse)
				position = mousePosition;
		}

		if (!isPressed)
		{
			if (pressedNow)
			{
				isPressed = true;
				phase = PointerPhase.Began;
				hasMoved = false;
				isLongPressDone = false;
				pressTime = UnityService.time;
				pressPosition = position;
			}
			else
			{
				phase = PointerPhase.None;
			}
			return;
		}

		if (!pressedNow)
		{
			isPressed = false;
			phase = canceled ? PointerPhase.Canceled : PointerPhase.Ended;
			return;
		}

		if (!hasMoved && (position - pressPosition).sqrMagnitude >= MoveThreshold * MoveThreshold)
			hasMoved = true;

		if (!hasMoved && !isLongPressDone && UnityService.time - pressTime >= LongPressTime)
		{
			isLongPressDone = true;
			phase = PointerPhase.LongPress;
		}
		else
		{
			phase = PointerPhase.Moved;
		}
	}
}
