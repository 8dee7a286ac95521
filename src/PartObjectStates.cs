/*
 * A release on a part label opens a rename dialog prefilled with the part's name and abbreviation.
 * The callback trims both inputs and renames only when one of them changed, then updates systems
 * from the change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PartObjectStates : PressStateController
{
	public PartObjectStates(SheetActions sheetActions) : base(sheetActions)
	{
	}

	protected override void PointerUp(SheetActionsUtils.State thisState)
	{
		Score score = sheetActions.scoreObject.Score;
		PartObject partObj = sheetActions.originalPointerHit.PartObj;
		// Declared before Create so the callback can read the dialog instance that Create returns.
		PartNameDialog dialog = null;
		dialog = PartNameDialog.Create(partObj.Part.Name, partObj.Part.AbbreviatedName, () =>
		{
			string newName = dialog.PartName.Trim();
			string newLetter = dialog.PartAbbreviatedName.Trim();
			if (partObj.Part.Name != newName || partObj.Part.AbbreviatedName != newLetter)
			{
				int partIndex = score.Parts.IndexOf(partObj.Part);
				var renameChange = score.RenamePart(partIndex, newName, newLetter);
				sheetActions.UpdateSystemsBasedOnPartOrStaffChanges(new List<PartOrStaffChange> { renameChange });
			}
		});
	}
}
