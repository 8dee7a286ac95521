/*
 * Keeps a single highlight sprite, created in Start, and moves it onto whichever sheet element is
 * hovered. ProcessSoftHighlight hides it for a null element and places it again when the element
 * differs or the sprite is hidden. SoftHighlightIsActive reports the sprite renderer's enabled
 * flag, and elementWithHighlight tracks the element that holds the highlight. Start must run
 * before the other methods, since they all use softHighlight.
 */
using Functional;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SoftHighlightController : MonoBehaviour
{
	[SerializeField] private ScoreObject scoreObject;
	private ClickableSheetElement elementWithHighlight;
	private SoftHighlightObject softHighlight;

	private void Start()
	{
		// Instance
		softHighlight = Instantiate(ScorePrefabs.SoftHighlight).GetComponent<SoftHighlightObject>();
	}

	public void GetUserActionsStateAsString(StringBuilder sb)
	{
		string objName = GetType().Name;
		sb.AppendLine($"{objName}.{nameof(elementWithHighlight)}: {elementWithHighlight}");
		sb.AppendLine($"--- {nameof(elementWithHighlight.GetPointerHitType)}: {elementWithHighlight?.GetPointerHitType()}");
		sb.AppendLine($"{objName}.{nameof(softHighlight)}: {softHighlight}");
	}

	public bool SoftHighlightIsActive()
	{
		return softHighlight.SpriteRenderer.enabled;
	}

	public void DeactivateSoftHighlight()
	{
		// Detaching from the element keeps the highlight from moving, or being destroyed, along
		// with that element.
		softHighlight.transform.SetParent(null, false);
		softHighlight.SpriteRenderer.enabled = false;
		elementWithHighlight = null;
	}

	public void ProcessSoftHighlight(ClickableSheetElement clickableSheetElement)
	{
		if (clickableSheetElement is null)
		{
			if (softHighlight.SpriteRenderer.enabled)
				DeactivateSoftHighlight();
		}
		else
		{
			// If it is the same element and the highlight is already visible, there is nothing to
			// do.
			if (clickableSheetElement != elementWithHighlight || !softHighlight.SpriteRenderer.enabled)
				PlaceSoftHighlight(clickableSheetElement);
		}
	}

	private void PlaceSoftHighlight(ClickableSheetElement clickableElement)
	{
		Transform t = softHighlight.transform;

		softHighlight.SpriteRenderer.sprite = softHighlight.RoundOutline;
		// The first placement switches a Simple sprite to Sliced and resets its rotation; later
		// calls find it Sliced and skip this step.
		if (softHighlight.SpriteRenderer.drawMode == SpriteDrawMode.Simple)
		{
			softHighlight.SpriteRenderer.drawMode = SpriteDrawMode.Sliced;
			t.localRotation = Quaternion.identity;
		}

		// Measures get their own colour, and every other element gets the note colour.
		softHighlight.SpriteRenderer.color = clickableElement is MeasureObject ? softHighlight.measureSoftHighlightColor : softHighlight.noteSoftHighlightColor;

		softHighlight.SpriteRenderer.enabled = true;
		t.SetParent(clickableElement.transform, false);
		t.localPosition = new Vector3(0, 0, 3);
		t.localScale = Vector3.one;
		// The element gets the final say on the highlight's setup, after the standard parent,
		// position and scale above.
		clickableElement.SetUpSoftHighlight(softHighlight, scoreObject.SheetConfig);
		elementWithHighlight = clickableElement;
	}
}
