/*
 * Turns pointer, touch, macOS trackpad and mouse-wheel input into zoom and pan of an orthographic
 * sheet camera, and moves the camera to keep the edit or playing cursor in view. Each frame Update
 * runs HandleZoom and then HandleDrag. Zoom changes go through CallChangeZoomRoutine, which keeps
 * one ChangeZoom coroutine running; that coroutine resizes both cameras, updates the slider and
 * may reskin the sheet. Drags start through a coroutine that waits for enough pointer movement and
 * then hands off through hasDragStarted; releases feed a ring buffer of recent camera deltas into
 * inertia. Cursor events tween the camera with DOTween, and AutoScrollButton.interactable records
 * whether the view follows the playing cursor.
 */
using System.Collections;
using DG.Tweening;
using RRalha.MacOSTrackpadPlugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TouchPhase = UnityEngine.TouchPhase;

public class SheetZoomAndDrag : MonoBehaviour
{
	/// <summary>
	/// Set by the first component to run Awake; later instances leave it unchanged.
	/// </summary>
	public static SheetZoomAndDrag instance;

	[SerializeField] private ScoreObject scoreObject;
	[SerializeField] private SheetActions sheetActions;
	[SerializeField] private Camera sheetCamera;
	[SerializeField] private Camera overlayCamera;
	[SerializeField] private Slider sliderZoom;
	[SerializeField] private Button AutoScrollButton;
	[SerializeField] private CameraBoundsManager cameraBoundsManager;

	#region Zoom config editor variables
	[Header("Zoom")]
	[SerializeField] private float mouseWheelZoomStrength = 1;
	/// <summary>
	/// Upper clamp for every zoom target and for the slider range set in Start.
	/// </summary>
	[SerializeField] private float maxZoom = 2.0f;
	/// <summary>
	/// Overwritten by UpdateZooms, which derives it from the staff count.
	/// </summary>
	[SerializeField] private float minZoom = 0.7f;
	/// <summary>
	/// Overwritten by UpdateZooms, so the serialized value is replaced at Start.
	/// </summary>
	[SerializeField] private float defaultZoomOnNewSheet = 1.5f;
	/// <summary>
	/// Fractions of the zoom range, (zoom - minZoom) / (maxZoom - minZoom), at which
	/// ChangeSheetSkinIfNeeded switches to the Medium and Large skins.
	/// </summary>
	[SerializeField] private float minPercentZoomForMedium = 0.2f;
	[SerializeField] private float minPercentZoomForLarge = 0.7f;
	/// <summary>
	/// Zoom change per pixel of change in finger distance; spreading the fingers 200 px beyond the
	/// start distance adds 0.6 to the zoom.
	/// </summary>
	[SerializeField] private float zoomPerFingerDistance = 0.003f;
	[SerializeField] private float doubleClickIntervalDuration = 0.5f;
	[SerializeField] private float elasticViewSizeMultiplier = 10f; // Exceeding margin will be elastic in the range (viewSize * elasticViewSize) to explicit the end of the available range
	[SerializeField] private float inertiaDuration = 1.5f;
	/// <summary>
	/// Compared against the squared length of the averaged per-frame camera delta on release; Start
	/// multiplies it by the square of the score's x scale so it matches world units.
	/// </summary>
	[SerializeField] private float minAvgSqrMovementForInertia = 10;
	/// <summary>
	/// Scales how fast an out-of-bounds offset is added to inertiaMove to slow and stop the
	/// inertia.
	/// </summary>
	[SerializeField] private float elasticStrengthOverInertia = 1;
	/// <summary>
	/// World units of vertical camera movement per wheel unit when scrolling without Control; Start
	/// multiplies it by the score's y scale.
	/// </summary>
	[SerializeField] private float mouseWheelStrength = 1000.0f;
	[SerializeField] private float viewBottomPadding = 75; // Extra pixels above bottom of the view bounds to ensure that the sheet will never completely disappear.
	[Header("Inertia & Snapping to bounds")]
	[SerializeField] private AnimationCurve elasticCurve;
	/// <summary>
	/// Evaluated at the elapsed fraction of the inertia (1 - inertiaPercent) to scale the per-frame
	/// inertia step.
	/// </summary>
	[SerializeField] private AnimationCurve inertiaSpeedCurve;

	[Header("Play seeking")]
	[SerializeField] private float toolbarScreenPercentage = 0.22f;
	[SerializeField] private float topPaddingInPercentageWhenPlaying = 0.1f;
	[SerializeField] private float bottomPaddingInPercentageWhenPlaying = 0.03f;
	[SerializeField] private float sidePaddingInPercentageWithKeyboard = 0.1f;
	[SerializeField] private float sidePaddingInPercentageWhilePlaying = 0.15f;
	[SerializeField] private float softSeekDuration = 0.8f;
	[SerializeField] private float jumpSeekDuration = 0.4f;
	[SerializeField] private Ease softSeekEaseType = Ease.OutQuad;
	[SerializeField] private Ease jumpSeekEaseType = Ease.OutBack;
	#endregion

	/// <summary>
	/// Current zoom; the orthographic size is 512 * score y scale / zoom, so a higher value shows
	/// less of the sheet.
	/// </summary>
	private float zoom;
	private SheetSkinType lastSheetSkinType;
	/// <summary>
	/// Finger distance at the start of a pinch; zero means no pinch is being tracked, and
	/// HandleZoom resets it to zero when fewer than two pointers remain.
	/// </summary>
	private float touchDistanceOnBeginPinch;
	/// <summary>
	/// Pinch distance difference from the previous frame, used to choose between slow and fast zoom
	/// animation rates.
	/// </summary>
	private float touchPinchDifferenceOfLastFrame;
	private float zoomOnBeginPinch;
	private const float zoomIncreaseAndDecreaseUnit = 0.2f;
	/// <summary>
	/// Squared screen distance (1.5 times the drag threshold, squared) within which both taps of a
	/// double tap must stay; with a threshold of 10 px this is 225.
	/// </summary>
	private float zoomDoubleTapMaxDistance;
	private Transform sheetCameraTransform;

