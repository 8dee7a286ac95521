/*
 * On release, opens a key signature dialog for the hit measure as read from staff 0. The dialog's
 * callback applies the change to that measure index.
 */
using System.Collections.Generic;

public class KeySignatureStates : PressStateController
{
    public KeySignatureStates(SheetActions sheetActions) : base(sheetActions) { }

    protected override void PointerUp(SheetActionsUtils.State thisState)
    {
        int measureIndex = sheetActions.originalPointerHit.MeasureObj.MeasureIndex;

        // The variable starts as null so the lambda can capture it; it is then assigned the dialog
        // returned by Create.
        KeySignatureDialog keySignatureDialog = null;
        keySignatureDialog = KeySignatureDialog.Create(
            () =>
            {
                var changedMeasurIndexes = new List<int> { measureIndex };
                SheetStaticMethods.ChangeKeySignature(
                    changedMeasurIndexes, keySignatureDialog,
                    sheetActions.selections, sheetActions.scoreObject);
            }, sheetActions.scoreObject.Score.AllStaves[0].Measures[measureIndex]);
    }
}
