/*
 * Runs sheet editing as a per-frame state machine. Each Update, while the input context is being
 * processed here, keyboard mode activations are checked and ProcessState hands the current state
 * to one of the per-element state controllers. Every controller is built with this instance, so
 * the public fields and pointer-hit objects are the data they share between frames. A returned
 * state other than None goes through ChangeState, which updates the insert notification, the
 * cursor and the underlay sprite. Undo and redo reload either the changed measures or the whole
 * score and then restore selections. Start must run before Update, since it creates the
 * controllers and the keyboard handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SheetActions : MonoBehaviour
{
	#region Serialized fields

	[SerializeField] public ScoreObject scoreObject;
	[SerializeField] public SheetPlayer sheetPlayer;
	[SerializeField] public Camera sheetOverlayCamera;
	[SerializeField] public SelectionsController selections;
	[SerializeField] public SheetZoomAndDrag sheetZoomAndDrag;
	[SerializeField] public LensPreview figureDraggingPreview;
	[SerializeField] private SpriteRenderer selectionModeUnderlay;
	[SerializeField] public ToolbarsMenuController menuController;
	[SerializeField] public FigureLibraryActions figureLibraryActions;
	[SerializeField] public PointerHitCalculator pointerHitCalculator;
	[SerializeField] public SoftHighlightController softHighlightController;
	[SerializeField] public ScrollRectWithCustomMouseButton figuresLibraryScrollRect;
	[SerializeField] public RightMouseContextMenu sheetContextMenu;
	/// <summary>
	/// Start overwrites this with a new instance built from the selections and score object, so any
	/// value assigned in the inspector is replaced.
	/// </summary>
	[SerializeField] public ContextMenuActions contextMenuActions;
	[SerializeField] public InputContextComponent inputContext;
	[SerializeField] private Text testText;
	#endregion

	/// <summary>
	/// Pointer hit recorded for the current press. Selection-like states route on its
	/// PointerHitType, and ProcessState clears IsValid when the pointer phase ends or becomes None.
	/// It is readonly, so the same instance is reset through IsValid rather than replaced.
	/// </summary>
	public readonly SheetActionsUtils.PointerHitData originalPointerHit = new();
	/// <summary>
	/// These scratch instances appear in this class only in the debug dump; being readonly, they
	/// are mutated in place and never reassigned.
	/// </summary>
	public readonly SheetActionsUtils.PointerHitData tempPointerHit = new();
	public readonly SheetActionsUtils.MeasureHoverData tempHoverData = new();

	/// <summary>
	/// Compared against a squared world distance in InvalidatePointerHitOnMovedTooMuch, and Start
	/// multiplies it by the square of the score's y scale. With y scale 2 it becomes 25 × 4 = 100,
	/// so the press is dropped after the pointer moves 10 world units.
	/// </summary>
	public float moveDistToDrag { get; private set; } = 25;
	/// <summary>
	/// The unscaled 100 is passed to the figure library scroll rect in Start, and only afterwards
	/// is this value scaled like moveDistToDrag.
	/// </summary>
	public float distToCheckIfValidDragMenuNote { get; private set; } = 100;

	public const float maxAngleToDragMenuNote = 70f;

	/// <summary>
	/// The setter is private: Start sets it once, and after that only ChangeState changes it, so
	/// the notification, cursor and underlay stay in step with it.
	/// </summary>
	public SheetActionsUtils.State currentState { get; private set; }
	/// <summary>
	/// Mode that selection-like states fall back to whenever the stack below is empty; ModeToggle
	/// replaces it.
	/// </summary>
	[NonSerialized] public SheetActionsUtils.State baseInteractionState = SheetActionsUtils.State.Select;
	/// <summary>
	/// When non-empty, its last entry takes precedence over baseInteractionState in
	/// GetCurrentSelectionMode.
	/// </summary>
	[NonSerialized] public readonly List<SheetActionsUtils.State> baseInteractionStateStack = new();
	[NonSerialized] public Vector3 dragOffset;
	/// <summary>
	/// Update clears this at the start of every pass and runs ProcessState again in the same frame
	/// while it is set, so a new state can act without waiting a frame.
	/// </summary>
	[NonSerialized] public bool doProcessStateAgain;
	[NonSerialized] public GlobalNoteIndex? lastHoveredNoteIndexWhenAddingConnection;
	/// <summary>
	/// StopDrag resets this to null.
	/// </summary>
	[NonSerialized] public GlobalNoteIndex? noteIndexOfConnectionStartWhenAddingConnection;

	/// <summary>
	/// Each value except None is loaded in Start as a sprite named after it, for example Delete
	/// loads "Textures/States/Delete State".
	/// </summary>
	private enum UnderlaySpriteType
	{
		None,
		Add,
		Delete,
		Insert,
	}

	/// <summary>
	/// Last type applied to the underlay, so the renderer's sprite is reassigned only on change. It
	/// starts at None, the enum default, which matches the null sprite stored for None.
	/// </summary>
	private UnderlaySpriteType underlaySpriteType;
	private Dictionary<UnderlaySpriteType, Sprite> underlaySprites;

	/// <summary>
	/// Created in Start after the state controllers; it handles shortcuts, mode keys and repeating
	/// actions.
	/// </summary>
	private SheetActionsKeyboard keyboard;
	private NoteStates noteStates;
	private BeamStates beamStates;
	private MeasureStates measureStates;
	private DecoratorStates decoratorStates;
	private TieOrSlurStates tieOrSlurStates;
	private RepeatSignStates repeatSignStates;
	private RepeatEndingStates repeatEndingStates;
	private PlayMarkerStates playMarkerStates;
	private MenuFigureStates menuFigureStates;
	private SheetInfoStates sheetInfoStates;
	private ClefStates clefStates;
	private BpmStates bpmStates;
	private KeySignatureStates keySignatureStates;
	private TimeSignatureStates timeSignatureStates;
	private TupletStates tupletStates;
	private PartObjectStates partObjectStates;
	private NothingStates nothingStates;
	private GeneralStates generalStates;

	private void Start()
	{
		// State controllers
		this.InitStateControllers();

		// Built after the controllers and before the keyboard handler, from the serialized
		// selections and score object.
		this.contextMenuActions = new ContextMenuActions(this.selections, this.scoreObject);

		this.keyboard = new SheetActionsKeyboard(this);

		// State startup
		this.currentState = SheetActionsUtils.State.Select;
		this.dragOffset = Vector3.zero;

		// The scroll rect gets the unscaled distance, because scaling happens only in the lines
		// below.
		this.figuresLibraryScrollRect.SetMinDragDistanceToDrag(this.distToCheckIfValidDragMenuNote);

		// Squaring the y scale keeps the thresholds usable against the squared distances used in
		// InvalidatePointerHitOnMovedTooMuch.
		var scaleMultiplier = Mathf.Pow(this.scoreObject.transform.localScale.y, 2f);
		this.distToCheckIfValidDragMenuNote *= scaleMultiplier;
		this.moveDistToDrag *= scaleMultiplier;

		// Underlay sprites
		var underlaySpriteTypeValues = (UnderlaySpriteType[])Enum.GetValues(typeof(UnderlaySpriteType));
		this.underlaySprites = new Dictionary<UnderlaySpriteType, Sprite>();
		foreach (var key in underlaySpriteTypeValues)
		{
			// None gets an explicit null entry so the dictionary lookup in
			// ChangeStateCursorAndSprite finds a key for every enum value.
			if (key == UnderlaySpriteType.None)
				this.underlaySprites[key] = null;
			else
				this.underlaySprites[key] = Resources.Load<Sprite>($"Textures/States/{key} State");
		}

		MouseCursorTexturizer.SetCursorType(PointerCursorType.Add, false, false);
		this.ChangeStateCursorAndSprite(this.currentState);

		// Registered last, once the keyboard handler and every controller it may call exist.
		this.keyboard.RegisterKeyboardShortcuts();
	}

	private void Update()
	{
		// While input is being handled elsewhere, the cursor and underlay are shown as Select once;
		// the flag restores the real state's cursor when input returns here.
		if (this.inputContext.IsBeingProcessed() == false)
		{
			if (this.isInDefaultFocusDepth)
			{
				this.ChangeStateCursorAndSprite(SheetActionsUtils.State.Select);
				this.isInDefaultFocusDepth = false;
			}
			return;
		}

		if (!this.isInDefaultFocusDepth)
		{
			this.ChangeStateCursorAndSprite(this.currentState);
			this.isInDefaultFocusDepth = true;
		}

		// Runs before ProcessState so that a mode switched by key this frame is already in effect
		// for the pass.
		this.keyboard.CheckModeActivationsByKeyboard();

		// ChangeState runs only for a non-None result; returning the same state still goes through
		// ChangeState, which resets the cursor and re-evaluates the insert notification.
		do
		{
			this.doProcessStateAgain = false;

			var newState = this.ProcessState(this.currentState);

			if (newState != SheetActionsUtils.State.None)
				this.ChangeState(newState);

		} while (this.doProcessStateAgain);
	}

	/// <summary>
	/// Starts true, so the first frame without input processing switches the visuals to Select
	/// exactly once.
	/// </summary>
	private bool isInDefaultFocusDepth = true;

	/// <summary>
	/// Dragging, right-mouse and context-menu states go straight to their controller.
	/// Selection-like states first check shortcuts, then the selection mode, then Insert handling,
	/// and only after that route by the recorded pointer hit. Any state not listed throws.
	/// </summary>
	private SheetActionsUtils.State ProcessState(SheetActionsUtils.State thisState)
	{
		SheetActionsUtils.State newState;

		switch (thisState)
		{
			case SheetActionsUtils.State.DraggingMenuNote:
				newState = this.menuFigureStates.ProcessState_DraggingMenuNote(thisState);
				break;
			case SheetActionsUtils.State.DraggingMenuDecorator:
				newState = this.menuFigureStates.ProcessState_DraggingMenuDecorator(thisState);
				break;
			case SheetActionsUtils.State.DraggingConnection:
				newState = this.tieOrSlurStates.ProcessState_DraggingConnection(thisState);
				break;
			case SheetActionsUtils.State.DraggingSheetNote:
				newState = this.noteStates.ProcessState_DraggingSheetNote(thisState);
				break;
			case SheetActionsUtils.State.DraggingRepeatSign:
				newState = this.repeatSignStates.ProcessState_DraggingRepeatSign(thisState);
				break;
			case SheetActionsUtils.State.DraggingRepeatEnding:
				newState = this.repeatEndingStates.ProcessState_DraggingRepeatEnding(thisState);
				break;
			case SheetActionsUtils.State.DraggingPlayMarker:
				newState = this.playMarkerStates.ProcessState_DraggingPlayMarker(thisState);
				break;
			case SheetActionsUtils.State.PressingRightMouse:
				newState = this.generalStates.ProcessState_PressingRightMouse(thisState);
				break;
			case SheetActionsUtils.State.ContextMenuOpen:
				newState = this.generalStates.ProcessState_ContextMenuOpen(thisState);
				break;
			case SheetActionsUtils.State.Select:
			case SheetActionsUtils.State.SelectRange:
			case SheetActionsUtils.State.SelectMore:
			case SheetActionsUtils.State.SelectMoreRange:
			case SheetActionsUtils.State.Delete:
			case SheetActionsUtils.State.Insert:
			case SheetActionsUtils.State.SelectionSinglePathPitchAdjust:
			case SheetActionsUtils.State.SelectionDoublePath:
			{
				// Keyboard shortcuts
				if (this.inputContext.IsBeingProcessed() && !this.originalPointerHit.IsValid)
				{
					this.keyboard.shortcutManager.CheckShortcuts();

					this.keyboard.SheetPlayKeyboardShortcuts();
					this.keyboard.SelectionKeyboardShortcuts();

					// During a repeating action the state is kept unchanged and pitch and
					// state-changing shortcuts are skipped for this pass.
					if (this.keyboard.IsExecutingRepeatingAction())
					{
						// Don't play the highlight while doing repeating actions
						if (this.softHighlightController.SoftHighlightIsActive())
							this.softHighlightController.DeactivateSoftHighlight();

						newState = thisState;
						break;
					}

					this.keyboard.ChangePitchFromKeyboardShortcuts();

					// A non-None result leaves the switch at once, skipping the mode check and all
					// pointer handling.
					newState = this.keyboard.CheckStateChangingKeyboardShortcuts();
					if (newState != SheetActionsUtils.State.None)
						break;
				}

				// If the mode no longer matches the state being processed, that mode is returned
				// and the pass repeats under it. For example, with the base state changed from
				// Select to Delete, a Select pass returns Delete and runs again.
				newState = this.GetCurrentSelectionMode();
				if (newState != thisState)
				{
					// Very rare state switch but might happen due to some event like insert mouse press changes state etc. 
					this.doProcessStateAgain = true;
					break;
				}

				// In Insert mode the menu figure controller gets the first chance; None falls
				// through to the normal pointer routing.
				if (thisState == SheetActionsUtils.State.Insert)
				{
					newState = this.menuFigureStates.ProcessState_Insert(thisState);
					if (newState != SheetActionsUtils.State.None)
						break;
				}

				// Without a tracked press, general input handling decides the next state.
				if (!this.originalPointerHit.IsValid)
				{
					newState = this.generalStates.ProcessInput_General(thisState);
					break;
				}

				// Each hit type has a single handler, and an unlisted type throws.
				switch (this.originalPointerHit.PointerHitType)
				{
					case SheetActionsUtils.PointerHitType.SheetNothing:
						newState = this.nothingStates.ProcessInput_PressingSheetNothing(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetMeasure:
						newState = this.measureStates.ProcessInput_PressingSheetMeasure(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetNote:
						newState = this.noteStates.ProcessInput_PressingSheetNote(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetBeam:
						newState = this.beamStates.ProcessInput_PressingSheetBeam(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetDecorator:
						newState = this.decoratorStates.ProcessInput_PressingSheetDecorator(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetRepeatSign:
						newState = this.repeatSignStates.ProcessInput_PressingSheetRepeatSign(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetRepeatEnding:
						newState = this.repeatEndingStates.ProcessInput_PressingSheetRepeatEnding(thisState);
						break;
					case SheetActionsUtils.PointerHitType.ScoreInformation:
						newState = this.sheetInfoStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.SheetClef:
						newState = this.clefStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.Bpm:
						newState = this.bpmStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.KeySignature:
						newState = this.keySignatureStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.TimeSignature:
						newState = this.timeSignatureStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.Tuplet:
						newState = this.tupletStates.ExecutePress(thisState);
						break;
					case SheetActionsUtils.PointerHitType.PlayStartEndMarker:
						newState = this.playMarkerStates.ProcessInput_PressingSheetPlayMarker(thisState);
						break;
					case SheetActionsUtils.PointerHitType.MenuFigure:
						newState = this.menuFigureStates.ProcessInput_PressingMenuFigure(thisState);
						break;
					case SheetActionsUtils.PointerHitType.PartObject:
						newState = this.partObjectStates.ExecutePress(thisState);
						break;
					default:
						throw new Exception("Unknown " + this.originalPointerHit.PointerHitType.GetType() + " " + this.originalPointerHit.PointerHitType);
				}

				// With no pointer phase the press is dropped and the handler's result is
				// overridden by the current selection mode.
				if (PointerInput.Phase == PointerPhase.None)
				{
					this.originalPointerHit.IsValid = false;
					newState = this.GetCurrentSelectionMode();
				}

				break;
			}
			default:
				throw new Exception("Unknown " + thisState.GetType() + " " + thisState);
		}

		// Cleared after the handler has seen the release, for every state including dragging ones,
		// so the next press starts from an invalid hit.
		if (PointerInput.Phase == PointerPhase.Ended)
			this.originalPointerHit.IsValid = false;

		return newState;
	}

	public void SetRepeatingAction(RepeatingAction repeatingAction)
	{
		this.keyboard.SetRepeatingAction(repeatingAction);
	}

	public void StopRepeatingAction()
	{
		this.keyboard.StopRepeatingAction();
	}

	/// <summary>
	/// The undo point is recorded before the score is reloaded, then the clipboard is sized to the
	/// stave count, selections are rebuilt with the cursor at note 0 of measure 0 on the first
	/// visible staff, and finally zooms and the player are refreshed.
	/// </summary>
	public void UpdateSystemsBasedOnPartOrStaffChanges(List<PartOrStaffChange> changes)
	{
		var score = this.scoreObject.Score;

		// Create undo point
		UndoSystem.Add(score, changes);

		// Replace note and measure objects and compute properties
		this.scoreObject.ReloadScore();

		// Initialize clipboard
		ClipboardManager.SetSize(score.AllStaves.Count);

		// Reset selections
		this.selections.ClearSelections();
		this.selections.Selections = new ScoreSelections(score);
		this.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(this.scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0));

		// Reload zooms
		this.sheetZoomAndDrag.UpdateZooms();

		// Setup player
		this.sheetPlayer.SetupBasedOnScorePartsAndStaves();
	}

	public void Undo()
	{
		// Does nothing unless input is being processed here and there is something to undo.
		if (!this.inputContext.IsBeingProcessed())
			return;

		if (!UndoSystem.CanUndo())
			return;

		// Cancels an in-progress tie or slur drag before the score is changed under it.
		this.StopOngoingMouseActions();

		var nextUndoAction = UndoSystem.Undo(this.scoreObject.Score);

		// Undo can leave every part hidden, and DeselectNotes needs a visible staff for its
		// cursor, so visibility is restored first.
		this.EnsureAtLeastOneStaffVisible();
		this.scoreObject.UpdateStaffObjectIndexLists();

		this.DeselectNotes();

		switch (nextUndoAction)
		{
			// Reversed measure changes are applied, then the selection and cursor saved from
			// before the change are restored when they were recorded.
			case UndoSystem.MeasureChangesHistoryNode measureChangesHistoryNode:
			{
				// Change notes
				this.scoreObject.ReloadMeasures(measureChangesHistoryNode.ReversedMeasureChanges);

				// Reselect notes
				if (measureChangesHistoryNode.OriginalSelectedNoteIndexes != null)
					this.SelectNotes(measureChangesHistoryNode.OriginalSelectedNoteIndexes, measureChangesHistoryNode.OriginalCursorPosition);
				break;
			}
			// Same full reload as UpdateSystemsBasedOnPartOrStaffChanges, without adding an undo
			// point or moving the cursor. Any other node type gets no reload here.
			case UndoSystem.PartOrStaffChangesHistoryNode partOrStaffChangesHistoryNode:
			{
				// Change notes and measures
				this.scoreObject.ReloadScore();

				// Reload zooms
				this.sheetZoomAndDrag.UpdateZooms();

				// Reset Clipboard
				ClipboardManager.SetSize(this.scoreObject.Score.AllStaves.Count);

				// Reset selections
				this.selections.ClearSelections();
				this.selections.Selections = new ScoreSelections(this.scoreObject.Score);

				// Clear and reload playables
				this.sheetPlayer.SetupBasedOnScorePartsAndStaves();
				break;
			}
		}
	}

	/// <summary>
	/// Returns at the first visible part; only when none is visible does it show the first part.
	/// </summary>
	private void EnsureAtLeastOneStaffVisible()
	{
		// If no staffs, make first one appear
		foreach (var part in this.scoreObject.Score.Parts)
		{
			if (part.IsVisible)
				return;
		}

		this.scoreObject.Score.Parts[0].IsVisible = true;
	}

	public void Redo()
	{
		if (!this.inputContext.IsBeingProcessed())
			return;

		if (!UndoSystem.CanRedo())
			return;

		// Same ordering reasons as in Undo: cancel the connection drag, change the score, ensure
		// visibility, then reset selections.
		this.StopOngoingMouseActions();

		var nextRedoAction = UndoSystem.Redo(this.scoreObject.Score);

		this.EnsureAtLeastOneStaffVisible();
		this.scoreObject.UpdateStaffObjectIndexLists();

		this.DeselectNotes();

		switch (nextRedoAction)
		{
			case UndoSystem.MeasureChangesHistoryNode measureChangesHistoryNode:
				// Change notes
				this.scoreObject.ReloadMeasures(measureChangesHistoryNode.MeasureChanges);

				// Reselect notes
				if (UndoSystem.GetRedoNode() is UndoSystem.MeasureChangesHistoryNode nextMeasureChange)
				{
					this.SelectNotes(nextMeasureChange.OriginalSelectedNoteIndexes, nextMeasureChange.OriginalCursorPosition);
				}
				else
				{
					if (measureChangesHistoryNode.NewSelectedNoteIndexes != null)
						this.SelectNotes(measureChangesHistoryNode.NewSelectedNoteIndexes, measureChangesHistoryNode.NewCursorPosition);
				}

				break;
			case UndoSystem.PartOrStaffChangesHistoryNode partOrStaffChangesHistoryNode:
				// Change notes and measures
				this.scoreObject.ReloadScore();

				// Reload zooms
				this.sheetZoomAndDrag.UpdateZooms();

				// Reset Clipboard
				ClipboardManager.SetSize(this.scoreObject.Score.AllStaves.Count);

				// Reset selections
				this.selections.ClearSelections();
				this.selections.Selections = new ScoreSelections(this.scoreObject.Score);

				// Clear and reload playables
				this.sheetPlayer.SetupBasedOnScorePartsAndStaves();
				break;
		}
	}

	/// <summary>
	/// Leaving Insert stops figure-library insertion. The stack is not touched, so a state on the
	/// stack still wins in GetCurrentSelectionMode.
	/// </summary>
	public void ModeToggle(SheetActionsUtils.State state)
	{
		if (state != SheetActionsUtils.State.Insert)
			this.figureLibraryActions.StopInsert();

		if (state != this.baseInteractionState)
			this.baseInteractionState = state;
	}

	/// <summary>
	/// Clears drag leftovers only; currentState is not changed here.
	/// </summary>
	public void StopDrag()
	{
		this.dragOffset = Vector3.zero;
		this.figureLibraryActions.StopDrag();

		this.DraggingPreviewSetEnabled(false);

		this.noteIndexOfConnectionStartWhenAddingConnection = null;
	}

	/// <summary>
	/// The three indexes are used directly against AllStaves, Measures and Notes, so each must be
	/// in range.
	/// </summary>
	public void PlayNote(GlobalNoteIndex noteIndex)
	{
		var staffIndex = noteIndex.StaffIndexInScore;
		var measureIndex = noteIndex.MeasureIndex;
		var noteIndexInMeasure = noteIndex.NoteIndexInMeasure;

		var note = this.scoreObject.Score.AllStaves[staffIndex].Measures[measureIndex].Notes[noteIndexInMeasure];

		this.sheetPlayer.PlayNote(note, staffIndex);
	}

	public SheetActionsUtils.State GetCurrentSelectionMode()
	{
		if (this.baseInteractionStateStack.Count > 0)
			return this.baseInteractionStateStack.Last();
		else
			return this.baseInteractionState;
	}

	/// <summary>
	/// Squared distance against a squared threshold. With moveDistToDrag at 25, a move of 5 world
	/// units or more drops the press.
	/// </summary>
	public void InvalidatePointerHitOnMovedTooMuch()
	{
		// Dragging
		var currentPos = this.pointerHitCalculator.CalculatePointerPositionInWorld();
		var originalPos = this.originalPointerHit.WorldPosition;
		var distSqr = (currentPos - originalPos).sqrMagnitude;

		if (distSqr >= this.moveDistToDrag)
			this.originalPointerHit.IsValid = false;
	}

	/// <summary>
	/// True only for a tracked press that started on a menu figure or a sheet note.
	/// </summary>
	public bool IsDraggingMenuOrSheetItem()
	{
		return this.originalPointerHit.IsValid && (
			this.originalPointerHit.DraggableMenuFigure != null ||
			this.originalPointerHit.NoteObj != null);
	}

	/// <summary>
	/// No tracked press counts as a valid target, as do empty sheet space, a measure, and the score
	/// information.
	/// </summary>
	public bool IsPointerHittingAValidSheetDragTarget()
	{
		return
			!this.originalPointerHit.IsValid ||
			this.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetNothing ||
			this.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetMeasure ||
			this.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.ScoreInformation;
	}

	/// <summary>
	/// Never true in Insert mode, even over empty sheet space.
	/// </summary>
	public bool IsPointerHittingAValidSheetDoubleClickZoomTarget()
	{
		if (this.GetCurrentSelectionMode() == SheetActionsUtils.State.Insert)
			return false;

		return (!this.originalPointerHit.IsValid || this.originalPointerHit.PointerHitType == SheetActionsUtils.PointerHitType.SheetNothing);
	}

	/// <summary>
	/// Also stops any keyboard repeating action, which StopOngoingMouseActions alone leaves
	/// running.
	/// </summary>
	public void StopOngoingActions()
	{
		this.StopOngoingMouseActions();
		this.keyboard.StopRepeatingAction();
	}

	/// <summary>
	/// Only a connection drag is cancelled, and the state returns to the current selection mode;
	/// other drag states are left as they are.
	/// </summary>
	private void StopOngoingMouseActions()
	{
		// Cancel tie or slur insertion
		if (this.currentState == SheetActionsUtils.State.DraggingConnection)
		{
			this.tieOrSlurStates.CancelTieOrSlurInsertion();

			var newState = this.GetCurrentSelectionMode();

			if (newState != SheetActionsUtils.State.None)
				this.ChangeState(newState);
		}
	}

	private void DeselectNotes()
	{
		this.selections.DeselectAllNotes();
		this.selections.DeselectAllDecorators();
		// The cursor goes to note 0 of measure 0 on the first visible staff.
		this.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(this.scoreObject.Score.GetFirstVisibleStaffIndex(), 0, 0));
	}

	/// <summary>
	/// Either argument may be null, and each is then skipped independently.
	/// </summary>
	private void SelectNotes(List<List<NoteIndex>> selectedNoteIndexes, GlobalNoteIndex? cursorNoteIndex)
	{
		if (selectedNoteIndexes != null)
			this.selections.SelectNotes(selectedNoteIndexes);

		if (cursorNoteIndex != null)
			this.selections.ChangeCursorNoteIndex(cursorNoteIndex.Value, null, null, BehaviourOptions.None, SelectionRectOptions.None, CursorOptions.None);
	}

	private void ChangeState(SheetActionsUtils.State newState)
	{
		// Called before currentState is updated, so it receives the state being left.
		this.ActOnStateChange(newState, this.currentState);

		this.currentState = newState;
		this.ChangeStateCursorAndSprite(this.currentState);
	}

	private void ActOnStateChange(SheetActionsUtils.State newState, SheetActionsUtils.State oldState)
	{
		// The insert notification persists, except when Insert is entered from the right-mouse or
		// context-menu states. For example, Insert to ContextMenuOpen hides it, but
		// ContextMenuOpen back to Insert does not show it again.
		if (newState == SheetActionsUtils.State.Insert && oldState != SheetActionsUtils.State.ContextMenuOpen && oldState != SheetActionsUtils.State.PressingRightMouse)
		{
			NotificationSystem.NotifyPersistently(Language.Get("msg-insert-mode-active"), NotificationCategory.Informative);
		}
		else
		{
			if (oldState == SheetActionsUtils.State.Insert)
				NotificationSystem.HideNotify(NotificationCategory.Informative);
		}
	}

	private void ChangeStateCursorAndSprite(SheetActionsUtils.State state)
	{
		PointerCursorType cursorType;
		UnderlaySpriteType spriteType;

		// None and any unlisted state throw.
		switch (state)
		{
			case SheetActionsUtils.State.SelectMore:
			case SheetActionsUtils.State.SelectMoreRange:
				cursorType = PointerCursorType.Add;
				spriteType = UnderlaySpriteType.Add;
				break;
			case SheetActionsUtils.State.Delete:
				cursorType = PointerCursorType.Delete;
				spriteType = UnderlaySpriteType.Delete;
				break;
			case SheetActionsUtils.State.Insert:
				cursorType = PointerCursorType.Normal;
				spriteType = UnderlaySpriteType.Insert;
				break;
			case SheetActionsUtils.State.Select:
			case SheetActionsUtils.State.SelectRange:
			case SheetActionsUtils.State.SelectionSinglePathPitchAdjust:
			case SheetActionsUtils.State.SelectionDoublePath:
			case SheetActionsUtils.State.DraggingMenuNote:
			case SheetActionsUtils.State.DraggingMenuDecorator:
			case SheetActionsUtils.State.DraggingConnection:
			case SheetActionsUtils.State.DraggingSheetNote:
			case SheetActionsUtils.State.DraggingRepeatSign:
			case SheetActionsUtils.State.DraggingRepeatEnding:
			case SheetActionsUtils.State.DraggingPlayMarker:
			case SheetActionsUtils.State.PressingRightMouse:
			case SheetActionsUtils.State.ContextMenuOpen:
				cursorType = PointerCursorType.Normal;
				spriteType = UnderlaySpriteType.None;
				break;
			default:
				throw new Exception("State does not exist. Impossible to find suitable cursor.");
		}

		// The sprite is reassigned only when its type changes, while the cursor is set on every
		// call.
		if (spriteType != this.underlaySpriteType)
		{
			this.selectionModeUnderlay.sprite = this.underlaySprites[spriteType];
			this.underlaySpriteType = spriteType;
		}

		MouseCursorTexturizer.SetCursorType(cursorType, false, false);
	}

	/// <summary>
	/// Every controller receives this instance, so these must exist before the keyboard handler or
	/// Update uses them.
	/// </summary>
	private void InitStateControllers()
	{
		this.noteStates = new NoteStates(this);
		this.beamStates = new BeamStates(this);
		this.measureStates = new MeasureStates(this);
		this.decoratorStates = new DecoratorStates(this);
		this.tieOrSlurStates = new TieOrSlurStates(this);
		this.repeatSignStates = new RepeatSignStates(this);
		this.repeatEndingStates = new RepeatEndingStates(this);
		this.playMarkerStates = new PlayMarkerStates(this);
		this.menuFigureStates = new MenuFigureStates(this);
		this.sheetInfoStates = new SheetInfoStates(this);
		this.clefStates = new ClefStates(this);
		this.bpmStates = new BpmStates(this);
		this.keySignatureStates = new KeySignatureStates(this);
		this.timeSignatureStates = new TimeSignatureStates(this);
		this.tupletStates = new TupletStates(this);
		this.partObjectStates = new PartObjectStates(this);
		this.nothingStates = new NothingStates(this);
		this.generalStates = new GeneralStates(this);
	}

	public void SetUnderlayScale(float scale)
	{
		this.selectionModeUnderlay.transform.SetLocalScaleXY(scale, scale);
	}

	/// <summary>
	/// Only in mouse mode; for other input modes the preview is left as it is.
	/// </summary>
	public void DraggingPreviewSetPosition(Vector3 viewPosition, Vector3 imagePivotPosition)
	{
		if (PointerInput.InputMode == InputMode.Mouse)
			this.figureDraggingPreview.SetPosition(viewPosition, imagePivotPosition);
	}

	public void DraggingPreviewSetEnabled(bool enabled)
	{
		if (PointerInput.InputMode == InputMode.Mouse)
			this.figureDraggingPreview.SetEnabled(enabled);
	}

	/// <summary>
	/// Builds a multi-line dump of interaction, pointer, selection and touch state, delegating
	/// sections to the keyboard, highlight, general, tie/slur and repeat-sign parts. It reads
	/// StaffObjects[0], so at least one staff object must exist.
	/// </summary>
	public string GetUserActionsStateAsString()
	{
		var sb = new StringBuilder();
		sb.AppendLine("currentState: " + $"{this.currentState}");
		sb.AppendLine("doProcessStateAgain: " + $"{this.doProcessStateAgain}");
		sb.AppendLine("baseInteractionState: " + $"{this.baseInteractionState}");
		foreach (var stateStackItem in this.baseInteractionStateStack)
			sb.AppendLine("--- baseInteractionStateStack: " + $"{stateStackItem}");
		this.GetPointerHitStateAsString(sb, this.originalPointerHit, "originalPointerHit");
		this.GetPointerHitStateAsString(sb, this.tempPointerHit, "tempPointerHit");
		sb.AppendLine("tempHoverData: " + $"{this.tempHoverData}");
		sb.AppendLine("--- WorldPosition: " + $"{this.tempHoverData?.WorldPosition}");
		sb.AppendLine("--- NoteIndexInMeasure: " + $"{this.tempHoverData?.NoteIndexInMeasure}");
		sb.AppendLine("--- IndexInChord: " + $"{this.tempHoverData?.IndexInChord}");
		sb.AppendLine("--- Pitch: " + $"{this.tempHoverData?.Pitch}");
		sb.AppendLine("--- TimeToInsertNote: " + $"{this.tempHoverData?.TimeToInsertNote}");
		sb.AppendLine("--- IsOverSnappingSpace: " + $"{this.tempHoverData?.IsOverSnappingSpace}");
		sb.AppendLine("figureLibraryActions.FigureToInsert: " + $"{this.figureLibraryActions.FigureToInsert}");
		sb.AppendLine("figureLibraryActions.FigureToDrag: " + $"{this.figureLibraryActions.FigureToDrag}");
		sb.AppendLine("noteIndexOfConnectionStartWhenAddingConnection: " + $"{this.noteIndexOfConnectionStartWhenAddingConnection}");
		sb.AppendLine("lastHoveredNoteIndexWhenAddingConnection: " + $"{this.lastHoveredNoteIndexWhenAddingConnection}");
		sb.AppendLine("pointerHitCalculator.CalculatePointerPositionInWorld(): " + $"{this.pointerHitCalculator.CalculatePointerPositionInWorld()}");
		sb.AppendLine("scoreObject.MeasureObjects.Count: " + $"{this.scoreObject.StaffObjects[0].MeasureObjects?.Count}");
		sb.AppendLine();
		this.keyboard.GetUserActionsStateAsString(sb);
		sb.AppendLine();
		this.softHighlightController.GetUserActionsStateAsString(sb);
		sb.AppendLine();
		this.generalStates.GetUserActionsStateAsString(sb);
		sb.AppendLine();
		this.tieOrSlurStates.GetUserActionsStateAsString(sb);
		sb.AppendLine();
		this.repeatSignStates.GetUserActionsStateAsString(sb);
		sb.AppendLine();
		sb.AppendLine("PointerInput.Phase: " + $"{PointerInput.Phase}");
		sb.AppendLine("PointerInput.HasMoved: " + $"{PointerInput.HasMoved}");
		sb.AppendLine("PointerInput.InputMode: " + $"{PointerInput.InputMode}");
		sb.AppendLine();
		sb.AppendLine("selections: " + $"{this.selections}");
		if (this.selections != null)
		{
			sb.AppendLine("--- MenuFigure: " + $"{this.selections.MenuFigure}");
			sb.AppendLine("--- NSelectedDecorators: " + $"{this.selections.NSelectedDecorators}");
			sb.AppendLine("--- LastClickSelectedNoteIndex: " + $"{this.selections.GetSelectionPivotNoteIndex()}");
			sb.AppendLine("--- KeyboardCursorNoteIndex: " + $"{this.selections.GetCursorNoteIndex()}");
			sb.AppendLine("--- LastRangedPressed: " + $"{this.selections.GetLastSelectedRange()}");
		}

		sb.AppendLine("touches: " + $"{Input.touchCount}");
		sb.AppendLine("touches (UnityService): " + $"{UnityService.touchCount}");
		for (var i = 0; i < Input.touchCount; i++)
		{
			var touch = Input.GetTouch(i);
			sb.AppendLine($"touch {i}: {touch.fingerId}, {touch.position}, {touch.phase}, {touch.type}, {touch.deltaPosition}, {touch.deltaTime}");
		}

		sb.AppendLine("Input.mousePosition: " + $"{Input.mousePosition}");

		return sb.ToString();
	}

	/// <summary>
	/// Null-conditional access makes a null hit print empty values instead of throwing.
	/// </summary>
	private void GetPointerHitStateAsString(StringBuilder sb, SheetActionsUtils.PointerHitData pointerHit, string name)
	{
		sb.AppendLine($"{name}: {pointerHit}");
		sb.AppendLine("--- IsValid: " + $"{pointerHit?.IsValid}");
		sb.AppendLine("--- WorldPosition: " + $"{pointerHit?.WorldPosition}");
		sb.AppendLine("--- PointerHitType: " + $"{pointerHit?.PointerHitType}");
		sb.AppendLine("--- IsOverUI: " + $"{pointerHit?.IsOverUI}");
		sb.AppendLine("--- DraggableMenuFigure: " + $"{pointerHit?.DraggableMenuFigure}");
		sb.AppendLine("--- ClickableSheetElement: " + $"{pointerHit?.ClickableSheetElement}");
		sb.AppendLine("--- --- GetPointerHitType(): " + $"{pointerHit?.ClickableSheetElement?.GetPointerHitType()}");
		sb.AppendLine("--- MeasureObj: " + $"{pointerHit?.MeasureObj}");
		sb.AppendLine("--- --- MeasureIndex: " + $"{pointerHit?.MeasureObj?.MeasureIndex}");
		sb.AppendLine("--- --- NoteObjects.Count: " + $"{pointerHit?.MeasureObj?.NoteObjects?.Count}");
		sb.AppendLine("--- --- Measure:\n" + $"{pointerHit?.MeasureObj?.Measure}");
		sb.AppendLine("--- NoteObj: " + $"{pointerHit?.NoteObj}");
		sb.AppendLine("--- --- NoteIndex: " + $"{pointerHit?.NoteObj?.NoteIndex}");
		sb.AppendLine("--- --- ChordNoteObjects.Count: " + $"{pointerHit?.NoteObj?.ChordNoteObjects?.Count}");
		sb.AppendLine("--- --- Note:\n" + $"{pointerHit?.NoteObj?.Note}");
	}

	/// <summary>
	/// Makes the test text visible and writes the base mode, the stack entries, the current state
	/// with its hit type, and the pointer phase into it.
	/// </summary>
	private void DebugText()
	{
		if (!this.testText.gameObject.activeSelf)
			this.testText.gameObject.SetActive(true);

		var sb = new StringBuilder();

		sb.AppendLine(this.baseInteractionState.ToString());
		foreach (var stateStackItem in this.baseInteractionStateStack)
			sb.AppendLine(stateStackItem.ToString());

		sb.AppendLine("-----------------");
		sb.Append("State: " + this.currentState);
		if (this.originalPointerHit != null)
			sb.Append("\n(" + this.originalPointerHit.PointerHitType + ")");
		sb.AppendLine();

		sb.AppendLine("-----------------");
		sb.Append("Pointer phase: " + PointerInput.Phase);
		if (PointerInput.HasMoved)
			sb.Append(" (HasMoved)");

		this.testText.text = sb.ToString();
	}
}