	private bool isDraggingSheet;
	private Vector2 startDragPosition;
	private int currentFingerId;
	private Vector2 startDragCameraPosition;
	/// <summary>
	/// Camera displacement since the drag began, subtracted from the pointer's world movement
	/// because ScreenToWorldPoint already includes the camera's own shift.
	/// </summary>
	private Vector2 lastDragPositionDelta;
	/// <summary>
	/// Per-frame camera step applied during inertia, scaled each frame by inertiaSpeedCurve.
	/// </summary>
	private Vector2 inertiaMove;
	/// <summary>
	/// Inertia step as computed on release; any axis of inertiaMove whose sign no longer matches it
	/// is zeroed, so elastic correction can stop the inertia but not reverse it.
	/// </summary>
	private Vector2 originalInertiaMove;
	/// <summary>
	/// Runs from 1 down to 0 over inertiaDuration seconds; any value above 0 means inertia is
	/// active.
	/// </summary>
	private float inertiaPercent;
	/// <summary>
	/// Ring buffer of the last ten per-frame camera deltas, averaged on release to get the inertia
	/// step.
	/// </summary>
	private Vector2[] lastPositionDeltas = new Vector2[sizeForLastPositionDeltas];
	private const int sizeForLastPositionDeltas = 10;
	private int deltasWriteIndex;
	/// <summary>
	/// Cleared while the code sets the slider itself, so OnZoomSliderValueChange ignores that
	/// change instead of starting another zoom.
	/// </summary>
	private bool wasSliderDragged = true;
	private bool isSheetPlayerPlaying;
	/// <summary>
	/// Set when the camera may be outside its bounds after a zoom or a release, and cleared by
	/// HandleDrag once a frame brings no movement and no bounds correction.
	/// </summary>
	private bool shouldCheckMovementToStayInBounds;
	/// <summary>
	/// Coroutine handles below are null when the routine is not running, which is how callers avoid
	/// starting a second copy.
	/// </summary>
	private IEnumerator zoomByDoubleClickRoutine;
	/// <summary>
	/// Set by WaitForEnoughMovementAndStartDrag and consumed by the next HandleDrag, which then
	/// initializes the drag.
	/// </summary>
	private bool hasDragStarted;
	private IEnumerator waitForEnoughMovementAndStartDrag_Routine;
	/// <summary>
	/// Read once when the component is created; used to turn the trackpad plugin's touch positions
	/// into pixels.
	/// </summary>
	private Vector2 screenSize = new Vector2(Screen.width, Screen.height);
	private IEnumerator zoomAnimationRoutine;

	/// <summary>
	/// Squared drag threshold in pixels, compared against squared pointer movement; a threshold of
	/// 10 px gives 100.
	/// </summary>
	private int distanceToStartDrag;
	private const float zoomRateForDoubleClick = 4f;
	private const float zoomRateForZoomBarForSlowDrag = 2f;
	private const float zoomRateForZoomBarForFastDrag = 10f;
	private const float zoomThresholdForZoomBar = 0.3f;
	private const float zoomRateForKeyboardAndMouseWheel = 2f;
	private const float zoomAnimationRateForSlowPinch = 3f;
	private const float zoomAnimationRateForFastPinch = 25f;
	private const float zoomThresholdForPinch = 6f;
	private const float stateRendererMultiplierValue = 0.5f;

	/// <summary>
	/// Keeps the pinch branch of HandleZoom active for trackpad input.
	/// </summary>
	private bool zoomWithTouchpad;
	private bool hasZoomStarted;

	private void Awake()
	{
		// Subscribes to the cursor and player events; the new-sheet listener is added later in
		// Start, after the first camera placement.
		Events.AddListenersPack(this)
			.AddListener<CursorPositionChangedEvent>(OnCursorPositionChangedEvent)
			.AddListener<SheetPlayerPlayEvent>(OnSheetPlayerPlayEvent)
			.AddListener<SheetPlayerPauseEvent>(OnSheetPlayerPauseEvent)
			.AddListener<SheetPlayerStopEvent>(OnSheetPlayerStopEvent)
			.AddListener<SheetPlayingPositionChangedEvent>(OnSheetPlayingPositionChangedEvent);

		if (instance == null)
			instance = this;
	}

	private void Start()
	{
		// Squared so that the comparison in WaitForEnoughMovementAndStartDrag can use sqrMagnitude
		// without a square root.
		distanceToStartDrag = EventSystem.current.pixelDragThreshold * EventSystem.current.pixelDragThreshold;
		Vector2 scaleFromScoreObject = scoreObject.transform.localScale;

		// Squared to match the squared-length comparison in HandleDrag.
		this.minAvgSqrMovementForInertia *= Mathf.Pow(scaleFromScoreObject.x, 2);
		this.mouseWheelStrength *= scaleFromScoreObject.y;
		viewBottomPadding *= scaleFromScoreObject.y;
		zoomDoubleTapMaxDistance = Mathf.Pow(EventSystem.current.pixelDragThreshold * 1.5f, 2);
		sheetCameraTransform = sheetCamera.transform;

		lastSheetSkinType = scoreObject.DynamicValuesConfig.SkinType;

		// Recomputes minZoom and the default zoom from the staff count and applies that zoom
		// before the slider range is set.
		UpdateZooms();

		this.sliderZoom.minValue = minZoom;
		this.sliderZoom.maxValue = maxZoom;

		// Places the camera at the top-left of the current sheet right away, as it does again for
		// every later NewSheetCreatedEvent.
		OnNewSheetCreation(null);

		Events.AddListenersPack(this).AddListener<NewSheetCreatedEvent>(OnNewSheetCreation);

		// Sets the underlay scale from the zoom as it stands after UpdateZooms.
		SetStateRendererScale();
	}

	/// <summary>
	/// Starts from a minimum zoom of 0.7 and a default of 1.2 and lowers both per staff beyond the
	/// first, with a floor of 0.4 for each. With 3 staves minZoom becomes 0.6 and the default 0.8;
	/// with 7 staves the default drops to 0 and is raised to 0.4. The very large rate makes
	/// ChangeZoom's first step overshoot the target so it snaps there in a single frame.
	/// </summary>
	public void UpdateZooms()
	{
		int staffQty = scoreObject.Score.AllStaves.Count;
		defaultZoomOnNewSheet = 1.2f;

		minZoom = 0.7f;
		if (staffQty > 1)
		{
			this.minZoom -= 0.05f * (staffQty - 1);
			defaultZoomOnNewSheet -= zoomIncreaseAndDecreaseUnit * (staffQty - 1);
		}

		if (this.minZoom < 0.4f)
		{
			minZoom = 0.4f;
		}

		if (defaultZoomOnNewSheet < 0.4f)
			defaultZoomOnNewSheet = 0.4f;

		Vector3 center = ScreenManager.GetSafeArea().center;
		CallChangeZoomRoutine(defaultZoomOnNewSheet, center, 2.1474836E+09f);
	}

	private void Update()
	{
		// The trackpad plugin is kept initialized only while the sheet's input context is being
		// processed and is terminated otherwise.
		if (sheetActions.inputContext.IsBeingProcessed())
		{
			if (!MacOSTrackpadInput.IsInitialized())
			{
				MacOSTrackpadInput.Initialize();
			}
		}
		else
		{
			if (MacOSTrackpadInput.IsInitialized())
			{
				MacOSTrackpadInput.Terminate();
			}
		}

		// Zoom runs before drag each frame, so a pinch started this frame is seen before drag
		// detection.
		this.HandleZoom();
		this.HandleDrag();
	}

	public void OnZoomSliderValueChange(float value)
	{
		if (!wasSliderDragged)
		{
			return;
		}
		// Rounds the slider value to 0.1 steps and writes it back to the slider without
		// re-entering this handler.
		float croppedZoomValue = ChangeZoomBarLabel(value);

		// Jumps of at least 0.3 animate at 10 zoom units per second and smaller ones at 2.
		float zoomRate = Mathf.Abs(croppedZoomValue - zoom) < zoomThresholdForZoomBar ? zoomRateForZoomBarForSlowDrag : zoomRateForZoomBarForFastDrag;

		if (croppedZoomValue != zoom)
		{
			Vector2 center = ScreenManager.GetSafeArea().center;
			CallChangeZoomRoutine(croppedZoomValue, center, zoomRate);
		}
	}

	/// <summary>
	/// Following is represented by a non-interactable AutoScrollButton; pressing it turns following
	/// back on.
	/// </summary>
	public void OnFollowPlayingCursorButtonClick()
	{
		StartFollowingPlayingCursor();
	}

