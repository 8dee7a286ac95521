/*
 * On pointer release over a measure, opens a time-signature dialog prefilled with that measure's
 * signature. On confirm, it applies the new signature to that measure and to each following
 * measure on the staff with the same old signature.
 */
using SheetActionsUtils;
using System.Collections.Generic;

public class TimeSignatureStates : PressStateController {
	public TimeSignatureStates(SheetActions sheetActions) : base(sheetActions) { }

	protected override void PointerUp(State thisState) {
		int measureIndexToChange = sheetActions.originalPointerHit.MeasureObj.MeasureIndex;
		int staffIndexInScore = sheetActions.originalPointerHit.MeasureObj.StaffIndexInScore;
		TimeSignature currentTimeSignature = sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndexToChange].TimeSignature;

		// Declared first so the callback can reach the dialog it is passed to.
		TimeSignatureDialog timeSignatureDialog = null;
		timeSignatureDialog = TimeSignatureDialog.Create(() => {
			Score score = sheetActions.scoreObject.Score;

			List<int> measureIndexesToChange = new List<int>();
			for(int measureIndex = measureIndexToChange, nOfMeasures = score.AllStaves[staffIndexInScore].Measures.Count; measureIndex < nOfMeasures; measureIndex++) {
				// Example: measures 4–9 are in 3/4 and measure 10 in 6/8. Pressing measure 5
				// changes measures 5–9.
				if(!score.AllStaves[staffIndexInScore].Measures[measureIndex].TimeSignature.Equals(currentTimeSignature)) break;
				measureIndexesToChange.Add(measureIndex);
			}

			SheetStaticMethods.ChangeTimeSignature(measureIndexesToChange, timeSignatureDialog, sheetActions.selections, sheetActions.scoreObject);
		}, currentTimeSignature.NBeats, currentTimeSignature.Beat);
	}
}
