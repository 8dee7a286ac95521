/*
 * Shared press handling: a release calls the subclass's PointerUp, while began or moved phases let
 * SheetActions invalidate the hit once the pointer moves too far. ExecutePress itself always
 * returns None.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class PressStateController : StateController
{
	public PressStateController(SheetActions sheetActions) : base(sheetActions)
	{
	}

	public virtual SheetActionsUtils.State ExecutePress(SheetActionsUtils.State thisState)
	{
		if (PointerInput.Phase == PointerPhase.Ended)
		{
			PointerUp(thisState);
		}
		else if (PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved)
		{
			sheetActions.InvalidatePointerHitOnMovedTooMuch();
		}
		return SheetActionsUtils.State.None;
	}

	protected abstract void PointerUp(SheetActionsUtils.State thisState);
}