	public bool IsSheetMoving()
	{
		// True while a drag is active, inertia is running, or the camera may still need a bounds
		// correction.
		return isDraggingSheet || inertiaPercent > 0 || shouldCheckMovementToStayInBounds;
	}

	public bool IsSheetInteractable()
	{
		// Treats the sheet as interactable once the current inertia step, inertiaMove scaled by
		// inertiaPercent, is shorter than 0.08.
		return inertiaMove.magnitude * inertiaPercent < 0.08f;
	}

	// Called when the user presses the zoom + button
	public void IncreaseZoom()
	{
		Vector3 center = ScreenManager.GetSafeArea().center;
		CallChangeZoomRoutine(zoom + zoomIncreaseAndDecreaseUnit, center, zoomRateForKeyboardAndMouseWheel);
	}

	// Called when the user presses the zoom - button
	public void DecreaseZoom()
	{
		Vector3 center = ScreenManager.GetSafeArea().center;
		CallChangeZoomRoutine(zoom - zoomIncreaseAndDecreaseUnit, center, zoomRateForKeyboardAndMouseWheel);
	}

	public void AlignLeft()
	{
		Vector3 cameraPosition = sheetCameraTransform.position;
		// Moves the camera far to the left and lets CalculateOffsetToStayInBounds bring it back
		// within bounds, which leaves it at the left limit when -1000 lies beyond that limit.
		cameraPosition.x = -1000;

		Vector3 cameraAvoidingBounds = cameraPosition + (Vector3) cameraBoundsManager.CalculateOffsetToStayInBounds(cameraPosition, 0, 0);
		sheetCameraTransform.position = cameraAvoidingBounds;
	}

	private float ChangeZoomBarLabel(float zoomValue)
	{
		wasSliderDragged = false;
		// With a factor of 10 this rounds to one decimal: 1.234 becomes round(12.34) / 10 = 1.2.
		float croppedZoomValue = Mathf.Round(zoomValue * zoomRateForZoomBarForFastDrag) / zoomRateForZoomBarForFastDrag;

		sliderZoom.value = croppedZoomValue;
		wasSliderDragged = true;

		return croppedZoomValue;
	}

	/// <summary>
	/// Playback focus is skipped while AutoScrollButton is interactable, because the user has taken
	/// manual control, unless the position change comes from keyboard playing.
	/// </summary>
	private void OnSheetPlayingPositionChangedEvent(SheetPlayingPositionChangedEvent e)
	{
		if (AutoScrollButton.interactable && !e.IsKeyboard) // Not when playing with keyboard
		{
			return;
		}

		// Stops inertia so it does not fight the camera tween started by CalculateFocus.
		if (inertiaPercent > 0)
			inertiaPercent = 0;

		// Starting a measure line counts as the first measure, which lets KeepRectangleInScreen
		// center on it and use the jump seek.
		CalculateFocus(e.PlayingCursor, null, true, e.MeasureObject.IndexInMeasureLine == 0, e.IsKeyboard);
	}

	private void OnCursorPositionChangedEvent(CursorPositionChangedEvent ev)
	{
		// The focus moves are ignored during a drag so the camera stays under the user's finger.
		if (isDraggingSheet)
			return;

		// While playing, a cursor change hands control back to the user by re-enabling the follow
		// button.
		ZoomOrDragWhilePlayingScore();

		if (inertiaPercent > 0)
			inertiaPercent = 0;

		CalculateFocus(ev.Cursor, ev.SelectionRect, false, false, ev.IsKeyboard);
	}

	/// <summary>
	/// This will ensure that the full rect focused will be completely visible,
	/// or as much as possible if that's not possible, unless player is playing,
	/// in which case the element starting the focus will be visible (the cursor).
	/// 
	/// isPlayingCursor == true means the screen will always stay focused on the
	/// start of the area for rects not fitting in the screen.
	/// </summary>
	private void CalculateFocus(Transform cursorTransform, Rect? selectionRect, bool isPlayingCursor, bool isFirstMeasureOfLine, bool isKeyboard)
	{
		// Builds the camera's view rectangle in world units and the rectangle that must be shown,
		// and passes both with the safe area to KeepRectangleInScreen.
		Vector3 cameraPosition = sheetCameraTransform.position;
		Vector2 screenSizeInUnits = sheetCamera.GetScreenSizeInWorldUnits();
		Rect screenMargin = ScreenManager.GetSafeAreaInWorldUnits(sheetCamera);
		float toolbarOffset = screenSizeInUnits.y * toolbarScreenPercentage;
		float bottomOffset = screenSizeInUnits.y * bottomPaddingInPercentageWhenPlaying;
		// Uses the selection only when it fits within the safe area, with its height reduced by
		// the toolbar and bottom padding, and only when neither playback nor keyboard drives the
		// change; otherwise it uses a box centered on the cursor. The playing cursor's height
		// comes from its SpriteRenderer size, other cursors use their local scale.
		Rect focusRect = isPlayingCursor || isKeyboard || !(selectionRect.Value.width < screenMargin.width) || !(selectionRect.Value.height < screenMargin.height - bottomOffset - toolbarOffset) ? new Rect(cursorTransform.position.x - cursorTransform.localScale.x / 2, cursorTransform.position.y - (isPlayingCursor ? cursorTransform.GetComponent<SpriteRenderer>().size.y : cursorTransform.localScale.y) / 2, cursorTransform.localScale.x, isPlayingCursor ? cursorTransform.GetComponent<SpriteRenderer>().size.y : cursorTransform.localScale.y) : selectionRect.Value;

		Rect cameraRect = new Rect(cameraPosition.x - screenSizeInUnits.x / 2, cameraPosition.y - screenSizeInUnits.y / 2, screenSizeInUnits.x, screenSizeInUnits.y);

		KeepRectangleInScreen(cameraRect, screenMargin, focusRect, isPlayingCursor, isFirstMeasureOfLine, isKeyboard);
	}

	private void OnSheetPlayerPlayEvent(SheetPlayerPlayEvent e)
	{
		isSheetPlayerPlaying = true;
	}

	private void OnSheetPlayerPauseEvent(SheetPlayerPauseEvent e)
	{
	}

	/// <summary>
	/// Playing ends here; if the user had taken manual control, following is turned back on for the
	/// next playback.
	/// </summary>
	private void OnSheetPlayerStopEvent(SheetPlayerStopEvent e)
	{
		isSheetPlayerPlaying = false;

		if (AutoScrollButton.IsInteractable())
			StartFollowingPlayingCursor();
	}

	private void OnNewSheetCreation(NewSheetCreatedEvent e)
	{
		// Puts the camera center at the sheet's top-left corner and then corrects it by the bounds
		// offset.
		Rect sheetBounds = scoreObject.GetSheetBounds();
		Vector3 initialPosition = new Vector3(sheetBounds.xMin, sheetBounds.yMax, 0);
        Vector3 cameraAvoidingBounds = initialPosition + (Vector3) cameraBoundsManager.CalculateOffsetToStayInBounds(initialPosition, 0, 0);
		sheetCameraTransform.position = cameraAvoidingBounds;
	}

	/// <summary>
	/// Disabling the button marks the camera as following the playing cursor;
	/// ZoomOrDragWhilePlayingScore enables it again.
	/// </summary>
	private void StartFollowingPlayingCursor()
	{
		AutoScrollButton.interactable = false;
	}

