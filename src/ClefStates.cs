/*
 * On release, opens a clef dialog for the hit measure. The dialog's callback changes the clef of
 * that measure on the hit staff.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClefStates : PressStateController
{
    public ClefStates(SheetActions sheetActions) : base(sheetActions) { }

    protected override void PointerUp(SheetActionsUtils.State thisState)
    {
        int measureIndex = sheetActions.originalPointerHit.MeasureObj.MeasureIndex, staffIndex = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
        // The variable starts as null so the lambda can capture clefDialog, which is then assigned
        // the dialog returned by Create.
        ClefDialog clefDialog = null;
        clefDialog = ClefDialog.Create(() =>
        {
            var changedMeasurIndexes = new List<int> { measureIndex };
            SheetStaticMethods.ChangeClef(changedMeasurIndexes, clefDialog, sheetActions.selections, sheetActions.scoreObject, staffIndex);
        }, 
        sheetActions.originalPointerHit.MeasureObj.Measure);
    }
}
