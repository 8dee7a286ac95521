using System;
using System.Collections.Generic;
using System.Linq;
using Functional;
using UnityEngine;

public class SheetActionsKeyboard
{
	private SheetActions sheetActions;

	public const KeyCode LeftModifier = KeyCode.LeftCommand;
	public const KeyCode RightModifier = KeyCode.RightCommand;
	
	/** Shortcut manager service.                                                                                     */
	public readonly ShortcutManager shortcutManager = new ShortcutManager();

	// Modifier keys
	/** Shift key is pressed.                                                                                         */
	private bool isShiftKeyPressed;
	/** Modifier key is pressed.                                                                                      */
	private bool isModifierKeyPressed;

	/** Action that should be repeated continuously when holding down a key.                                         */
	private RepeatingAction repeatingShortcut;

	/** Horizontal movement keys list on notes and measures.                                                          */
	private readonly KeyCode[] SIDEWAYS_MOVEMENT_KEYS =
	{
		KeyCode.RightArrow, 
		KeyCode.LeftArrow, 
		KeyCode.PageDown, 
		KeyCode.PageUp,
		KeyCode.End,
		KeyCode.Home
	};

	public SheetActionsKeyboard(SheetActions sheetActions)
	{
		this.sheetActions = sheetActions;
	}

	/// <summary>
	/// Gets user actions state as string.
	/// </summary>
	/// <param name="sb">The string builder.</param>
	public void GetUserActionsStateAsString(System.Text.StringBuilder sb)
	{
		var className = base.GetType().Name;
		sb.AppendLine($"{className}.{nameof(isShiftKeyPressed)}: {isShiftKeyPressed}");
		sb.AppendLine($"{className}.{nameof(isModifierKeyPressed)}: {isModifierKeyPressed}");
	}

	/// <summary>
	/// Sets the action that should be repeated continuously when holding down a key.
	/// </summary>
	/// <param name="repeatingAction">The action to repeat.</param>
	public void SetRepeatingAction(RepeatingAction repeatingAction)
	{
		// The previous repeat is always stopped before being replaced, so two repeats never run
		// together.
		StopRepeatingAction();
		repeatingShortcut = repeatingAction;
	}

	/// <summary>
	/// Stops the repeating action.
	/// </summary>
	public void StopRepeatingAction()
	{
		if (repeatingShortcut != null)
		{
			repeatingShortcut.Stop();
			repeatingShortcut = null;
		}
	}

	/// <summary>
	/// Determines whether a repeating action is running or not.
	/// </summary>
	/// <returns>True if a repeating action is running, false otherwise.</returns>
	public bool IsExecutingRepeatingAction()
	{
		return repeatingShortcut != null;
	}

	/// <summary>
	/// Checks the state-changing keyboard shortcuts and performs the corresponding action if needed.
	/// </summary>
	/// <returns>State value of MenuContext.</returns>
	public SheetActionsUtils.State CheckStateChangingKeyboardShortcuts()
	{
		if (!UnityService.anyKeyDown) return SheetActionsUtils.State.None;

		if (UnityService.GetKeyDown(KeyCode.Menu))
		{
			sheetActions.sheetContextMenu
				.Show(sheetActions.pointerHitCalculator.CalculatePointerPositionInUIWorld());
			
			return SheetActionsUtils.State.ContextMenuOpen;
		}

		return SheetActionsUtils.State.None;
	}