	/// <summary>
	/// Any manual zoom or pan during playback calls this, which stops the camera from following the
	/// playing cursor.
	/// </summary>
	private void ZoomOrDragWhilePlayingScore()
	{
		if (isSheetPlayerPlaying && !AutoScrollButton.interactable)
			AutoScrollButton.interactable = true;
	}

	// The user can zoom in the score sheet either by pressing + or - or by double click
	private void HandleZoom()
	{
		// No zoom input is handled while a menu or sheet item is being dragged.
		if (sheetActions.IsDraggingMenuOrSheetItem())
		{
			return;
		}

		if (IsZoomingWithMouseWheel())
		{
			// Control plus the wheel zooms around the pointer, and the new target is clamped to
			// the allowed range before comparing.
			float newZoom = zoom + UnityService.GetAxis("Mouse ScrollWheel") * mouseWheelZoomStrength;
			newZoom = Mathf.Clamp(newZoom, minZoom, maxZoom);

			if (newZoom != zoom)
			{
				Vector3 pointerPosition = PointerInput.GetPointerPosition(0);
				CallChangeZoomRoutine(newZoom, pointerPosition, zoomRateForKeyboardAndMouseWheel);
			}

			ZoomOrDragWhilePlayingScore();
		}

		// A press on a valid target starts the double-click detector unless one is already
		// waiting.
		if (HasStartedPressingOnValidSheetDoubleClickZoomTarget())
		{
			if (zoomByDoubleClickRoutine == null)
			{
				zoomByDoubleClickRoutine = ZoomByDoubleClick();
				StartCoroutine(zoomByDoubleClickRoutine);
			}
		}

		var touchCount = UnityService.touchCount;
		var overUi = PointerInput.IsPointerOverUI(0);
		var overUi2 = PointerInput.IsPointerOverUI(1);

		// Pinch mode is entered with two touches outside UI, with two trackpad touches outside UI
		// while neither the left nor the right mouse button is held, or while a trackpad pinch is
		// already active.
		if (touchCount >= 2 && !overUi && !overUi2
			|| (MacOSTrackpadInput.touchCount == 2 && !overUi
				&& !UnityService.GetMouseButton(0) && !UnityService.GetMouseButton(1))
			|| zoomWithTouchpad)
		{
			InputMode inputMode = PointerInput.InputMode;

			Vector2 touchPos1, touchPos2;

			if (inputMode == InputMode.Touch)
			{
				touchPos1 = UnityService.GetTouch(0).position;
				touchPos2 = UnityService.GetTouch(1).position;
			}
			else
			{
				// Trackpad positions are scaled by screenSize into pixel coordinates.
				touchPos1 = Vector2.Scale(MacOSTrackpadInput.GetTouch(0).Position, screenSize);
				touchPos2 = Vector2.Scale(MacOSTrackpadInput.GetTouch(1).Position, screenSize);
				zoomWithTouchpad = true;
			}

			// Set initial parameters
			float fingerDistance = Vector2.Distance(touchPos1, touchPos2);

			// The first frame of a pinch records the finger distance and the zoom; these stay
			// fixed until the pinch ends.
			if (touchDistanceOnBeginPinch == 0)
			{
				if (!PointerInput.IsPointerOverUI(0)
					|| PointerInput.InputMode == InputMode.Touch
						&& !PointerInput.IsPointerOverUI(0)
						&& !PointerInput.IsPointerOverUI(1))
				{
					// Stop playing cursor mode if sheet is zoomed while movement
					ZoomOrDragWhilePlayingScore();

					touchDistanceOnBeginPinch = fingerDistance;
					touchPinchDifferenceOfLastFrame = touchDistanceOnBeginPinch;
					zoomOnBeginPinch = zoom;
				}
			}

			// Zoom while dragging
			float touchDistanceDifference = fingerDistance - touchDistanceOnBeginPinch;

			/// For iOS the hasZoomStarted threshold is lower because for some reason the 2 pointers almost never go further than 2... :/
			float zoomStartMultiplier = inputMode == InputMode.Touch ? 2f : zoomRateForDoubleClick;

			if (zoomWithTouchpad)
			{
				if (!UnityService.GetMouseButtonDown(0) || !UnityService.GetMouseButtonDown(1))
				{
					zoomWithTouchpad = false;
				}
			}

			// The pinch counts only after the fingers move apart or together by the drag threshold
			// times the multiplier (2 for touch, 4 otherwise); the start distance is then reset so
			// the motion before that point does not jump the zoom.
			if (!
				hasZoomStarted
				&& (Mathf.Abs(touchDistanceDifference) >= EventSystem.current.pixelDragThreshold * zoomStartMultiplier)
				)
			{
				// This touch difference is considerate enough like to think the user wants to start zoom/dragging
				hasZoomStarted = true;

				// Update initial parameters to ignore values before the effective start of events
				touchDistanceOnBeginPinch = fingerDistance;
				// Clean up difference value
				touchDistanceDifference = 0;
			}

			if (hasZoomStarted && touchDistanceOnBeginPinch != 0)
			{
				// How much the pinch changed since last frame chooses the animation rate: under 6
				// px it is 3 zoom units per second, otherwise 25.
				float touchDifferenceBetweenLastFrame = Mathf.Abs(touchPinchDifferenceOfLastFrame - touchDistanceDifference);

				if (touchDifferenceBetweenLastFrame != 0)
				{
					float zoomRate = touchDifferenceBetweenLastFrame < zoomThresholdForPinch ? zoomAnimationRateForSlowPinch : zoomAnimationRateForFastPinch;

					// Update the new last total distance reference
					touchPinchDifferenceOfLastFrame = touchDistanceDifference;

					float zoomPerScreenUnitScaled = zoomPerFingerDistance;

					float newZoom = zoomOnBeginPinch + touchDistanceDifference * zoomPerScreenUnitScaled;

					newZoom = Mathf.Clamp(newZoom, minZoom, maxZoom);

					if (newZoom != zoom)
					{
						// Touch zooms around the midpoint between the fingers; trackpad zooms
						// around the pointer.
						Vector3 zoomPoint = inputMode == InputMode.Touch ? (touchPos1 + touchPos2) / 2 : PointerInput.GetPointerPosition(0);

						CallChangeZoomRoutine(newZoom, zoomPoint, zoomRate);
					}
				}
			}
		}
		else
		{
			// There are less than 2 pointers touching the screen
			// If distanceOnBeginPinch had a value, it means there were pointer who started pressing,
			// we reset that as they are not usable anymore.
			if (touchDistanceOnBeginPinch != 0)
			{
				touchDistanceOnBeginPinch = 0;
				hasZoomStarted = false;
				zoomWithTouchpad = false;
			}
		}
	}

	/// <summary>
	/// True only when the wheel moves outside UI with either Control key held;
	/// IsScrollingWithMouseWheel needs Control released, so the two never both apply.
	/// </summary>
	private bool IsZoomingWithMouseWheel()
	{
		return UnityService.GetAxis("Mouse ScrollWheel") != 0
			   && !PointerInput.IsPointerOverUI(0)
			   && (UnityService.GetKey(KeyCode.LeftControl) || UnityService.GetKey(KeyCode.RightControl));
	}

