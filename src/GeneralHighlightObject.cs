/*
 * Shows a highlight by copying sprites from a note or a decorator onto its own four renderers.
 * Awake caches those renderers from the assigned transforms, so the setup methods and
 * DisableAllObjects need Awake to have run first. Each setup call first turns off all four
 * renderers and then turns on and fills only the parts it needs, so moving from a note to a rest
 * or a decorator leaves no stale tail showing. InvertFigure mirrors the two tail pieces
 * vertically.
 */
using UnityEngine;

public class GeneralHighlightObject : MonoBehaviour {
	public Transform BodyTransform;
	public Transform TailTransform;
	public Transform TailTopTransform;
	public Transform DecoratorTransform;
	[System.NonSerialized]
	public SpriteRenderer bodyRenderer, tailRenderer, tailTopRenderer, decoratorRenderer;

	private void Awake() {
		bodyRenderer = BodyTransform.GetComponent<SpriteRenderer>();
		tailRenderer = TailTransform.GetComponent<SpriteRenderer>();
		tailTopRenderer = TailTopTransform.GetComponent<SpriteRenderer>();
		decoratorRenderer = DecoratorTransform.GetComponent<SpriteRenderer>();
	}

	public void InvertFigure() {
		// Turn the little tail around in the correct direction
		float y = TailTransform.localPosition.y;
		float x;
		// A tail at or below the origin moves to x .19, and one above it moves to x -1.22. For
		// example, y -5 becomes x .19 and y 5, with its Y scale negated.
		if (y <= 0) {
			x = .19f;
		} else {
			x = -1.22f;
		}
		TailTransform.SetLocalPositionX(x);
		TailTransform.SetLocalPositionY(-TailTransform.localPosition.y);
		TailTransform.SetLocalScaleY(-TailTransform.localScale.y);

		// The tail top reuses the x chosen from the tail's position, so both pieces stay aligned.
		TailTopTransform.SetLocalPositionX(x);
		TailTopTransform.SetLocalPositionY(-TailTopTransform.localPosition.y);
		TailTopTransform.SetLocalScaleY(-TailTopTransform.localScale.y);
	}

	public void SetupHighlightNoteBody(NoteObject noteObj) {
		// We need to ensure all objects are in their place, not just trusting their sprites as they might change!
		DisableAllObjects();
		bodyRenderer.enabled = true;

		bodyRenderer.sprite = noteObj.BodyTransform.GetComponent<SpriteRenderer>().sprite;
	}

	public void SetupHighlightNote(NoteObject noteObj) {
		DisableAllObjects();
		bodyRenderer.enabled = true;
		tailRenderer.enabled = true;
		tailTopRenderer.enabled = true;

		bodyRenderer.sprite = noteObj.BodyTransform.GetComponent<SpriteRenderer>().sprite;
		tailRenderer.sprite = noteObj.TailTransform.GetComponent<SpriteRenderer>().sprite;
		tailTopRenderer.sprite = noteObj.TailTopTransform.GetComponent<SpriteRenderer>().sprite;
	}

	public void SetupHighlightRest(NoteObject noteObj) {
		DisableAllObjects();
		bodyRenderer.enabled = true;

		bodyRenderer.sprite = noteObj.BodyTransform.GetComponent<SpriteRenderer>().sprite;
	}

	public void SetupHighlightDecorator(GameObject other) {
		DisableAllObjects();
		decoratorRenderer.enabled = true;

		decoratorRenderer.sprite = other.GetComponent<SpriteRenderer>().sprite;
	}

	public void DisableAllObjects() {
		bodyRenderer.enabled = false;
		tailRenderer.enabled = false;
		tailTopRenderer.enabled = false;
		decoratorRenderer.enabled = false;
	}
}
