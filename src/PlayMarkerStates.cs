/*
 * Moves a playback start or end marker by dragging. Past the drag threshold a drag copy of the
 * marker is made. Each frame the copy snaps to the hovered note of a measure or follows the
 * pointer freely. On release the player's start or end index is updated, or playback restarts when
 * the current position lies outside the new range. The copy is destroyed however the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayMarkerStates : StateController
{
	/// <summary>
	/// Created lazily in StartDrag and destroyed in CleanupOnEndDrag. Unity's null check treats a
	/// destroyed object as null, so each drag gets a new copy.
	/// </summary>
	private PlayingMarker playingMarker_Drag; // used for dragging

	public PlayMarkerStates(SheetActions sheetActions) : base(sheetActions)
	{
	}

	public SheetActionsUtils.State ProcessInput_PressingSheetPlayMarker(SheetActionsUtils.State thisState)
	{
		if (PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved)
		{
			Vector3 currentPos = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();
			if ((currentPos - sheetActions.originalPointerHit.WorldPosition).sqrMagnitude >= sheetActions.moveDistToDrag)
			{
				return StartDrag();
			}
		}

		return SheetActionsUtils.State.None;
	}

	private SheetActionsUtils.State StartDrag()
	{
		PlayingMarker playingMarker = (PlayingMarker)sheetActions.originalPointerHit.ClickableSheetElement;
		if (playingMarker_Drag == null)
		{
			playingMarker_Drag = playingMarker.CreateDragObject();
		}
		PointerInput.SetCancelLongPress();
		sheetActions.softHighlightController.DeactivateSoftHighlight();
		sheetActions.figureLibraryActions.DeactivateFigureToInsert();

		sheetActions.dragOffset = playingMarker.transform.position - sheetActions.originalPointerHit.WorldPosition;
		sheetActions.DraggingPreviewSetEnabled(true);
		sheetActions.doProcessStateAgain = true;
		return SheetActionsUtils.State.DraggingPlayMarker;
	}

	/// <summary>
	/// Ended applies the new marker position, while None only cleans up and leaves playback
	/// unchanged.
	/// </summary>
	public SheetActionsUtils.State ProcessState_DraggingPlayMarker(SheetActionsUtils.State thisState)
	{
		Drag(thisState);

		if (PointerInput.Phase == PointerPhase.Ended)
		{
			return EndDrag();
		}
		else if (PointerInput.Phase == PointerPhase.None)
		{
			return CleanupOnEndDrag();
		}

		return SheetActionsUtils.State.None;
	}

	private void Drag(SheetActionsUtils.State thisState)
	{
		Vector3 pointerPosition = sheetActions.pointerHitCalculator.CalculatePointerPositionInWorld();
		Vector3 position = pointerPosition + sheetActions.dragOffset;
		SheetActionsUtils.PointerHitData hit = sheetActions.pointerHitCalculator.CalculatePointerHit(thisState, position, sheetActions.tempPointerHit);
		SheetActionsUtils.MeasureHoverData hoverData = null;
		// Snapping happens only over a measure and not over UI. Otherwise the copy follows the
		// offset pointer position.
		if (hit.MeasureObj != null && !hit.IsOverUI)
		{
			PlayingMarker originalPlayingMarker = (PlayingMarker)sheetActions.originalPointerHit.ClickableSheetElement;
			// The note at the marker's original index is passed to the hover calculation as the
			// dragged note.
			NoteObject noteObject = sheetActions.scoreObject[originalPlayingMarker.NoteIndex];
			hoverData = hit.MeasureObj.CalculateHoverData_Note(hit.WorldPosition, sheetActions.scoreObject.SheetConfig, noteObject,
				false, sheetActions.tempHoverData);
			GlobalNoteIndex noteIndex = new GlobalNoteIndex(hit.MeasureObj.StaffIndexInScore, hit.MeasureObj.MeasureIndex,
				hoverData.NoteIndexInMeasure);
			playingMarker_Drag.SetPosition(noteIndex, sheetActions.scoreObject);
		}
		else
		{
			playingMarker_Drag.transform.position = position;
		}
		sheetActions.DraggingPreviewSetPosition(playingMarker_Drag.transform.position, hit.WorldPosition);
	}

	private SheetActionsUtils.State EndDrag()
	{
		// Only note-index structs are compared, without staff. A start marker moved past the end
		// index, or an end marker moved before the start index, changes nothing.
		if (playingMarker_Drag.IsStart)
		{
			GlobalNoteIndex currentEndNoteIndex = sheetActions.sheetPlayer.EndNoteIndex;
			NoteIndex compareIndex = currentEndNoteIndex.NoteIndexStruct;
			if (!compareIndex.ComesBefore(playingMarker_Drag.NoteIndex.NoteIndexStruct))
			{
				// Is the player currently playing the area within bounds
				compareIndex = sheetActions.sheetPlayer.GetCurrentNoteIndex(playingMarker_Drag.NoteIndex.StaffIndexInScore);
				// If playback is already before the new start, playback restarts from the new
				// start. Otherwise only the start index changes.
				if (compareIndex.ComesBefore(playingMarker_Drag.NoteIndex.NoteIndexStruct))
				{
					RestartPlayOnMarkerDrag(playingMarker_Drag.NoteIndex, sheetActions.sheetPlayer.EndNoteIndex);
				}
				else
				{
					sheetActions.sheetPlayer.ChangePlayingStartIndex(playingMarker_Drag.NoteIndex);
				}
			}
		}
		else
		{
			NoteIndex compareIndex = playingMarker_Drag.NoteIndex.NoteIndexStruct;
			GlobalNoteIndex currentStartIndex = sheetActions.sheetPlayer.StartNoteIndex;
			if (!compareIndex.ComesBefore(currentStartIndex.NoteIndexStruct))
			{
				compareIndex = playingMarker_Drag.NoteIndex.NoteIndexStruct;
				// If the new end comes before the current playing note, playback restarts with the
				// new end. Otherwise only the end index changes.
				if (compareIndex.ComesBefore(sheetActions.sheetPlayer.GetCurrentNoteIndex(playingMarker_Drag.NoteIndex.StaffIndexInScore)))
				{
					RestartPlayOnMarkerDrag(sheetActions.sheetPlayer.StartNoteIndex, playingMarker_Drag.NoteIndex);
				}
				else
				{
					sheetActions.sheetPlayer.ChangePlayingEndIndex(playingMarker_Drag.NoteIndex);
				}
			}
		}
		return CleanupOnEndDrag();
	}

	private SheetActionsUtils.State CleanupOnEndDrag()
	{
		Object.Destroy(playingMarker_Drag.gameObject);
		sheetActions.DraggingPreviewSetEnabled(false);

		return sheetActions.GetCurrentSelectionMode();
	}

	/// <summary>
	/// Restarts playback between two notes and keeps a paused state. Paused means neither playing
	/// nor stopped, and in that case the player is paused again after restarting.
	/// </summary>
	private void RestartPlayOnMarkerDrag(GlobalNoteIndex startNote, GlobalNoteIndex endNote)
	{
		// Restart playback
		bool isSheetPausedFromAudioStart = !sheetActions.sheetPlayer.IsPlaying() && !sheetActions.sheetPlayer.IsStopped();
		Score score = sheetActions.scoreObject.Score;
		float startTime = score.AllStaves[startNote.StaffIndexInScore].Measures[startNote.MeasureIndex].CalculateTimeOfNoteAt(startNote.NoteIndexInMeasure);
		Measure endMeasure = score.AllStaves[endNote.StaffIndexInScore].Measures[endNote.MeasureIndex];
		float endTimeNote = endMeasure.CalculateTimeOfNoteAt(endNote.NoteIndexInMeasure);
		// The end time adds the end note's length to its start time, so the end note plays in
		// full.
		float endTime = endTimeNote + endMeasure.Notes[endNote.NoteIndexInMeasure].Length.Value;
		sheetActions.sheetPlayer.Stop();
		sheetActions.sheetPlayer.Play(startNote.MeasureIndex, startTime, endNote.MeasureIndex, endTime);

		if (isSheetPausedFromAudioStart)
		{
			sheetActions.sheetPlayer.Pause();
		}
	}
}