	/// <summary>
	/// A double-click candidate is a single new touch, or a left-button press without the right
	/// button held, outside UI and on a target that sheetActions accepts.
	/// </summary>
	private bool HasStartedPressingOnValidSheetDoubleClickZoomTarget()
	{
		if (PointerInput.InputMode == InputMode.Touch &&
			UnityService.touchCount == 1 && UnityService.GetTouch(0).phase == TouchPhase.Began
		    || PointerInput.InputMode == InputMode.Mouse && UnityService.GetMouseButtonDown(0) && !UnityService.GetMouseButton(1)
		)
		{
			if (!PointerInput.IsPointerOverUI(0))
			{
				return sheetActions.IsPointerHittingAValidSheetDoubleClickZoomTarget();
			}
		}

		return false;
	}

	/// <summary>
	/// Waits up to 0.5 s for the first release and drops the gesture if the pointer moved too far.
	/// It then waits up to doubleClickIntervalDuration for a second press near the first. That
	/// press toggles to minZoom when already at maxZoom, and to maxZoom otherwise, around the first
	/// tap's position. The routine clears its own handle when it ends, so HandleZoom can start a
	/// new one.
	/// </summary>
	private IEnumerator ZoomByDoubleClick()
	{
		float initialTime = UnityService.time;
		Vector2 initialPos = PointerInput.GetPointerPosition(0);

		while (UnityService.time - initialTime < 0.5f)
		{
			if (PointerInput.InputMode == InputMode.Touch &&
				UnityService.touchCount == 1 && UnityService.GetTouch(0).phase == TouchPhase.Ended ||
				PointerInput.InputMode == InputMode.Mouse && UnityService.GetMouseButtonUp(0) && !UnityService.GetMouseButton(1)
			)
			{
				if ((initialPos - PointerInput.GetPointerPosition(0)).sqrMagnitude >= zoomDoubleTapMaxDistance)
					break;

				float secondInitialTime = UnityService.time;
				while (UnityService.time - secondInitialTime < doubleClickIntervalDuration)
				{
					if (PointerInput.InputMode == InputMode.Touch &&
						UnityService.touchCount == 1 && UnityService.GetTouch(0).phase == TouchPhase.Began ||
						PointerInput.InputMode == InputMode.Mouse && UnityService.GetMouseButtonDown(0) && !UnityService.GetMouseButton(1)
					)
					{
						if ((initialPos - PointerInput.GetPointerPosition(0)).sqrMagnitude < zoomDoubleTapMaxDistance
							&& sheetActions.IsPointerHittingAValidSheetDoubleClickZoomTarget()
						)
						{
							CallChangeZoomRoutine(zoom == maxZoom ? minZoom : maxZoom, initialPos, zoomRateForDoubleClick);
						}
						zoomByDoubleClickRoutine = null;
						yield break;
					}

					yield return null;
				}
			}

			yield return null;
		}

		zoomByDoubleClickRoutine = null;
	}

	/// <summary>
	/// Stops any running zoom animation first, so the latest target always replaces an older one
	/// instead of two coroutines changing zoom together.
	/// </summary>
	private void CallChangeZoomRoutine(float newZoom, Vector2 zoomPoint, float zoomRate)
	{
		if (zoomAnimationRoutine != null)
		{
			StopCoroutine(zoomAnimationRoutine);
			zoomAnimationRoutine = null;
		}

		zoomAnimationRoutine = ChangeZoom(newZoom, zoomPoint, zoomRate);
		StartCoroutine(zoomAnimationRoutine);
	}

	/// <summary>
	/// Moves zoom toward the clamped target at zoomRate units per second and snaps to the target
	/// when a step overshoots it. Each step keeps the world point under zoomPoint fixed. It records
	/// that point before resizing the cameras and shifts the camera by how far the point moved.
	/// </summary>
	private IEnumerator ChangeZoom(float newZoom, Vector2 zoomPoint, float zoomRate)
	{
		newZoom = Mathf.Clamp(newZoom, minZoom, maxZoom);
		float initialZoom = zoom;
		float rate = newZoom < initialZoom ? -zoomRate : zoomRate;

		while (zoom != newZoom)
		{
			zoom = Mathf.Clamp(zoom + UnityService.deltaTime * rate, minZoom, maxZoom);

			if (rate > 0 && zoom > newZoom || rate < 0 && zoom < newZoom)
			{
				zoom = newZoom;
			}

			ChangeZoomBarLabel(zoom);
			shouldCheckMovementToStayInBounds = true;

			Vector3 point = sheetCamera.ScreenToWorldPoint(zoomPoint);

			// At zoom 2 with a score y scale of 1 the orthographic size is 256; the overlay camera
			// gets the same size so both stay aligned.
			float sceneCameraSize = 1f / zoom * 512f * scoreObject.transform.localScale.y;
			sheetCamera.orthographicSize = sceneCameraSize;
			overlayCamera.orthographicSize = sceneCameraSize;

			Vector3 afterZoomPoint = sheetCamera.ScreenToWorldPoint(zoomPoint);
			sheetCameraTransform.position -= afterZoomPoint - point;
			SetStateRendererScale();

			ChangeSheetSkinIfNeeded();

			yield return null;
		}

		zoomAnimationRoutine = null;
	}

	private void ChangeSheetSkinIfNeeded()
	{
		// Maps the zoom to a 0 to 1 position in the range; with the range 0.7 to 2, a zoom of 1.61
		// gives 0.7 (Large) and a zoom of 0.96 gives 0.2 (Medium).
		float zoomPercent = (zoom - minZoom) / (maxZoom - minZoom);
		SheetSkinType newSheetSkinType = lastSheetSkinType;
		if (zoomPercent >= minPercentZoomForLarge)
		{
			if (lastSheetSkinType != SheetSkinType.Large)
			{
				newSheetSkinType = SheetSkinType.Large;
			}
		}
		else if (zoomPercent >= minPercentZoomForMedium)
		{
			if (lastSheetSkinType != SheetSkinType.Medium)
			{
				newSheetSkinType = SheetSkinType.Medium;
			}
		}
		else if (zoomPercent < minPercentZoomForMedium)
		{
			if (lastSheetSkinType != SheetSkinType.Small)
			{
				newSheetSkinType = SheetSkinType.Small;
			}
		}

		SkinSheet(newSheetSkinType);
	}

	/// <summary>
	/// Does nothing when the skin is unchanged. Otherwise it loads the sprites, reskins the score
	/// and recomputes note tilting. Moving to or from Large also re-tilts notes and resets note
	/// faces.
	/// </summary>
	public void SkinSheet(SheetSkinType skin)
	{
		if (skin != lastSheetSkinType)
		{
			scoreObject.DynamicValuesConfig.SkinType = skin;
			SheetSprites.Load(skin);

			scoreObject.ReSkinSheet();

			scoreObject.DynamicValuesConfig.DoTiltNotes = scoreObject.ShouldTiltNotes();

			if (skin == SheetSkinType.Large || lastSheetSkinType == SheetSkinType.Large)
			{
				scoreObject.ReTiltNotes();
				scoreObject.ResetNoteFaces();
			}

			lastSheetSkinType = skin;
		}
	}

