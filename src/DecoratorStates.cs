/*
 * Handles presses on a decorator. A release selects, toggles or deletes it depending on the mode
 * state. Any pointer movement only goes to sheetActions.InvalidatePointerHitOnMovedTooMuch, so
 * decorators are never dragged here. ProcessInput_PressingSheetDecorator returns None in every
 * case.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class DecoratorStates : StateController
{
    public DecoratorStates(SheetActions sheetActions) : base(sheetActions) { }

    // DECORATOR
    public SheetActionsUtils.State ProcessInput_PressingSheetDecorator(SheetActionsUtils.State thisState)
    {
        if (PointerInput.Phase == PointerPhase.Ended)
        {
            PointerUp(thisState);
        }
        else if (PointerInput.Phase == PointerPhase.Began || PointerInput.Phase == PointerPhase.Moved)
        {
            StartDrag();
        }

        return SheetActionsUtils.State.None;
    }

    private void PointerUp(SheetActionsUtils.State thisState)
    {
        bool isMultiModifierActive = thisState == SheetActionsUtils.State.SelectMore || thisState == SheetActionsUtils.State.SelectRange || thisState == SheetActionsUtils.State.SelectMoreRange;
        DecoratorObject decoratorObject = (DecoratorObject)sheetActions.originalPointerHit.ClickableSheetElement;
        int staffIndexInScore = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;

        // The add and range modifiers are ignored for a decorator when this staff already has
        // measures selected.
        if (sheetActions.selections.Selections.AllStavesSelections[staffIndexInScore].AreAnyMeasuresSelected() && isMultiModifierActive)
            return;

        switch (thisState)
        {
            case SheetActionsUtils.State.Select:
            case SheetActionsUtils.State.SelectMore:
            case SheetActionsUtils.State.SelectRange:
                // Only plain Select clears the other decorators first, and only when the press was
                // not over UI; the add and range states toggle this decorator within the existing
                // set.
                if (thisState == SheetActionsUtils.State.Select && !sheetActions.originalPointerHit.IsOverUI)
                    sheetActions.selections.DeselectAllDecorators();
                if (sheetActions.selections.IsDecoratorSelected(decoratorObject))
                    sheetActions.selections.DeselectDecorator(decoratorObject);
                else
                    sheetActions.selections.SelectDecorator(decoratorObject);
                // Notes are deselected in all three selecting states, so this path never leaves
                // notes and a decorator selected together.
                sheetActions.selections.DeselectAllNotes();
                break;
            case SheetActionsUtils.State.Delete:
                // Deletes only the pressed decorator, passed as a one-item list.
                SheetStaticMethods.DeleteDecorators(new List<DecoratorObject> { decoratorObject }, sheetActions.scoreObject, sheetActions.selections);
                break;
        }
    }

    private void StartDrag()
    {
        sheetActions.InvalidatePointerHitOnMovedTooMuch();
    }
}
