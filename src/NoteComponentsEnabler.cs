/*
 * Forwards this renderer's visibility changes to the NoteObject on or above its parent, looked up
 * once in Start.
 */
using UnityEngine;

public class NoteComponentsEnabler : MonoBehaviour {
    private NoteObject parentNoteObj;

    private void Start() {
        parentNoteObj = transform.parent.GetComponentInParent<NoteObject>();
    }

    private void OnBecameVisible() {
        parentNoteObj.ActOnBecameVisible();
    }

    private void OnBecameInvisible() {
        parentNoteObj.ActOnBecameInvisible();
    }
}