	/// <summary>
	/// Picks the camera's target for this frame from drag, inertia or its current position. It then
	/// applies an elastic correction toward the bounds, records the frame's delta for inertia and
	/// moves the camera. Last, it tracks finger changes and starts inertia when the input is
	/// released.
	/// </summary>
	private void HandleDrag()
	{
		Vector2 newSheetCameraPosition = Vector2.zero;

		if (sheetActions.inputContext.IsBeingProcessed()) // To avoid paint move
		{
			// A new press outside UI while the sheet is moving stops the inertia at once.
			if (DidPressSheetWhileMoving())
			{
				// Stop the auto move movement when the player touches the sheet while it's moving
				inertiaPercent = 0;
			}

			if (IsScrollingWithMouseWheel())
			{
				float mouseScroll = UnityService.GetAxis("Mouse ScrollWheel");
				Vector2 cameraPos = sheetCameraTransform.position;
				cameraPos.y += mouseScroll * mouseWheelStrength;

				// Elasticity
				Vector2 offset = cameraBoundsManager.CalculateOffsetToStayInBounds(cameraPos, 0, 0);
				// Wheel scrolling applies the full bounds offset at once, without the elastic
				// curve.
				sheetCameraTransform.position = cameraPos + offset;
				ZoomOrDragWhilePlayingScore();
			}

			// Detection only starts the coroutine; the drag itself begins in a later frame, once
			// the pointer has moved far enough.
			if (HasStartedPressingValidSheetDragTarget())
			{
				waitForEnoughMovementAndStartDrag_Routine = WaitForEnoughMovementAndStartDrag();
				StartCoroutine(waitForEnoughMovementAndStartDrag_Routine);
			}

			if (hasDragStarted) // The reason this is not in an else is to aggregate 1 frame to initialize target values and the camera fake position
			{
				hasDragStarted = false;

				if (PointerInput.InputMode == InputMode.Touch)
				{
					// Stops this frame if every touch was released before the drag could start.
					if (UnityService.touchCount == 0)
						return;
					currentFingerId = UnityService.GetTouch(0).fingerId;
				}

				isDraggingSheet = true;

				// Uses the first trackpad touch as the drag origin when two trackpad touches are
				// active and neither the left nor the right mouse button is held.
				bool startingFromMacTrackpad = MacOSTrackpadInput.touchCount == 2
					&& !UnityService.GetMouseButton(1) && !UnityService.GetMouseButton(0);

				startDragPosition = sheetCamera.ScreenToWorldPoint(startingFromMacTrackpad
					? Vector2.Scale(MacOSTrackpadInput.GetTouch(0).Position, screenSize)
					: PointerInput.GetPointerPosition(0));
				startDragCameraPosition = sheetCameraTransform.position;
				lastDragPositionDelta = Vector3.zero;
				inertiaPercent = 0;
				ZoomOrDragWhilePlayingScore();

				// Clears the delta history so inertia from an earlier drag cannot leak into this
				// one.
				for (int i = 0; i < sizeForLastPositionDeltas; i++)
				{
					lastPositionDeltas[i] = Vector3.zero;
				}
				deltasWriteIndex = 0;

				// Stops any running camera tween, such as a cursor-follow seek, so it does not
				// fight the drag.
				sheetCameraTransform.DOKill();
			}

			if (isDraggingSheet)
			{
				Vector2 pointerPosition = GetPointerPosition(IsUsingMacTrackpad(), true);

				// The pointer's world position already includes the camera's movement since the
				// drag began, so lastDragPositionDelta is subtracted. The result is the pointer's
				// movement across the sheet, which the camera moves opposite to.
				Vector2 movementDifference = (Vector2) sheetCamera.ScreenToWorldPoint(pointerPosition) - startDragPosition - lastDragPositionDelta;
				newSheetCameraPosition = startDragCameraPosition - movementDifference;
			}
		}
		else
		{
			isDraggingSheet = false;
		}

		if (inertiaPercent > 0)
		{
			// With inertiaDuration 1.5 s the percent falls from 1 to 0.5 after 0.75 s; the step is
			// per frame, not per second.
			inertiaPercent -= UnityService.deltaTime / inertiaDuration;

			newSheetCameraPosition = (Vector2) sheetCameraTransform.position + (inertiaMove * inertiaSpeedCurve.Evaluate(1 - inertiaPercent));
		}

		if (!isDraggingSheet && inertiaPercent <= 0)
		{
			// If pointer is not pressed and it's not moving by inertia
			newSheetCameraPosition = (Vector2) sheetCameraTransform.position;
		}

		// Elasticity
		Vector2 offsetFromPos = cameraBoundsManager.CalculateOffsetToStayInBounds(newSheetCameraPosition, 0, 0);
		bool outsideOfBounds = offsetFromPos.sqrMagnitude > 1.0000001E-06f;
		if (outsideOfBounds)
		{
			// During inertia the bounds offset is fed into the inertia step so it slows down, and
			// an axis is zeroed as soon as its sign differs from the original step.
			if (inertiaPercent > 0)
			{
				inertiaMove += offsetFromPos * UnityService.deltaTime * elasticStrengthOverInertia;
				if ((originalInertiaMove.x > 0) != (inertiaMove.x > 0))
				{
					inertiaMove.x = 0;
				}
				if ((originalInertiaMove.y > 0) != (inertiaMove.y > 0))
				{
					inertiaMove.y = 0;
				}
			}

			Vector2 viewSize = sheetCamera.GetViewHalfSizeInPixels();
			// The correction is scaled by elasticCurve at the overshoot divided by ten times the
			// half view size in pixels, so the curve sets how strongly an overshoot is pulled
			// back.
			offsetFromPos.x *= elasticCurve.Evaluate(Mathf.Abs(offsetFromPos.x) / (viewSize.x * elasticViewSizeMultiplier));
			offsetFromPos.y *= elasticCurve.Evaluate(Mathf.Abs(offsetFromPos.y) / (viewSize.y * elasticViewSizeMultiplier));

			newSheetCameraPosition = newSheetCameraPosition + offsetFromPos;
		}

		Vector3 currentSheetCameraPosition = sheetCameraTransform.position;
		Vector2 lastPositionDelta = newSheetCameraPosition - (Vector2) currentSheetCameraPosition;

		// Stores this frame's delta in the ten-slot ring buffer and advances the write index
		// through WrapIndex.
		lastPositionDeltas[deltasWriteIndex] = lastPositionDelta;
		deltasWriteIndex = lastPositionDeltas.WrapIndex(deltasWriteIndex + 1);
		lastDragPositionDelta = newSheetCameraPosition - startDragCameraPosition;

		// The transform is written only when the position actually changes; a still frame inside
		// bounds ends the pending bounds check.
		if (Mathf.Abs(lastPositionDelta.x) > 0 || Mathf.Abs(lastPositionDelta.y) > 0)
		{
			sheetCameraTransform.position = newSheetCameraPosition;
		}
		else if (!outsideOfBounds)
		{
			shouldCheckMovementToStayInBounds = false;
		}

		if (isDraggingSheet && sheetActions.inputContext.IsBeingProcessed()) // To avoid paint move
		{
			// Recalculate finger id because fingers may have been released
			if (PointerInput.InputMode == InputMode.Touch)
			{
				// An index of -1 means the tracked finger is gone, and is treated as Began, so no
				// new finger is taken.
				int targetTouchIndex = PointerInput.GetTouchIndexByFingerId(this.currentFingerId);

				TouchPhase targetTouchPhase = targetTouchIndex != -1
					? UnityService.GetTouch(targetTouchIndex).phase
					: TouchPhase.Began;

				// When the tracked finger lifts, the drag moves to the first touch still down, and
				// its start position is reset to that touch.
				if (targetTouchPhase == TouchPhase.Ended || targetTouchPhase == TouchPhase.Canceled)
				{
					int touchQty = UnityService.touchCount;
					for (int i = 0; i < touchQty; i++)
					{
						var touch = UnityService.GetTouch(i);
						if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
						{
							currentFingerId = touch.fingerId;

							startDragPosition = sheetCamera.ScreenToWorldPoint(touch.position);

							break;
						}
					}
				}
			}

			if (HasReleasedInput())
			{
				inertiaMove = Vector3.zero;
				// Averages all ten slots, so a short drag that filled fewer slots gets a smaller
				// inertia step; ten deltas of (0, 4) give (0, 4), with a squared length of 16.
				foreach (Vector2 position in lastPositionDeltas)
				{
					inertiaMove += position;
				}
				inertiaMove /= lastPositionDeltas.Length;
				originalInertiaMove = inertiaMove;

				// If max movement is high enough in the last frames
				if (inertiaMove.sqrMagnitude > minAvgSqrMovementForInertia)
				{
					inertiaPercent = 1;
				}
				shouldCheckMovementToStayInBounds = true;

				isDraggingSheet = false; // Set down the move flag if mouse is up
			}
		}
	}

