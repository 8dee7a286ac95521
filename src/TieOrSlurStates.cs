/*
 * Runs the drag that links a stored start note to a second note with a tie or slur.
 * ProcessState_DraggingConnection runs each frame to track the hovered note. Outside mouse input
 * it also draws a temporary preview curve taken from the tie or slur pools. On release, EndDrag
 * checks the target and hands off to a normal-sheet or rhythmic-sheet routine, which may ask the
 * user before PlaceSlurOrTie edits the staff. Exits go through StopAddingConnection or
 * CancelTieOrSlurInsertion, which clear the drag, the start-note highlight and the persistent
 * insert notification. The preview list and the menu-figure flag are the only state kept between
 * frames.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SheetActionsUtils;
using UnityEngine.EventSystems;

/// <summary>
/// Reads the stored start index from sheetActions.noteIndexOfConnectionStartWhenAddingConnection
/// and calls .Value on it, so that index must be set for the whole time this state is active.
/// </summary>
public class TieOrSlurStates : StateController {
	/// <summary>
	/// Set when the pointer press begins on a menu figure. Once it is set, moving the pointer past
	/// the threshold checked later cancels the connection; StopAddingConnection resets it.
	/// </summary>
	bool pressedMenuFigureWhenAddingConnection = false;
	/// <summary>
	/// Pieces of the preview curve returned by CreateTieOrSlurBetween, or null when no preview is
	/// shown. While it is shown, the last piece has its PolygonCollider2D disabled.
	/// </summary>
	List<DecoratorObject> temporaryTieOrSlurWhenAddingConnection = null;

	public TieOrSlurStates(SheetActions sheetActions) : base(sheetActions) { }

	/// <summary>
	/// Appends one debug line, for example "TieOrSlurStates.pressedMenuFigureWhenAddingConnection:
	/// False".
	/// </summary>
	public void GetUserActionsStateAsString(StringBuilder sb) {
		string thisClassName = GetType().Name;
		sb.AppendLine($"{thisClassName}.{nameof(pressedMenuFigureWhenAddingConnection)}: {pressedMenuFigureWhenAddingConnection}");
	}

	/// <summary>
	/// Runs once per frame while a connection is dragged. Returns State.None to stay in this
	/// state, or the current selection mode once the drag ends or is cancelled.
	/// </summary>
	public State ProcessState_DraggingConnection(State thisState) {
		// Escape cancels only while input is being processed. Leaving the Insert base state with
		// no figure held also cancels, so the preview is removed along with the drag.
		if((sheetActions.inputContext.IsBeingProcessed() && UnityService.GetKeyUp(KeyCode.Escape)) ||
		   (sheetActions.baseInteractionState != State.Insert && sheetActions.figureLibraryActions.FigureToDrag == null)) { // if we are dragging the figure on top of menu, drag was cancelled
			// Reports the cancellation, removes any preview and ends the drag before the state
			// switches back to the selection mode.
			CancelTieOrSlurInsertion();
			return sheetActions.GetCurrentSelectionMode();
		}

		SheetActionsUtils.PointerHitData pointerHit = sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, sheetActions.tempPointerHit);
		Vector3 draggedFigurePosition = pointerHit.WorldPosition;

		SheetActionsUtils.MeasureHoverData hoverData = null;
		bool hasHorizontallyChangedOverNote = false;
		bool isNotesValidForTieOrSlur = false;

		GlobalNoteIndex? hoveredNoteIndex = null;
		// Hover data is computed only over a measure that is not behind UI. Otherwise hoverData
		// stays null, which later removes a shown preview and makes EndDrag finish with nothing
		// placed.
		if(pointerHit.MeasureObj != null && !pointerHit.IsOverUI) {
			hoverData = pointerHit.MeasureObj.CalculateHoverData_Decorator(draggedFigurePosition, false, sheetActions.tempHoverData);

			// For a chord, IndexInChord picks the single chord member, so a connection targets one
			// pitch and not the whole chord.
			NoteObject noteObject = pointerHit.MeasureObj.NoteObjects[hoverData.NoteIndexInMeasure];
			// calculate hoveredNoteIndex
			if(noteObject.IsChord) {
				hoveredNoteIndex = noteObject.ChordNoteObjects[hoverData.IndexInChord].NoteIndex;
			} else {
				hoveredNoteIndex = noteObject.NoteIndex;
			}

			// has horizontally changed over note
			hasHorizontallyChangedOverNote = hoverData != null && (sheetActions.lastHoveredNoteIndexWhenAddingConnection.HasValue || hoveredNoteIndex.HasValue) && !sheetActions.lastHoveredNoteIndexWhenAddingConnection.Equals(hoveredNoteIndex);

			// check if note connection is valid
			isNotesValidForTieOrSlur =
				hasHorizontallyChangedOverNote &&
				hoveredNoteIndex.HasValue &&
				// if user hovered same note
				!hoveredNoteIndex.Value.IsSameBaseNote(sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value) &&
				// if hovered doesn't have pitch
				!sheetActions.scoreObject[hoveredNoteIndex.Value].Note.IsRest &&
				// if notes are on different staves
				sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.StaffIndexInScore == hoveredNoteIndex.Value.StaffIndexInScore;
		}

		// The figure being dragged from the library, or the one chosen for insertion when none is
		// being dragged. The code below uses it without a null check.
		DraggableMenuFigure draggedFigure = sheetActions.figureLibraryActions.FigureToDrag ?? sheetActions.figureLibraryActions.FigureToInsert;

		// show temporary slur or tie
		if(PointerInput.InputMode != InputMode.Mouse) {
			// Previews are drawn only for non-mouse input; in mouse mode only the figure moves.
			bool isTieOrSlurShown = temporaryTieOrSlurWhenAddingConnection != null;

			// Example: a preview joins the start note to note A and the pointer moves to note B.
			// This is true, so the old preview is removed, and if B is valid a new one is built in
			// the same frame.
			bool cannotApplyTieOrSlurAndHasTemporaryTieOrSlur = (hoverData == null || hasHorizontallyChangedOverNote) && isTieOrSlurShown;
			// This block runs only when something changes, either a stale preview or a new valid
			// target. The dragged figure is hidden while a valid preview is shown and shown again
			// otherwise.
			if(cannotApplyTieOrSlurAndHasTemporaryTieOrSlur || isNotesValidForTieOrSlur) {
				// update last hovered note
				sheetActions.lastHoveredNoteIndexWhenAddingConnection = hoveredNoteIndex;

				// update figure visibility
				draggedFigure.gameObject.SetActive(!isNotesValidForTieOrSlur);

				// remove temporary slur or tie if it shouldn't exist anymore
				if(cannotApplyTieOrSlurAndHasTemporaryTieOrSlur) {
					// The collider disabled when the preview was made is turned back on before the
					// pieces go back to the pool.
					temporaryTieOrSlurWhenAddingConnection.Last().GetComponent<PolygonCollider2D>().enabled = true;
					DeleteTemporaryTieOrSlur();
				}

				// place temporary slur or tie 
				if(isNotesValidForTieOrSlur) {
					GlobalNoteIndex firstNoteIndex = sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value;
					GlobalNoteIndex lastNoteIndex = hoveredNoteIndex.Value;
					// Puts the indexes in score order. For example, a start note in measure 3 and
					// a hovered note in measure 1 are swapped, so the curve always runs left to
					// right.
					if(lastNoteIndex.NoteIndexStruct.ComesBefore(firstNoteIndex.NoteIndexStruct)) {
						firstNoteIndex = hoveredNoteIndex.Value;
						lastNoteIndex = sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value;
					}

					NoteObject firstNote = sheetActions.scoreObject[firstNoteIndex];
					NoteObject lastNote = sheetActions.scoreObject[lastNoteIndex];

					// obtaining slur color and object pool
					Color slurColor;
					ObjectPool<DecoratorObject> slurObjectPool;
					// Rhythmic sheets always preview a white tie. Otherwise, equal pitches preview
					// a tie colored by the pitch step, and different pitches preview a white slur.
					if(ScoreSettings.Active.UseRhythmicSheet) {
						slurColor = Color.white;
						slurObjectPool = ScorePools.Ties;
					} else if(firstNote.Note.Pitch.Equals(lastNote.Note.Pitch)) {
						slurColor = NoteUtils.ToneToColor(firstNote.Note.Pitch.Step);
						slurObjectPool = ScorePools.Ties;
					} else {
						slurColor = Color.white;
						slurObjectPool = ScorePools.Slurs;
					}

					if(ScoreSettings.Active.UseRhythmicSheet) {
						// On a rhythmic sheet, a chord member is replaced by its whole chord
						// (IndexInChord -1), so the curve attaches to the chord. The staff index
						// still comes from firstNoteIndex.
						if(firstNote.IsNoteInChord) {
							GlobalNoteIndex firstChordIndex = firstNote.NoteIndex;
							firstChordIndex.IndexInChord = -1;
							firstNote = sheetActions.scoreObject[firstChordIndex];
						}
						if(lastNote.IsNoteInChord) {
							GlobalNoteIndex lastChordIndex = lastNote.NoteIndex;
							lastChordIndex.IndexInChord = -1;
							lastNote = sheetActions.scoreObject[lastChordIndex];
						}
					}

					temporaryTieOrSlurWhenAddingConnection = sheetActions.scoreObject.CreateTieOrSlurBetween(firstNoteIndex.StaffIndexInScore, firstNote, lastNote, slurObjectPool, slurColor);
					// Keeps the preview's last piece out of 2D collider hits.
					temporaryTieOrSlurWhenAddingConnection.Last().GetComponent<PolygonCollider2D>().enabled = false;
				}

				// Runs after both removal and creation, so pool objects that are no longer in use
				// are deactivated.
				ScorePools.DisableUnusedTieAndSlurObjects();
			}
		}

		// update position
		draggedFigurePosition.z = -1f;
		// Depth is fixed at -1 instead of taking the hit point's z.
		draggedFigure.transform.position = draggedFigurePosition;
		// update line rendere position
		sheetActions.DraggingPreviewSetPosition(draggedFigurePosition, pointerHit.WorldPosition);

		// when select is dragged from menu to sheet and PointerPhase is Moved, pressedMenuFigureWhenAddingConnection is set to true here, else the drag would be cancelled at once
		if(pointerHit.PointerHitType == PointerHitType.MenuFigure && PointerInput.Phase == PointerPhase.Began) {
			// just update drag figure position, because if we use PressedAndDragged().PositionFromDown it will return figure position and not finger position
			sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, null, pointerHit);
			// Starts the movement check below for a press that began on a menu figure.
			pressedMenuFigureWhenAddingConnection = true;
		}

		// possibility to cancel action, if user's finger moved too much on X or Y axis
		if(pressedMenuFigureWhenAddingConnection) {
			// Squared axis offsets are compared with distToCheckIfValidDragMenuNote, so that field
			// is a squared distance. For example, a value of 0.25 cancels once the pointer moves
			// more than 0.5 world units on either axis.
			Vector2 posFromStart = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld() - pointerHit.WorldPosition;
			bool validDragX = posFromStart.x * posFromStart.x > sheetActions.distToCheckIfValidDragMenuNote;
			bool validDragY = posFromStart.y * posFromStart.y > sheetActions.distToCheckIfValidDragMenuNote;
			if(validDragX || validDragY) {
				DeleteAndDisableTemporaryTieOrSlur();
				return StopAddingConnection(false);
			}
		}

		// end drag
		if(PointerInput.Phase == PointerPhase.Ended && !sheetActions.sheetZoomAndDrag.IsSheetMoving()) {
			// A release while the sheet is being panned or zoomed does not drop the connection.
			return EndDrag(pointerHit, hoverData);
		}

		// Stays in this state for the next frame.
		return State.None;
	}

	/// <summary>
	/// Places the connection on the note under the pointer, or reports why it cannot. Dropping on a
	/// rest returns State.None without ending the drag. A drop outside any measure ends it with
	/// nothing placed.
	/// </summary>
	State EndDrag(SheetActionsUtils.PointerHitData pointerHit, SheetActionsUtils.MeasureHoverData hoverData) {
		// Decides whether StopAddingConnection shows the cancellation message.
		bool finalTieOrSlur = false;
		if(hoverData != null) {
			NoteObject hoveredNoteObject = pointerHit.MeasureObj.NoteObjects[hoverData.NoteIndexInMeasure];
			if(hoveredNoteObject.Note.IsRest) {
				// Returning State.None here keeps the drag alive, so the user can still drop on
				// another note.
				return State.None;
			} else if(pointerHit.MeasureObj.StaffIndexInScore != sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.StaffIndexInScore) {
				NotificationSystem.Notify(Language.Get("msg-cant-apply-on-different-staves"), NotificationType.Error);
				return State.None; // user tried to create tie or slur that has start and end on different staves
			} else if(pointerHit.MeasureObj.MeasureIndex == sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.MeasureIndex &&
					  hoverData.NoteIndexInMeasure == sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.NoteIndexInMeasure) {
				NotificationSystem.Notify(Language.Get("msg-cant-apply-to-same-note"), NotificationType.Error);
				return State.None;
			} else {

				// create tie or slur
				NoteIndex connectionStartIndex = new NoteIndex(pointerHit.MeasureObj.MeasureIndex, hoverData.NoteIndexInMeasure, hoverData.IndexInChord);
				NoteIndex first, second;
				if(connectionStartIndex.ComesBefore(sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.NoteIndexStruct)) {
					first = connectionStartIndex;
					second = sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.NoteIndexStruct;
				} else {
					first = sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value.NoteIndexStruct;
					second = connectionStartIndex;
				}

				if(hoverData.IndexInChord != -1) // hovered note is in chord, select corresponding note in chord
					hoveredNoteObject = hoveredNoteObject.ChordNoteObjects[hoverData.IndexInChord];

				GlobalNoteIndex noteOfConnectionStartIndex = sheetActions.noteIndexOfConnectionStartWhenAddingConnection.Value;
				int secondNoteStaffIndex = pointerHit.MeasureObj.StaffIndexInScore;
				Note noteOfConnectionStart = sheetActions.scoreObject.Score.AllStaves[noteOfConnectionStartIndex.StaffIndexInScore].Measures[noteOfConnectionStartIndex.MeasureIndex].Notes[noteOfConnectionStartIndex.NoteIndexInMeasure];
				// A chord start note resolves to the member given by the stored IndexInChord.
				if((ScoreSettings.Active.UseRhythmicSheet && noteOfConnectionStart.IsChord) || noteOfConnectionStart.IsChord) {
					noteOfConnectionStart = noteOfConnectionStart.ChordNotes[noteOfConnectionStartIndex.IndexInChord];
				}

				if(ScoreSettings.Active.UseRhythmicSheet) {
					PlaceSlurOrTieWithQuestion_Rhythmic(noteOfConnectionStart, hoveredNoteObject.Note, secondNoteStaffIndex, first, second);
				} else {
					PlaceSlurOrTieWithQuestion_Normal(noteOfConnectionStart, hoveredNoteObject.Note, secondNoteStaffIndex, first, second);
				}

				// Set as soon as a placement routine is called, even when it only opens a dialog,
				// so no cancellation message is shown here.
				finalTieOrSlur = true;
			}
		}

		// Also reached when the drop is outside any measure (hoverData is null).
		return StopAddingConnection(finalTieOrSlur);
	}

	/// <summary>
	/// Full cancel used for Escape or for leaving Insert. It also invalidates originalPointerHit so
	/// that hit is not reused.
	/// </summary>
	public void CancelTieOrSlurInsertion() {
		HideInsertConnectionNotification(false);
		DeleteAndDisableTemporaryTieOrSlur();
		sheetActions.StopDrag();
		sheetActions.originalPointerHit.IsValid = false;
	}


	/// <summary>
	/// Shows the cancellation message only when nothing was placed. The persistent insert
	/// notification and the start-note highlight are always cleared.
	/// </summary>
	void HideInsertConnectionNotification(bool placedSomething) {
		if(!placedSomething) {
			NotificationSystem.Notify(Language.Get("msg-cancelled-tie-slur-application"), NotificationType.Info);
		}

		NotificationSystem.HideNotify(PersistentNotificationIDs.InsertTieMode);

		sheetActions.selections.DeselectNoteWithGeneralHighlightWhenAddingConnection();
	}


	/// <summary>
	/// Returns the preview to its pool, then deactivates the unused pool objects.
	/// </summary>
	void DeleteAndDisableTemporaryTieOrSlur() {
		DeleteTemporaryTieOrSlur();
		ScorePools.DisableUnusedTieAndSlurObjects();
	}

	void DeleteTemporaryTieOrSlur() {
		if(temporaryTieOrSlurWhenAddingConnection == null) return;
		// Picks the pool from the first piece's type. AddWithoutDeactivating leaves the pieces
		// active, which is why callers follow this with DisableUnusedTieAndSlurObjects.
		ObjectPool<DecoratorObject> tieOrSlurPool = temporaryTieOrSlurWhenAddingConnection[0].Type == DecoratorType.Tie ? ScorePools.Ties : ScorePools.Slurs;
		for(int i = 0; i < temporaryTieOrSlurWhenAddingConnection.Count; i++) {
			tieOrSlurPool.AddWithoutDeactivating(temporaryTieOrSlurWhenAddingConnection[i]);
		}
		temporaryTieOrSlurWhenAddingConnection = null;
	}

	/// <summary>
	/// Returns the selection mode so the caller switches state.
	/// </summary>
	State StopAddingConnection(bool placedSomething) {
		pressedMenuFigureWhenAddingConnection = false;

		HideInsertConnectionNotification(placedSomething);
		sheetActions.StopDrag();
		return sheetActions.GetCurrentSelectionMode();
	}

	/// <summary>
	/// With doFinishAction true, the method clears earlier changes, places the mark, reports the
	/// result, then reselects the current selection and cursor and reskins the sheet. With false,
	/// the caller must clear changes and run cleanup itself.
	/// </summary>
	void PlaceSlurOrTie(int staffIndexInScore, NoteIndex noteIndex1, NoteIndex noteIndex2, bool isTie, bool doFinishAction = true) {
		if(doFinishAction) sheetActions.scoreObject.Score.ClearChanges();

		if(isTie) {
			sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].PlaceTie(noteIndex1, noteIndex2);
			// Success is judged by whether placement recorded any measure change. No change means
			// the notes already had this mark.
			if(sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Changes.CalculateMeasureChanges().Count > 0) {
				NotificationSystem.Notify(Language.Get("msg-tie-applied"), NotificationType.Info);
			} else {
				NotificationSystem.Notify(Language.Get("msg-notes-already-have-tie"), NotificationType.Error);
			}
		} else {
			sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].PlaceSlur(noteIndex1, noteIndex2);
			if(sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Changes.CalculateMeasureChanges().Count > 0) {
				NotificationSystem.Notify(Language.Get("msg-slur-applied"), NotificationType.Info);
			} else {
				NotificationSystem.Notify(Language.Get("msg-notes-already-have-slur"), NotificationType.Error);
			}
		}

		if(doFinishAction) {
			var whatToReselect = sheetActions.selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
			var cursor = sheetActions.selections.GetCursorNoteIndex();
			SheetStaticMethods.Cleanup(sheetActions.scoreObject, sheetActions.selections, CleanupType.ReloadPitches | CleanupType.ProcessAllTiesAndSlurs, whatToReselect, cursor);
			sheetActions.scoreObject.ReSkinSheet();
		}
	}

	void PlaceSlurOrTieWithQuestion_Normal(Note noteOfConnectionStart, Note noteOfConnectionEnd, int staffIndexInScore, NoteIndex first, NoteIndex second) {
		// Equal pitches on directly consecutive notes get a tie at once. Equal pitches farther
		// apart open a Tie/Slur choice, where the bool picks the type and the other callback only
		// removes the preview. Different pitches always get a slur.
		if(noteOfConnectionEnd.Pitch.Equals(noteOfConnectionStart.Pitch)) { // ask tie or slur if same pitch
			if(sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].AreNotesConsecutiveInOrder(first, second)) { // if notes are just apart through time, just place tie
				PlaceSlurOrTie(staffIndexInScore, first, second, true);
				DeleteAndDisableTemporaryTieOrSlur();
			} else {
				ChoiceDialog.Create(Language.Get("question-tie-or-slur"), Language.Get("tie-short"), Language.Get("slur-short"),
				(bool hasChosenTie) => {
					PlaceSlurOrTie(staffIndexInScore, first, second, hasChosenTie);
					DeleteAndDisableTemporaryTieOrSlur();
				},
				() => { // no
					DeleteAndDisableTemporaryTieOrSlur();
				});
			}
		} else { // else always slur
			PlaceSlurOrTie(staffIndexInScore, first, second, false);
			DeleteAndDisableTemporaryTieOrSlur();
		}
	}

	void PlaceSlurOrTieWithQuestion_Rhythmic(Note noteOfConnectionStart, Note noteOfConnectionEnd, int staffIndexInScore, NoteIndex first, NoteIndex second) {
		// On a rhythmic sheet the connection is always a tie. The notes between must all carry the
		// start pitch and be neither rests nor chords.
		Pitch removeThisPitchAfterAndPlaceTie = noteOfConnectionStart.Pitch;

		bool allIsNotRest = true;
		// Called without includeLastNote; any rest, chord or other pitch stops the scan.
		foreach(var i in sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].IterateNotesBetween(first, second)) {
			Note n = sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[i.MeasureIndex].Notes[i.NoteIndexInMeasure];
			if(n.IsRest || n.IsChord || !removeThisPitchAfterAndPlaceTie.Equals(n.Pitch)) {
				allIsNotRest = false;
				break;
			}
		}

		if(allIsNotRest) {
			PlaceSlurOrTie(staffIndexInScore, first, second, true);
			DeleteAndDisableTemporaryTieOrSlur();
		} else {
			// If confirmed, every note in the range, including the last, gets its clef's
			// middle-note pitch, loses rest and chord status, and gets a measure change, before a
			// tie is placed.
			ConfirmationDialog.Create(Language.Get("question-rhythmic-tie-changes-pitch") + " " + Language.Get("question-continue"),
			() => {
				sheetActions.scoreObject.Score.ClearChanges();

				foreach(var i in sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].IterateNotesBetween(first, second, includeLastNote: true)) {
					Measure measure = sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[i.MeasureIndex];
					Note n1 = measure[i.NoteIndexInMeasure];
					n1.Pitch = new Pitch(measure.Clef.OctaveOfMiddleNote(), measure.Clef.ClefType.ToneOfMiddleNote(), 0);
					if(n1.IsRest) n1.IsRest = false;
					if(n1.IsChord) n1.ChordNotes = null;
					sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Changes.AddMeasureChange(i.MeasureIndex, MeasureChangeType.Change); // order of changes should be from last note to first
				}
				// The notes are no longer chords, so the tie endpoints drop their chord member.
				first.IndexInChord = second.IndexInChord = -1;
				// doFinishAction is false because the changes were cleared above and the fuller
				// Reload cleanup follows.
				PlaceSlurOrTie(staffIndexInScore, first, second, true, false);

				var cursor = sheetActions.selections.GetCursorNoteIndex();
				var whatToReselect = sheetActions.selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
				SheetStaticMethods.Cleanup(sheetActions.scoreObject, sheetActions.selections, CleanupType.Reselect | CleanupType.Reload | CleanupType.ProcessAllTiesAndSlurs, whatToReselect, cursor);

				// The preview is removed whichever way the dialog ends.
				DeleteAndDisableTemporaryTieOrSlur();
			},
			() => {
				DeleteAndDisableTemporaryTieOrSlur();
			});
		}
	}

}
