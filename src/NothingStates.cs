/*
 * On a release without movement that is not over UI, a tap on empty sheet clears note and
 * decorator selection in Select or Insert state. In Insert it also stops insertion and returns to
 * selection mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NothingStates : StateController
{
	public NothingStates(SheetActions sheetActions) : base(sheetActions)
	{
	}

	public SheetActionsUtils.State ProcessInput_PressingSheetNothing(SheetActionsUtils.State thisState)
	{
		if (PointerInput.Phase == PointerPhase.Ended && !PointerInput.HasMoved)
		{
			if (thisState == SheetActionsUtils.State.Select || thisState == SheetActionsUtils.State.Insert)
			{
				if (!sheetActions.originalPointerHit.IsOverUI)
				{
					sheetActions.selections.DeselectAllNotes();
					sheetActions.selections.DeselectAllDecorators();
				}
			}
			if (thisState == SheetActionsUtils.State.Insert)
			{
				if (!sheetActions.originalPointerHit.IsOverUI)
				{
					sheetActions.figureLibraryActions.StopInsert();
					// The base state is set back to Select before asking for the current selection
					// mode.
					sheetActions.baseInteractionState = SheetActionsUtils.State.Select;
					return sheetActions.GetCurrentSelectionMode();
				}
			}
		}

		return SheetActionsUtils.State.None;
	}
}