	/// <summary>
	/// Registers all the keyboard shortcuts on the manager.
	/// </summary>
	public void RegisterKeyboardShortcuts()
	{
		var ctrlModifierKeys = new[] {LeftModifier, RightModifier};
		
		var shiftModifierKeys = new[] {KeyCode.LeftShift, KeyCode.RightShift};

		// Undo and redo repeat while the chord is held. The release callback stops the repeat.
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.Z}}, ()=>
		{
			StopRepeatingAction();
			var action = new Action(() =>
			{
				sheetActions.Undo();
				sheetActions.softHighlightController.DeactivateSoftHighlight();
			});
			repeatingShortcut =
				new RepeatingAction(sheetActions, action, null, null);
		}, StopRepeatingAction);
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.Y}}, ()=>
		{
			StopRepeatingAction();
			var action = new Action(() =>
			{
				sheetActions.Redo();
				sheetActions.softHighlightController.DeactivateSoftHighlight();
			});
			repeatingShortcut =
				new RepeatingAction(sheetActions, action, null, null);
		}, StopRepeatingAction);
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.A}}, ()=>
		{
			sheetActions.contextMenuActions.SelectAllNotes();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.C}}, ()=>
		{
			sheetActions.contextMenuActions.Copy();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.V}}, ()=>
		{
			sheetActions.contextMenuActions.PasteNotes();
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.X}}, ()=>
		{
			sheetActions.contextMenuActions.CutNotes();
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.Minus, KeyCode.KeypadMinus}}, () =>
		{
			sheetActions.sheetZoomAndDrag.DecreaseZoom();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.Plus, KeyCode.KeypadPlus}}, () =>
		{
			sheetActions.sheetZoomAndDrag.IncreaseZoom();
		});

		// Ctrl/Cmd+Shift+Z is a second binding for redo, alongside Ctrl/Cmd+Y.
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, shiftModifierKeys, new[] {KeyCode.Z}}, () =>
		{
			StopRepeatingAction();
			var action = new Action(() =>
			{
				sheetActions.Redo();
				sheetActions.softHighlightController.DeactivateSoftHighlight();
			});
			repeatingShortcut =
				new RepeatingAction(sheetActions, action, null, null);
		}, StopRepeatingAction);
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, shiftModifierKeys, new[] {KeyCode.V}}, ()=>
		{
			sheetActions.contextMenuActions.PasteMeasures();
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, shiftModifierKeys, new[] {KeyCode.X}}, ()=>
		{
			sheetActions.contextMenuActions.CutMeasures();
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});

		shortcutManager.RegisterShortcut(new[] {new[] {KeyCode.Escape}}, () =>
		{
			// Escape does not clear the selection while a menu note is selected.
			if (sheetActions.currentState != SheetActionsUtils.State.Insert
				&& (sheetActions.selections.Selections.AreAnyMeasuresSelected()
					|| sheetActions.selections.AreDecoratorSelected()))
			{
				sheetActions.selections.DeselectAllNotes();
				sheetActions.selections.DeselectAllDecorators();
			}
		});
		
		shortcutManager.RegisterShortcut(new[] {new[] {KeyCode.Period}}, () => {
			ToggleDotOnSelectedNotes();
			
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});
		
		shortcutManager.RegisterShortcut(new[] {new[] {KeyCode.Delete, KeyCode.Backspace}}, () =>
		{
			if (sheetActions.selections.NSelectedDecorators > 0)
			{
				// The sorted order puts non-barline decorators first and barlines from last to
				// first. This matters to DeleteDecorators, so keep
				// CalculateSortedSelectedDecorators in step with it.
				SheetStaticMethods.DeleteDecorators(
					CalculateSortedSelectedDecorators(),
					sheetActions.scoreObject, 
					sheetActions.selections
				);
			}
			else if (UnityService.GetKey(KeyCode.LeftShift) || UnityService.GetKey(KeyCode.RightShift))
			{
				sheetActions.contextMenuActions.DeleteMeasures();
			}
			else
			{
				sheetActions.contextMenuActions.DeleteNotes();
			}
			
			sheetActions.softHighlightController.DeactivateSoftHighlight();
		});
		
		shortcutManager.RegisterShortcut(new[] {new[] {KeyCode.UpArrow}}, () =>
		{
			StopRepeatingAction();
			var action = new Action(() => {
				// The check is done on every repeat so that holding Ctrl/Cmd with the arrow (the
				// move between staves) does not also transpose.
				if (!ctrlModifierKeys.Any(key => UnityService.GetKey(key)))
				{
					ChangePitchDirectionKeyboardShortcuts(1);
				}
			});
			repeatingShortcut =
				new RepeatingAction(sheetActions, action, null, null);
		}, StopRepeatingAction);
		
		shortcutManager.RegisterShortcut(new[] {new[] {KeyCode.DownArrow}}, () =>
		{
			StopRepeatingAction();
			var action = new Action(() => {
				if (!ctrlModifierKeys.Any(key => UnityService.GetKey(key)))
				{
					ChangePitchDirectionKeyboardShortcuts(-1);
				}
			});
			repeatingShortcut =
				new RepeatingAction(sheetActions, action, null, null);
		}, StopRepeatingAction);
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.DownArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: false, expandSelections: false, keepSelectionPivot: false
			);
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, new[] {KeyCode.UpArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: true, expandSelections: false, keepSelectionPivot: false
			);
		});

		shortcutManager.RegisterShortcut(new[] {shiftModifierKeys, new[] {KeyCode.DownArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: false, expandSelections: true, keepSelectionPivot: true
			);
		});
		
		shortcutManager.RegisterShortcut(new[] {shiftModifierKeys, new[] {KeyCode.UpArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: true, expandSelections: true, keepSelectionPivot: true
			);
		});

		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, shiftModifierKeys, new[] {KeyCode.DownArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: false, expandSelections: false, keepSelectionPivot: true
			);
		});
		
		shortcutManager.RegisterShortcut(new[] {ctrlModifierKeys, shiftModifierKeys, new[] {KeyCode.UpArrow}}, () =>
		{
			sheetActions.selections.MoveCursorAndSelectionsBetweenStaves(
				moveUp: true, expandSelections: false, keepSelectionPivot: true
			);
		});
	}
	
	/// <summary>
	/// Checks for the in/out modification of shift and modifier keyboard states.
	/// </summary>
	public void CheckModeActivationsByKeyboard()
	{
		// A frame with no new key press still has to run while either flag is set, so that
		// releases are noticed and the state stack is popped.
		if (!UnityService.anyKeyDown && !isModifierKeyPressed && !isShiftKeyPressed)
		{
			return;
		}
		
		//SHIFT
		if (UnityService.GetKeyDown(KeyCode.LeftShift) || UnityService.GetKeyDown(KeyCode.RightShift))
		{
			// The flag guards against pushing the range mode twice when the second shift key goes
			// down while the first is still held.
			if (!isShiftKeyPressed)
			{
				isShiftKeyPressed = true;
				sheetActions.baseInteractionStateStack.Add(SheetActionsUtils.State.SelectRange);
				// The combined state is pushed by whichever key comes second. It is removed when
				// either key is released.
				if (isModifierKeyPressed)
				{
					sheetActions.baseInteractionStateStack.Add(SheetActionsUtils.State.SelectMoreRange);
				}
				sheetActions.figureLibraryActions.DeactivateFigureToInsert();
			}
		}
		else if (isShiftKeyPressed && !UnityService.GetKey(KeyCode.LeftShift) && !UnityService.GetKey(KeyCode.RightShift))
		{
			isShiftKeyPressed = false;
			// The combined state is removed before the single-key state. Removing it when it was
			// never pushed is expected to be harmless.
			sheetActions.baseInteractionStateStack.Remove(SheetActionsUtils.State.SelectMoreRange);
			sheetActions.baseInteractionStateStack.Remove(SheetActionsUtils.State.SelectRange);
		}
		
		//MODIFIER
		if (UnityService.GetKeyDown(LeftModifier)	|| UnityService.GetKeyDown(RightModifier))
		{
			if (!isModifierKeyPressed)
			{
				isModifierKeyPressed = true;
				sheetActions.baseInteractionStateStack.Add(SheetActionsUtils.State.SelectMore);
				if (isShiftKeyPressed)
				{
					sheetActions.baseInteractionStateStack.Add(SheetActionsUtils.State.SelectMoreRange);
				}
				sheetActions.figureLibraryActions.DeactivateFigureToInsert();
			}

		}
		else if (isModifierKeyPressed
			&& !UnityService.GetKey(LeftModifier)
			&& !UnityService.GetKey(RightModifier))
		{
			isModifierKeyPressed = false;
			sheetActions.baseInteractionStateStack.Remove(SheetActionsUtils.State.SelectMoreRange);
			sheetActions.baseInteractionStateStack.Remove(SheetActionsUtils.State.SelectMore);
		}
		// The digit check runs every frame that passes the early return, even when only a modifier
		// is being held.
		for (int i = 0; i <= 9; i++)
		{
			// This relies on Alpha0 to Alpha9 being consecutive KeyCode values. Keys 1 to 9 map to
			// menu indexes 0 to 8, and 0 maps to 9.
			if (UnityService.GetKeyDown((KeyCode) ( (int) KeyCode.Alpha0 + i)))
			{
				//Number key 0 selects the tenth menu note
				sheetActions.figureLibraryActions.StopInsert();
				sheetActions.menuController.SelectMenuNoteByIndex(i == 0 ? 9 : i - 1);
				sheetActions.baseInteractionState = SheetActionsUtils.State.Insert;
			}
		}
	}
	
	/// <summary>
	/// Keyboard commands for selections
	/// </summary>
	public void SelectionKeyboardShortcuts()
	{
		// Don't allow movement and selections while dragging the sheet around!
		if (!UnityService.anyKeyDown || UnityService.GetKey(KeyCode.LeftAlt))
		{
			return;
		}
		
		for (int index = 0; index < SIDEWAYS_MOVEMENT_KEYS.Length; index++)
		{
			var keyboardKey = SIDEWAYS_MOVEMENT_KEYS[index];
			if(UnityService.GetKeyDown(keyboardKey))
			{
				// When measures are selected, the first press only starts the repeating action.
				// The cursor is not moved here, and the flag is passed on to RepeatingAction.
				var replaceCursorPosition = !sheetActions.selections.Selections.AreAnyMeasuresSelected();

				if (replaceCursorPosition)
				{
					sheetActions.selections.DeselectAllDecorators();
					
					GlobalNoteIndex noteIndex = sheetActions.selections.GetCursorNoteIndex();
					
					//update the index of the note according to the direction of the movement
					UpdateCursorIndexBasedOnKeys(keyboardKey, sheetActions.scoreObject, ref noteIndex);
					
					//Options that will be passed to ChangeCursorNoteIndex. See comments on ChangeCursorNoteIndex as to what do these options mean.
					BehaviourOptions behaviour = BehaviourOptions.None;
					GlobalNoteIndex? newPivotNoteIndex = null;
					
					// Shift extends the selection from the pivot and keeps the pivot. The modifier
					// alone moves only the cursor. No modifier selects the single note and makes
					// it the new pivot.
					if (sheetActions.currentState == SheetActionsUtils.State.SelectRange || sheetActions.currentState == SheetActionsUtils.State.SelectMoreRange)
					{
						sheetActions.selections.SelectRange(sheetActions.selections.GetSelectionPivotNoteIndex(), noteIndex);
						behaviour = BehaviourOptions.KeepPivot;
					}
					else if (sheetActions.currentState != SheetActionsUtils.State.SelectMore)
					{
						sheetActions.selections.SelectNote(noteIndex, false);
						newPivotNoteIndex = noteIndex;
					}
						
					//change cursor position
					sheetActions.selections.ChangeCursorNoteIndex(
						noteIndex, newPivotNoteIndex,
						behaviourOptions: behaviour,
						selectionRectOptions: SelectionRectOptions.Force
							| SelectionRectOptions.ReportNotes,
						cursorOptions: CursorOptions.ForceVisible
							| CursorOptions.None
					);
				}
				
				StopRepeatingAction();
				// The repeat continues only while the key is held. It clears the field itself when
				// it ends, so IsExecutingRepeatingAction turns false again.
				repeatingShortcut = new RepeatingAction(sheetActions,
					() => KeyboardCommandsForSelectionInEachState(keyboardKey),
					() => repeatingShortcut = null,
					() => UnityService.GetKey(keyboardKey),
					replaceCursorPosition
				);
				// Only one movement key is handled per frame. The first match in array order wins.
				return;
			}
		}
	}

	/// <summary>
	/// Changes pitch of selections from keyboard
	/// </summary>
	public void ChangePitchFromKeyboardShortcuts()
	{
		// Letter pitch entry needs a selection and is blocked while the modifier is held. This
		// keeps Ctrl/Cmd+A, C and similar shortcuts from also setting pitch A or C.
		if (!sheetActions.selections.Selections.AreAnyMeasuresSelected()
			|| UnityService.GetKey(LeftModifier)
			|| UnityService.GetKey(RightModifier))
		{
			return; //do nothing if no selection is made OR the modifier key is pressed
		}

		int step = GetPitchStepFromKeys();
		// -1 means no letter key went down this frame, or H was pressed while the note names are
		// not German.
		if (step == -1)
		{
			return;
		}

		int nNotesToMoveCursor = 0;
		bool normalChangePitchNeeded = true;
		List<List<NoteIndex>> selectedNoteIndexes =
			sheetActions.selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
		selectedNoteIndexes = sheetActions.scoreObject.Score.CalculateNoteIndexesIncludingTiedNoteIndexes(selectedNoteIndexes);
		
		// The figure-replace path is used only when exactly one note, tied notes included, is
		// selected and the figure to insert is a menu note group. The notes are copied so the menu
		// figure is not edited directly.
		if (selectedNoteIndexes.Sum(e => e.Count) == 1)
		{
			if (sheetActions.figureLibraryActions.FigureToInsert as DraggableMenuNoteGroup is {} figureFigure)
			{
				List<Note> notes = new List<Note>(figureFigure.NoteObjects.Map(n => new Note(n.Note)));
				try
				{
					// Changes are cleared first so that a failure can discard just this edit, and
					// so that CalculateLegacyChangedNoteIndexes reports only this replacement.
					sheetActions.scoreObject.Score.ClearChanges();
					for (int staffIndex = 0; staffIndex < selectedNoteIndexes.Count; staffIndex++)
					{
						if (selectedNoteIndexes[staffIndex].Count == 0)
							continue;
						sheetActions.scoreObject.Score.ReplaceNoteWithNotesAtPitchStep(
							staffIndex,
							selectedNoteIndexes[staffIndex][0],
							notes,
							step,
							isShiftKeyPressed
						);
					}
				}
				catch (NoteTooShortException e)
				{
					// If a note is too short, the partial replacement is rolled back and the note
					// references are restored before the error is shown. The cursor is not moved.
					UndoSystem.DiscardChanges(sheetActions.scoreObject.Score,
						sheetActions.scoreObject.Score.CalculateMeasureChanges());
					sheetActions.scoreObject.RestoreNoteReferences();
					NotificationSystem.Notify(e.exceptionString, NotificationType.Error, 5);
					return;
				}
				SheetStaticMethods.FinishReplaceAt(sheetActions.scoreObject, sheetActions.selections, sheetActions.scoreObject.Score.CalculateLegacyChangedNoteIndexes());
				normalChangePitchNeeded = false;
			}
			// A single selected note always moves the cursor one note forward after a pitch
			// letter, whether or not a figure was inserted.
			nNotesToMoveCursor = 1;
		}
		
		// Head assumes at least one staff has a selected note. This holds because
		// AreAnyMeasuresSelected was checked above.
		int pivotStaff = F.Range(selectedNoteIndexes.Count).Filter(s => selectedNoteIndexes[s].Count > 0).Head();
		GlobalNoteIndex pivotNoteIndex = new GlobalNoteIndex(pivotStaff, selectedNoteIndexes[pivotStaff][0]);
		
		GlobalNoteIndex globalIndexToMoveToAfterChange = pivotNoteIndex;
		
		// The cursor advances only when the pivot is a whole note, not a chord member.
		bool cursorNeedsToBeMovedBecauseOfFigureReplace = pivotNoteIndex.IndexInChord == -1 && nNotesToMoveCursor > 0;
		
		if (cursorNeedsToBeMovedBecauseOfFigureReplace)
		{
			NoteIndex newNoteIndex = sheetActions.scoreObject.Score.AllStaves[pivotStaff]
				.IterateNoteIndex(globalIndexToMoveToAfterChange.NoteIndexStruct, advancement: nNotesToMoveCursor);
			globalIndexToMoveToAfterChange = new GlobalNoteIndex(pivotStaff, newNoteIndex);
		}
		
		if (normalChangePitchNeeded)
		{
			sheetActions.scoreObject.Score.ClearChanges();
			bool somethingChanged = false;
			for (int staff = 0; staff < selectedNoteIndexes.Count; staff++)
			{
				// |= makes sure every staff is changed even after one reports a change.
				somethingChanged |= sheetActions.scoreObject.Score.AllStaves[staff].ChangePitchToStep(selectedNoteIndexes[staff], step, isShiftKeyPressed);
			}
			if (somethingChanged)
			{
				SheetStaticMethods.FixNotesInChordsAfterTranspose(selectedNoteIndexes, sheetActions.scoreObject, sheetActions.selections);

				List<List<NoteIndex>> noteIndexesToUpdate;
				
				// When the cursor advances, only the target note is reselected and reloaded, which
				// gives an empty list for every other staff.
				if (cursorNeedsToBeMovedBecauseOfFigureReplace)
				{
					noteIndexesToUpdate = new List<List<NoteIndex>>();
					for (int staffIndex = 0; staffIndex < sheetActions.scoreObject.Score.AllStaves.Count; staffIndex++)
					{
						if (staffIndex == globalIndexToMoveToAfterChange.StaffIndexInScore)
						{
							noteIndexesToUpdate.Add(new List<NoteIndex>() {globalIndexToMoveToAfterChange.NoteIndexStruct});
						}
						else
						{
							noteIndexesToUpdate.Add(new List<NoteIndex>());
						}
					}
				}
				else
				{
					noteIndexesToUpdate = selectedNoteIndexes;
				}

				GlobalNoteIndex cursorNoteIndex = sheetActions.selections.GetCursorNoteIndex();
				SheetStaticMethods.Cleanup(sheetActions.scoreObject, sheetActions.selections,
					CleanupType.Reselect | CleanupType.Reload, noteIndexesToUpdate, cursorNoteIndex);
			}
		}
		if (cursorNeedsToBeMovedBecauseOfFigureReplace)
		{
			sheetActions.selections.SelectNote(globalIndexToMoveToAfterChange, true);

			GlobalNoteIndex? newPivotNoteIndex =
				nNotesToMoveCursor == 1 ? globalIndexToMoveToAfterChange : null;

			sheetActions.selections.ChangeCursorNoteIndex(globalIndexToMoveToAfterChange, newPivotNoteIndex,
				selectionRectOptions: SelectionRectOptions.None,
				cursorOptions: CursorOptions.None);
		}
		
		//transposing notes that are inside chords does not interfere with the cursor index position, so
		//there is no need to order it to reset when pivotNoteIndex.IndexInChord != -1.
		if (pivotNoteIndex.IndexInChord != -1)
		{	
			//notes that are moved in the cursor position cannot be in chords
			pivotNoteIndex.IndexInChord = -1;
		}
		sheetActions.PlayNote(pivotNoteIndex);
	}

	/// <summary>
	/// Handles sheet player keyboard shortcut presses.
	/// </summary>
	public void SheetPlayKeyboardShortcuts()
	{
		if (UnityService.GetKeyDown(KeyCode.Space) || UnityService.GetKeyDown(KeyCode.P))
		{
			// The modifier+Space combination is left to other handlers, so playback is not toggled
			// then.
			if (sheetActions.currentState != SheetActionsUtils.State.SelectMore)
			{
				sheetActions.menuController.OnPlayValueChanged(!sheetActions.sheetPlayer.IsPlaying());
			}
		}
	
		if (UnityService.GetKeyDown(KeyCode.L))
		{
			sheetActions.menuController.OnLoopClick(!sheetActions.sheetPlayer.IsLooping);
		}

		// Stop and measure jumps apply only while the player is not stopped. Stop reacts to key
		// release, not key press.
		if (sheetActions.sheetPlayer.IsStopped()) return;
		
		if (UnityService.GetKeyUp(KeyCode.S))
		{
			sheetActions.menuController.OnStopClick();
			return;
		}
		
		if (UnityService.GetKeyDown(KeyCode.RightArrow) && UnityService.GetKey(KeyCode.LeftAlt))
		{
			sheetActions.sheetPlayer.MoveToAdjacentMeasure(true);
		}
		else if (UnityService.GetKeyDown(KeyCode.LeftArrow) && UnityService.GetKey(KeyCode.LeftAlt))
		{
			sheetActions.sheetPlayer.MoveToAdjacentMeasure(false);
		}
	}

	private void ChangePitchDirectionKeyboardShortcuts(int transposeAmount)
	{
		if (!sheetActions.selections.Selections.AreAnyMeasuresSelected())
		{
			return;
		}
		
		var selectedNoteIndexes = sheetActions.selections.Selections
			.IterateSelectedNoteIndexesIncludingNotesInChords()
			.ToListOfLists();
		selectedNoteIndexes = sheetActions.scoreObject.Score.CalculateNoteIndexesIncludingTiedNoteIndexes(selectedNoteIndexes);
		var allSelectedClefsHaveWhiteKeyLimits = true;
		for (int staffIndex = 0; staffIndex < selectedNoteIndexes.Count; staffIndex++)
		{
			foreach (var noteIndex in selectedNoteIndexes[staffIndex])
			{
				var note = sheetActions.scoreObject[staffIndex, noteIndex]
					.Note;
				if (!note.IsRest)
				{
					var measureObject = sheetActions.scoreObject[staffIndex, noteIndex.MeasureIndex];
					var middlePitch = new Pitch(measureObject.Measure.Clef.OctaveOfMiddleNote(),
						measureObject.Measure.Clef.ClefType.ToneOfMiddleNote(), 0);
					// The flag is cleared by any non-rest note, so a selection made only of rests
					// is never transposed.
					allSelectedClefsHaveWhiteKeyLimits = false;
					var noteCount = note.GetNoteCount();
					for (var noteRangeIndex = 0; noteRangeIndex < noteCount; noteRangeIndex++)
					{
						var pitch = note.GetNote(noteRangeIndex).Pitch;
						int pitchDiff = pitch.ToTotalStep() - middlePitch.ToTotalStep();
						// Transposing stops entirely if any selected pitch is 20 or more steps
						// from the clef's middle note in the direction of travel. Example: with a
						// middle note at step 30, a pitch at step 50 blocks going up.
						if (pitchDiff >= 20 && transposeAmount > 0)
						{
							return;
						}

						if (pitchDiff <= -20 && transposeAmount < 0)
						{
							return;
						}
					}
				}
			}
		}

		if (allSelectedClefsHaveWhiteKeyLimits) return;
		
		sheetActions.scoreObject.Score.ClearChanges();
		sheetActions.scoreObject.Score.Transpose(selectedNoteIndexes, transposeAmount, false);
		SheetStaticMethods.FixNotesInChordsAfterTranspose(selectedNoteIndexes, sheetActions.scoreObject, sheetActions.selections);
		
		SheetStaticMethods.ActOnTransposeResult(selectedNoteIndexes, sheetActions.scoreObject, sheetActions.selections);
		var doesScorePlayNote = false;
		// Only the first non-rest note in staff order is played after a transpose.
		for (var selectedStaffIndex = 0;
		     selectedStaffIndex < selectedNoteIndexes.Count && !doesScorePlayNote;
		     selectedStaffIndex++)
		{
			var staffIndex = selectedNoteIndexes[selectedStaffIndex];
			foreach (var noteIndex in staffIndex)
			{
				if (!sheetActions.scoreObject[selectedStaffIndex, noteIndex].Note.IsRest)
				{
					sheetActions.PlayNote(new GlobalNoteIndex(selectedStaffIndex, noteIndex));
					doesScorePlayNote = true;
					break;
				}
			}
		}
	}
	
	private static int GetPitchStepFromKeys()
	{
		// This relies on A to H being consecutive KeyCode values. When several letters go down in
		// one frame, the lowest key code wins, so A comes before C.
		for (var i = KeyCode.A; i <= KeyCode.H; i++)
		{
			if (UnityService.GetKeyDown(i))
			{
				switch (i)
				{
					case KeyCode.C:
						return 0;
					case KeyCode.D:
						return 1;
					case KeyCode.E:
						return 2;
					case KeyCode.F:
						return 3;
					case KeyCode.G:
						return 4;
					case KeyCode.A:
						return 5;
					case KeyCode.B:
						return 6;
					case KeyCode.H:
						// H gives the same step as B only with German note names. Otherwise H is
						// ignored.
						if (UserSettings.Active.NoteNames != NoteNames.CDEFGAH)
							return -1;
						return 6;
					default:
						throw new Exception($"Invalid case {i} in GetPitchStepFromKeys");
				}
			}
		}
		return -1;
	}
	
	private void KeyboardCommandsForSelectionInEachState(KeyCode movementKeyboardKey)
	{
		//RETRIEVE CURSOR POSITION
		GlobalNoteIndex noteIndex = sheetActions.selections.GetCursorNoteIndex();

		if (sheetActions.currentState == SheetActionsUtils.State.SelectRange
			|| sheetActions.currentState == SheetActionsUtils.State.SelectMoreRange
			|| sheetActions.currentState == SheetActionsUtils.State.SelectionSinglePathPitchAdjust
			|| sheetActions.currentState == SheetActionsUtils.State.SelectionDoublePath
			|| sheetActions.currentState == SheetActionsUtils.State.Insert)
		{
			// In the path and menu-note states each step replaces the selection with a single note
			// and plays it. In the Shift states the range is extended from the pivot.
			bool deselectPreviousSelection = sheetActions.currentState == SheetActionsUtils.State.SelectionSinglePathPitchAdjust
			                                 || sheetActions.currentState == SheetActionsUtils.State.SelectionDoublePath
			                                 || sheetActions.currentState == SheetActionsUtils.State.Insert;

			bool keepSelectionPivot = deselectPreviousSelection || sheetActions.currentState == SheetActionsUtils.State.SelectRange;

			//update the index of the note according to the direction of the movement
			UpdateCursorIndexBasedOnKeys(movementKeyboardKey, sheetActions.scoreObject, ref noteIndex);
			
			//update the selected notes
			if (deselectPreviousSelection)
			{
				sheetActions.selections.SelectNote(noteIndex, keepSelectionPivot);

				sheetActions.selections.ChangeCursorNoteIndex(noteIndex, noteIndex,
					behaviourOptions: BehaviourOptions.None,
					selectionRectOptions: SelectionRectOptions.None | SelectionRectOptions.ReportNotes,
					cursorOptions: CursorOptions.None);
				
				sheetActions.PlayNote(noteIndex);
			}
			else
			{
				//any selection is needed here because of ChangeNoteIndex
				sheetActions.selections.ResetLastSelectedRange();
				sheetActions.selections.SelectSuperRange(sheetActions.selections.GetSelectionPivotNoteIndex(), noteIndex,
					keepSelectionPivot);
				
				
				sheetActions.selections.ChangeCursorNoteIndex(noteIndex, null,
					behaviourOptions: BehaviourOptions.KeepPivot,
					selectionRectOptions: SelectionRectOptions.None | SelectionRectOptions.ReportNotes,
					cursorOptions: CursorOptions.None);
			}
			
		}
		else if (sheetActions.currentState == SheetActionsUtils.State.SelectMore)
		{
			UpdateCursorIndexBasedOnKeys(movementKeyboardKey, sheetActions.scoreObject, ref noteIndex);


			sheetActions.selections.ChangeCursorNoteIndex(noteIndex, null,
				behaviourOptions: BehaviourOptions.None,
				selectionRectOptions: CursorSelectionUtils.selectionOptionsUseRangeAndIgnoreEmptiness,
				cursorOptions: CursorOptions.ForceVisible | CursorOptions.None);
		}
	}

	private static void UpdateCursorIndexBasedOnKeys(KeyCode keyCode, ScoreObject scoreObject, ref GlobalNoteIndex noteIndex)
	{
		// Cursor movement always works on whole notes, so a chord member index is cleared before
		// moving.
		if (noteIndex.IndexInChord != -1)
		{
			noteIndex.IndexInChord = -1;
		}
		int currentStaff = noteIndex.StaffIndexInScore;
		switch (keyCode)
		{
			// Right arrow moves one note within the measure, then to note 0 of the next measure.
			// At the last note of the last measure the index is left unchanged.
			case KeyCode.RightArrow:
				//move the right border to the next note or if it reached the border, go to the next measure
				if (noteIndex.NoteIndexInMeasure < scoreObject.Score.AllStaves[currentStaff].Measures[noteIndex.MeasureIndex].Notes.Count - 1)
				{
					noteIndex.NoteIndexInMeasure++;
				}
				else if (noteIndex.MeasureIndex < scoreObject.Score.AllStaves[currentStaff].Measures.Count - 1)
				{
					noteIndex.MeasureIndex++;
					noteIndex.NoteIndexInMeasure = 0;
				}
				break;
			// Left arrow is the mirror of Right arrow. From note 0 of measure 0 it stays put, and
			// stepping back lands on the last note of the previous measure.
			case KeyCode.LeftArrow:
				//move the left border to the previous note or if it reached the border, go to the previous measure
				if (noteIndex.NoteIndexInMeasure > 0)
				{
					noteIndex.NoteIndexInMeasure--;
				}
				else if (noteIndex.MeasureIndex > 0)	//else move the index to the previous measure
				{
					noteIndex.MeasureIndex--;
					noteIndex.NoteIndexInMeasure = scoreObject.Score.AllStaves[currentStaff].Measures[noteIndex.MeasureIndex].Notes.Count - 1;
				}
				break;
			case KeyCode.PageDown:
				MeasureObject currentMeasureObject = scoreObject[currentStaff, noteIndex.MeasureIndex];
				
				//continue until we find a new measure where we are selecting (skip measures that have a wrapped notation)
				if (noteIndex.MeasureIndex < scoreObject[currentStaff].MeasureObjects.Count-1)
				{
					// If we are at the end of a measure in the middle of a line and the next measure starts a new
					// line, then we should handle it as if we are already in the next line so we stay on the same
					// line
					MeasureObject measureInNextMeasure = scoreObject[currentStaff, noteIndex.MeasureIndex + 1];
					// A cursor on the last note of a measure that ends its line counts as being on
					// the next line. So PageDown jumps to the end of that next line instead of
					// staying where it is.
					if (measureInNextMeasure.IndexOfMeasureLine != currentMeasureObject.IndexOfMeasureLine &&
					    noteIndex.NoteIndexInMeasure == currentMeasureObject.NoteObjects.Count - 1)
					{
						currentMeasureObject = measureInNextMeasure;
					}

					int measureIndex = noteIndex.MeasureIndex + 1;
					// This walks forward while measures share the line index. It stops at the
					// first measure of another line, or at the measure count, and the index is
					// then stepped back by one.
					for (; measureIndex < scoreObject[currentStaff].MeasureObjects.Count; measureIndex++)
					{
						if (scoreObject[currentStaff, measureIndex].IndexOfMeasureLine !=
						    currentMeasureObject.IndexOfMeasureLine)
						{
							break;
						}
					}
					noteIndex.MeasureIndex = measureIndex - 1;
				}
				
				
				// PageDown always lands on the last note of the chosen measure, even in the last
				// measure where the measure index does not change.
				noteIndex.NoteIndexInMeasure = scoreObject[currentStaff, noteIndex.MeasureIndex].NoteObjects.Count - 1;
				break;
			case KeyCode.PageUp:
				currentMeasureObject = scoreObject[currentStaff, noteIndex.MeasureIndex];
				
				//continue until we are in the first measure of the current line (skip measures that have a wrapped notation)
				if (noteIndex.MeasureIndex > 0)
				{
					// If we are at the start of a measure in the middle of a line and the previous measure ends a
					// line, we should handle it as if we are on the last measure of the previous line so we stay on
					// the same line
					MeasureObject measureInPreviousMeasure = scoreObject[currentStaff, noteIndex.MeasureIndex - 1];
					// A cursor on note 0 of a measure that starts a line counts as being on the
					// previous line. So PageUp jumps to the start of that previous line.
					if (measureInPreviousMeasure.IndexOfMeasureLine != currentMeasureObject.IndexOfMeasureLine &&
					    noteIndex.NoteIndexInMeasure == 0)
					{
						currentMeasureObject = measureInPreviousMeasure;
					}
					
					int measureIndex = noteIndex.MeasureIndex - 1;
					// When the loop runs off the front, measureIndex ends at -1 and +1 gives
					// measure 0. Example: lines [0,0,1,1] with the cursor in measure 3 stop at 1,
					// and the result is measure 2.
					for (; measureIndex >= 0; measureIndex--)
					{
						if (scoreObject[currentStaff, measureIndex].IndexOfMeasureLine != currentMeasureObject.IndexOfMeasureLine)
						{
							break;
						}
					}
					//if we stopped continuing when we reach the next line, we have to move forward one measure, this is caused from the way we start iterating
					noteIndex.MeasureIndex = measureIndex+1;
				}

				
				noteIndex.NoteIndexInMeasure = 0;
				break;
			case KeyCode.End:
				// This assumes the staff has at least one measure and that the last measure has
				// notes. Otherwise the indexes become -1.
				noteIndex.MeasureIndex = scoreObject.Score.AllStaves[currentStaff].Measures.Count - 1;
				noteIndex.NoteIndexInMeasure = scoreObject.Score.AllStaves[currentStaff].Measures[noteIndex.MeasureIndex].Notes.Count - 1;
				break;
			case KeyCode.Home:
				noteIndex.MeasureIndex = 0;
				noteIndex.NoteIndexInMeasure = 0;
				break;
		}
	}

	private List<DecoratorObject> CalculateSortedSelectedDecorators()
	{
		// This sorts a copy, so the live selection list is not reordered while the deletion works
		// from this list.
		List<DecoratorObject> orderedDecorators = new List<DecoratorObject>(sheetActions.selections.Decorators);
		orderedDecorators.Sort(
			// Compares a with b based on the following rules:
			// - Dots go to the end of the list
			// - Other decorators go to the start of the list
			// - If both are dots, the one that comes later goes first
			// - If neither is a dot, the one that comes before goes first
			(DecoratorObject t1, DecoratorObject t2) =>
			{
				// Dots and Notations
				if (t1.Type == DecoratorType.Dot && t2.Type == DecoratorType.Dot)
				{
					// Comparing two dots gives the reverse score order, so later dots are
					// deleted first. The comparator never returns 0 here, even for the same
					// dot.
					return t2.NoteObject.NoteIndex.NoteIndexStruct.ComesBefore(t1.NoteObject.NoteIndex.NoteIndexStruct) ?
						-1 : 1;
				}
				// Both are non-dots, so they keep score order and decorators on the same note
				// compare equal.
				if ((t1.Type == DecoratorType.Dot) == (t2.Type == DecoratorType.Dot))
				{
					return t1.NoteObject == t2.NoteObject ?
						0 : t2.NoteObject.NoteIndex.NoteIndexStruct.ComesBefore(t1.NoteObject.NoteIndex.NoteIndexStruct) ?
							1 : -1;
				}
				if (t1.Type == DecoratorType.Dot) return 1;
				return -1;
			});
		return orderedDecorators;
	}

	/// <summary>
	/// Toggles the dot on selected notes.
	/// </summary>
	private void ToggleDotOnSelectedNotes()
	{
		List<List<NoteIndex>> indexes = sheetActions.selections.Selections.IterateSelectedNoteIndexes().ToListOfLists();
		if (indexes.All(e => e.Count == 0))
		{
			return;
		}

		try
		{
			sheetActions.scoreObject.Score.ClearChanges();
			var toggleSuccess = sheetActions.scoreObject.Score.ToggleDottedNotes(indexes, out var exceptionHappened);
			// A failed or partly failed toggle is rolled back in the same way as a
			// NoteTooShortException, just without a notification.
			if (!exceptionHappened && toggleSuccess)
			{
				var changedNoteIndexes = sheetActions.scoreObject.Score.CalculateLegacyChangedNoteIndexes();
				int lastStaff = 0;
				// The cursor goes to the last changed note of the highest staff that has changes.
				// If no staff changed, it falls back to staff 0, which needs at least one entry.
				for (int staff = changedNoteIndexes.Count - 1; staff >= 0; staff--)
				{
					if (changedNoteIndexes[staff].Count > 0)
					{
						lastStaff = staff;
						break;
					}
				}
				SheetStaticMethods.FinishReplaceAt(sheetActions.scoreObject, sheetActions.selections, changedNoteIndexes);
				sheetActions.selections.ChangeCursorNoteIndex(new GlobalNoteIndex(lastStaff, changedNoteIndexes[lastStaff].Last()),
					behaviourOptions: BehaviourOptions.None,
					selectionRectOptions: SelectionRectOptions.None,
					cursorOptions: CursorOptions.None);
			}
			else
			{
				UndoSystem.DiscardChanges(sheetActions.scoreObject.Score,
					sheetActions.scoreObject.Score.CalculateMeasureChanges());
				sheetActions.scoreObject.RestoreNoteReferences();
			}
		}
		catch (NoteTooShortException e)
		{
			UndoSystem.DiscardChanges(sheetActions.scoreObject.Score,
				sheetActions.scoreObject.Score.CalculateMeasureChanges());
			sheetActions.scoreObject.RestoreNoteReferences();
			NotificationSystem.Notify(e.exceptionString, NotificationType.Error, 5);
		}
	}
}
