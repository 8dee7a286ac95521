/*
 * Base for press controllers that also handle dragging. Subclasses implement ExecuteDrag, which
 * returns the next state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class PressAndDragStateController : PressStateController
{
	public PressAndDragStateController(SheetActions sheetActions) : base(sheetActions)
	{
	}

	public abstract SheetActionsUtils.State ExecuteDrag(SheetActionsUtils.State thisState);
}