	/// <summary>
	/// Detects a new button press outside UI, which HandleDrag uses to stop the inertia.
	/// </summary>
	private bool DidPressSheetWhileMoving()
	{
		return inertiaPercent > 0 && UnityService.GetMouseButtonDown(0) && !PointerInput.IsPointerOverUI(0)
		                              || UnityService.GetMouseButtonDown(1) && !PointerInput.IsPointerOverUI(1)
		                              || UnityService.GetMouseButtonDown(2) && !PointerInput.IsPointerOverUI(2);
	}

	/// <summary>
	/// Plain wheel scrolling applies only when no drag, trackpad pinch or inertia is active, the
	/// pointer is outside UI and Control is released.
	/// </summary>
	private bool IsScrollingWithMouseWheel()
	{
		return UnityService.GetAxis("Mouse ScrollWheel") != 0
			   && !isDraggingSheet
			   && MacOSTrackpadInput.touchCount != 2
			   && inertiaPercent <= 0
			   && !PointerInput.IsPointerOverUI(0)
			   && !UnityService.GetKey(KeyCode.LeftControl)
			   && !UnityService.GetKey(KeyCode.RightControl);
	}

	/// <summary>
	/// Touch drags need no drag already active. For the mouse, a left press must hit a valid drag
	/// target, while a right or middle press can start a drag anywhere outside UI. Each counts only
	/// when no other button is held. Trackpad drags start when one of two touches begins.
	/// </summary>
	private bool HasStartedPressingValidSheetDragTarget()
	{
		return !isDraggingSheet && PointerInput.InputMode == InputMode.Touch && HasTouchStartedPressingValidSheetDragTarget()
			|| PointerInput.InputMode == InputMode.Mouse && (
				HasMouseStartedPressingValidSheetDragTarget()
				|| hasMacTouchpadStartedPressingValidSheetDragTarget())
		;
	}

	private bool HasTouchStartedPressingValidSheetDragTarget()
	{
		// One new finger must hit a valid drag target; two fingers beginning together, both
		// outside UI, also start a drag.
		return PointerInput.Phase == PointerPhase.Began && UnityService.touchCount == 1
			   && sheetActions.IsPointerHittingAValidSheetDragTarget()
			   && !PointerInput.IsPointerOverUI(0) ||
			   UnityService.touchCount >= 2 && UnityService.GetTouch(0).phase == TouchPhase.Began
										&& !PointerInput.IsPointerOverUI(0) &&
				    UnityService.GetTouch(1).phase == TouchPhase.Began && !PointerInput.IsPointerOverUI(1);
	}

	private bool HasMouseStartedPressingValidSheetDragTarget()
	{
		return (GetMouseButtonDownExclusive(0, 3) && sheetActions.IsPointerHittingAValidSheetDragTarget()
				|| GetMouseButtonDownExclusive(1, 3)
				|| GetMouseButtonDownExclusive(2, 3)
			) && !PointerInput.IsPointerOverUI(0);
	}

	private bool hasMacTouchpadStartedPressingValidSheetDragTarget()
	{
		// A two-finger trackpad drag starts only when at least one touch has just begun, the
		// pointer is outside UI and no mouse button is held.
		return MacOSTrackpadInput.touchCount == 2 &&
		       (
				   MacOSTrackpadInput.GetTouch(0).Phase == RRalha.MacOSTrackpadPlugin.TouchPhase.Began
				   || MacOSTrackpadInput.GetTouch(1).Phase == RRalha.MacOSTrackpadPlugin.TouchPhase.Began
		       )
			   && !PointerInput.IsPointerOverUI(0) && !AnyMouseButton();

	}

	private bool HasReleasedInput()
	{
		// Releasing any mouse button, or any trackpad touch ending or being cancelled, ends the
		// drag.
		return AnyMouseButtonUp() || MacTrackpadAnyTouchEndedOrCanceled();
	}

	/// <summary>
	/// Remembers the starting button and pointer position, then yields each frame until the pointer
	/// moves past the squared drag threshold. If a mouse button goes down during a trackpad wait,
	/// it switches to mouse tracking and resets the start. It stops without starting a drag when
	/// ShouldCancelDragWait reports a release.
	/// </summary>
	private IEnumerator WaitForEnoughMovementAndStartDrag()
	{
		currentFingerId = 0;
		int mainPress = GetMainPress();

		bool isUsingMacTrackpad = IsUsingMacTrackpad();
		Vector2 initialPos = GetPointerPosition(isUsingMacTrackpad);

		while ((initialPos - GetPointerPosition(isUsingMacTrackpad)).sqrMagnitude < distanceToStartDrag)
		{
			yield return null;

			// Mouse was pressed while dragging with the trackpad
			if (isUsingMacTrackpad && AnyMouseButtonDown())
			{
				isUsingMacTrackpad = false;
				initialPos = GetPointerPosition(isUsingMacTrackpad);
			}

			if (ShouldCancelDragWait(mainPress))
			{
				waitForEnoughMovementAndStartDrag_Routine = null;
				yield break;
			}
		}

		hasDragStarted = true;
		waitForEnoughMovementAndStartDrag_Routine = null;
	}

