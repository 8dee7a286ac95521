using UnityEngine;
using UnityEngine.EventSystems;
using Cyrolia;

public class HelpModeHitHandler_HelpDialog : HelpModeHitHandler {

	
	#region Member Variables.
	
	/** Dialog with help content. */
	private HelpDialog helpDialog;
	private HelpController helpController;
	/// <summary>
	/// Non-null while a search is running; HandleHit ignores taps until the routine clears it.
	/// </summary>
	private Coroutine helpRoutine;
	
	#endregion Member Variables.
	
	
	#region Public Methods.

	/** Highlighting is handled by HelpController during search. */
	public override void HandleHit(GameObject hitObject, PointerEventData eventData) {
		
		// Wait until the running search is done.
		if(helpRoutine != null) return;
		
		// A tap on nothing closes an open dialog but keeps it for reuse.
		if(hitObject == null) {
			if(helpDialog != null) {
				helpDialog.Close();
			}
			return;
		}

		// Attempt to find a HelpModeTranslationPath component.
		var hitHelper = GetComponentEverywhere<IHelpModeTranslationPath>(hitObject);
		// An empty or null path counts as no help topic, so the dialog closes instead of
		// searching.
		if(hitHelper != null && !string.IsNullOrEmpty(hitHelper.GetTranslationPath())) {
			helpRoutine = StartCoroutine(HelpRoutine(hitHelper.GetTranslationPath()));
		}
		else if(helpDialog != null) {
			helpDialog.Close();
		}
	}

	/// <summary>
	/// Stops any running search first, so it cannot touch a dialog that is about to be destroyed.
	/// </summary>
	public override void OnHelpModeExit() {
		if(helpDialog != null) {
			if(helpRoutine != null) {
				StopCoroutine(helpRoutine);
				helpRoutine = null;
			}
			// An open dialog is told to destroy itself once its close ends; a hidden one is
			// destroyed at once.
			if(helpDialog.gameObject.activeSelf) {
				helpDialog.DestroyOnEnd = true;
				helpDialog.Close();
			} else {
				helpDialog.Destroy();
			}
		}
		// Cleared so the next hit creates a fresh dialog and controller.
		helpDialog = null;
		helpController = null;
	}

	#endregion Public Methods.
	
	
	#region Helper Methods.
	
	/// <summary>
	/// Returns true only when a new dialog was created, telling the caller to wait for its setup.
	/// </summary>
	private bool SetupHelpDialog() {
		// Open a help dialog if one is not open.
		if(helpDialog == null) {
			helpDialog = HelpDialog.Create();
			// Kept alive on close so later hits can reopen the same dialog.
			helpDialog.DestroyOnEnd = false;
			helpDialog.ClickBlockerSetActive(false);
			helpController = helpDialog.GetComponentInChildren<HelpController>();
			return true;
		} else {
			helpDialog.Open(0);
			return false;
		}
	}
	
	/** 
	 * Finds the component for a specific hit game object. If there is no component there finds the first component in the parent hierarchy.
	 * @param go The game object to find the component on.
	 * @return A component. Null if no component was found.
	 */
	private T GetComponentEverywhere<T>(GameObject go) {
		// Children, the object itself included, come before parents, so the nearest path below the
		// hit wins.
		T comp = go.GetComponentInChildren<T>();
		if(comp == null) {
			comp = go.GetComponentInParent<T>();
		}
		return comp;
	}
	
	/** Searches the help for the translated text, then moves to the matching occurrence. */
	private System.Collections.IEnumerator HelpRoutine(string translationPath) {
		
		// Setup the dialog if needed
		if(SetupHelpDialog()) {
			// We need to wait for the help dialog to initialize itself.
			yield return null;
			yield return null;
		}
		
		// Searches the translated text, not the path, since the help content is localized.
		yield return helpController.SearchFor(Language.Get(translationPath));
		
		// Waits one more frame so the results are in place before moving.
		yield return Yielders.EndOfFrame;
		
		// Only move when the search found something.
		if(helpController.OccurrencesList.Count > 0) {
			helpController.MoveToOccurrence(FindOccurrenceWithLinkID(helpController.OccurrencesList, translationPath));
		}

		// Not reached if the coroutine is stopped; OnHelpModeExit clears the field itself in that
		// case.
		helpRoutine = null;
	}

	/** Find the help occurrence in a list that has a matching link ID. If none matches, return the last one with a link ID, or 0. */
	private static int FindOccurrenceWithLinkID(System.Collections.Generic.IList<HelpOccurrence> occurrencesList, string ID) {
		// With zero or one occurrence this stays 0.
		int index = 0;
		if(occurrencesList.Count > 1) {
			for(int i = 0; i < occurrencesList.Count; i++) {
				var occurrence = occurrencesList[i];
				if(occurrence.LinkID != null) {
					// Remembers the latest occurrence with a link ID, so without an exact match
					// the last linked one is used.
					index = i;
					if(occurrence.LinkID.Equals(ID)) {
						break;
					}
				}
			}
		}
		return index;
	}
	
	#endregion Helper Methods.
}