	/// <summary>
	/// Moves the camera only when the focus rectangle leaves the safe area minus its padding, and
	/// then tweens it with DOTween.
	/// </summary>
	private void KeepRectangleInScreen(Rect cameraRect, Rect viewRect, Rect focusRect, bool isPlayingCursor, bool isFirstMeasureOfLine, bool isKeyboard)
	{
		Vector2 newCameraCenter = cameraRect.center;
		float toolbarOffset = cameraRect.size.y * toolbarScreenPercentage;
		float bottomOffset = cameraRect.size.y * bottomPaddingInPercentageWhenPlaying;
		float sidePadding = 0f;

		if (isKeyboard)
		{
			sidePadding = cameraRect.size.x * sidePaddingInPercentageWithKeyboard;
		}
		else if (isPlayingCursor)
		{
			sidePadding = cameraRect.size.x * sidePaddingInPercentageWhilePlaying;
		}

		// Side padding is 10% of the view width for keyboard focus, 15% for playback, and 0
		// otherwise.
		if (focusRect.xMax > viewRect.xMax - sidePadding || focusRect.xMin < viewRect.xMin + sidePadding)
		{
			bool shouldCenterOnFocus = !isPlayingCursor | isFirstMeasureOfLine;
			// During playback, except at a line's first measure, the new center is focus.center.x
			// + view width / 2 - sidePadding, so the camera's left edge lies sidePadding left of
			// the focus center and the music that follows stays visible.
			newCameraCenter.x = shouldCenterOnFocus ? focusRect.center.x : focusRect.center.x + viewRect.size.x / 2 - sidePadding;
		}

		if (focusRect.yMin < viewRect.yMin + bottomOffset + toolbarOffset || focusRect.yMax > viewRect.yMax)
		{
			float topOffset = cameraRect.size.y * topPaddingInPercentageWhenPlaying;
			// Playback places the focus top edge topOffset below the top of a view-height box
			// centered on the new center. Other focus moves put the focus above center by half of
			// the toolbar and bottom padding, to keep it clear of the bottom toolbar area.
			newCameraCenter.y = isPlayingCursor
				? (focusRect.yMax - viewRect.size.y / 2 + topOffset)
				: (focusRect.center.y - (bottomOffset + toolbarOffset) / 2);
		}

		if (cameraRect.center != newCameraCenter)
		{
			Rect sheetBounds = scoreObject.GetSheetBounds();
			// The margin is half the view width minus the sheet width, floored at 0, and passed to
			// the bounds correction.
			float margin = viewRect.size.x / 2 - sheetBounds.size.x;
			if (margin < 0)
				margin = 0;

			// Kills any running tween so the new seek replaces it instead of mixing with it.
			sheetCameraTransform.DOKill();

			Vector3 cameraAvoidingBounds = (newCameraCenter + cameraBoundsManager.CalculateOffsetToStayInBounds(newCameraCenter, margin, 0));

			// Uses the slower OutQuad seek for keyboard focus, inside a line, or when the
			// corrected target stays right of the view center at the same height; otherwise it
			// uses the faster OutBack jump.
			bool useSoftSeek = isKeyboard || !isFirstMeasureOfLine || (cameraAvoidingBounds.x >= viewRect.center.x && cameraAvoidingBounds.y == viewRect.center.y);

			float seekTime = useSoftSeek ? softSeekDuration : jumpSeekDuration;
			Ease easeType = useSoftSeek ? softSeekEaseType : jumpSeekEaseType;

			sheetCameraTransform.DOMove(cameraAvoidingBounds, seekTime).SetEase(easeType);
		}
	}

	private void SetStateRendererScale()
	{
		// Scales inversely with zoom; with minZoom 0.7 and zoom 1.4 the multiplier is 0.5 * 0.7 /
		// 1.4 = 0.25.
		float scaleMultiplier = stateRendererMultiplierValue * minZoom / zoom;
		sheetActions.SetUnderlayScale(scaleMultiplier);
	}

	/// <summary>
	/// With useFingerId, reads the touch that has currentFingerId instead of the first pointer, so
	/// a drag follows the finger that started it.
	/// </summary>
	private Vector2 GetPointerPosition(bool useMacTrackpad, bool useFingerId = false)
	{
		return useMacTrackpad
			? GetMacTrackpadScreenPosition()
			: PointerInput.GetPointerPosition(useFingerId ? PointerInput.GetTouchIndexByFingerId(currentFingerId) : 0);
	}

	private Vector2 GetMacTrackpadScreenPosition()
	{
		return Vector2.Scale(MacOSTrackpadInput.GetTouch(0).Position, screenSize);
	}

	/// <summary>
	/// Returns the first held mouse button among the first three, and 0 for touch or when none is
	/// held.
	/// </summary>
	private static int GetMainPress(int numMouseButtons = 3)
	{
		if (PointerInput.InputMode == InputMode.Mouse)
		{
			for (int i = 0; i < numMouseButtons; i++)
			{
				if (UnityService.GetMouseButton(i))
				{
					return i;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Touch waits end when the pointer phase ends; mouse waits end when the main button is
	/// released, or when no button is held and the trackpad reports an ending touch or no touches.
	/// </summary>
	private static bool ShouldCancelDragWait(int mainPress)
	{
		if (PointerInput.InputMode == InputMode.Touch)
		{
			return PointerInput.Phase == PointerPhase.Ended;
		}

		if (PointerInput.InputMode == InputMode.Mouse)
		{
			if (UnityService.GetMouseButtonUp(mainPress))
			{
				return true;
			}

			bool isMouseButtonPressed = AnyMouseButton();
			if (!isMouseButtonPressed && MacTrackpadAnyTouchEndedOrCanceled())
			{
				return true;
			}

			// In OSX, "mouseUpRemote" is in the same frame as 0 touches in trackpad,
			// which we need to end the wait for a MacOSTrackpadInput.EventType.Up event
			// and simulate in the engine an EventType.MouseUp event.
			if (!isMouseButtonPressed && MacOSTrackpadInput.touchCount == 0)
			{
				return true;
			}
		}

		return false;
	}

	private static bool AnyMouseButton(int numMouseButtons = 3)
	{
		for (int i = 0; i < numMouseButtons; i++)
		{
			if (UnityService.GetMouseButton(i))
			{
				return true;
			}
		}

		return false;
	}

	private static bool AnyMouseButtonDown(int numMouseButtons = 3)
	{
		for (int i = 0; i < numMouseButtons; i++)
		{
			if (UnityService.GetMouseButtonDown(i))
			{
				return true;
			}
		}

		return false;
	}

	private static bool AnyMouseButtonUp(int numMouseButtons = 3)
	{
		for (int i = 0; i < numMouseButtons; i++)
		{
			if (UnityService.GetMouseButtonUp(i))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True only when the button went down this frame and no other of the first numMouseButtons
	/// buttons is held.
	/// </summary>
	private static bool GetMouseButtonDownExclusive(int mouseButton, int numMouseButtons)
	{
		if (UnityService.GetMouseButtonDown(mouseButton))
		{
			for (int i = 0; i < numMouseButtons; i++)
			{
				if (i != mouseButton && UnityService.GetMouseButton(i))
				{
					return false;
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Treats input as trackpad only with exactly two trackpad touches and no mouse button held.
	/// </summary>
	private static bool IsUsingMacTrackpad()
	{
		return MacOSTrackpadInput.touchCount == 2 && !AnyMouseButton();
	}

	private static bool MacTrackpadAnyTouchEndedOrCanceled()
	{
		// Scans every trackpad touch and returns true when any has ended or been cancelled.
		int touchQty = MacOSTrackpadInput.touchCount;
		for (int i = 0; i < touchQty; i++)
		{
			var phase = MacOSTrackpadInput.GetTouch(i).Phase;
			if (phase == RRalha.MacOSTrackpadPlugin.TouchPhase.Ended || phase == RRalha.MacOSTrackpadPlugin.TouchPhase.Cancelled)
			{
				return true;
			}
		}

		return false;
	}
}
