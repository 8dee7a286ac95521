using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using SheetActionsUtils;

/// <summary>
/// Finds the sheet element under a world position and fills a PointerHitData with it: the element,
/// its hit type, and the measure, note and part it belongs to.
/// </summary>
public class PointerHitCalculator : MonoBehaviour
{
	[SerializeField] public Camera sheetCamera;
	/// <summary>
	/// The camera of the canvas that holds the menus and the figure library.
	/// </summary>
	[SerializeField] public Camera uiCamera;

	private readonly List<RaycastResult> uiHits = new List<RaycastResult>();

	/// <summary>
	/// A null position means the pointer's own. IsOverUI tells whether UI is under the pointer; a
	/// figure of the library under it is the hit (MenuFigure), before any sheet element.
	/// </summary>
	public PointerHitData CalculatePointerHit(State state, Vector3? worldPosition, PointerHitData pointerHit)
	{
		pointerHit.Clear();
		pointerHit.WorldPosition = worldPosition ?? CalculatePointerPositionInWorld();
		pointerHit.IsValid = true;
		pointerHit.IsOverUI = PointerInput.IsPointerOverUI();

		if (pointerHit.IsOverUI)
		{
			GameObject hoveredUIObject = CalculateHoveredUIObject();
			DraggableMenuFigure menuFigure = hoveredUIObject != null ? hoveredUIObject.GetComponentInParent<DraggableMenuFigure>() : null;
			if (menuFigure != null)
			{
				pointerHit.PointerHitType = PointerHitType.MenuFigure;
				pointerHit.DraggableMenuFigure = menuFigure;
				return pointerHit;
			}
		}

		ClickableSheetElement element = FindElementAt(pointerHit.WorldPosition);
		if (element == null)
			return pointerHit;

		pointerHit.ClickableSheetElement = element;
		pointerHit.PointerHitType = element.GetPointerHitType();
		// Elements hang under their note and measure: a beam under the note that holds it, an
		// accidental under its note, a note under its measure.
		pointerHit.MeasureObj = element.GetComponentInParent<MeasureObject>();
		pointerHit.NoteObj = element.GetComponentInParent<NoteObject>();
		pointerHit.PartObj = element.GetComponentInParent<PartObject>();
		pointerHit.DraggableMenuFigure = element.GetComponentInParent<DraggableMenuFigure>();
		return pointerHit;
	}

	public Vector3 CalculatePointerPositionInWorld()
	{
		Vector3 position = sheetCamera.ScreenToWorldPoint(PointerInput.GetPointerPosition());
		position.z = 0;
		return position;
	}

	/// <summary>
	/// The pointer in the world of the UI canvas (where the context menu opens).
	/// </summary>
	public Vector3 CalculatePointerPositionInUIWorld()
	{
		Vector3 position = uiCamera.ScreenToWorldPoint(PointerInput.GetPointerPosition());
		position.z = 0;
		return position;
	}

	/// <summary>
	/// The topmost UI object under the pointer, or null.
	/// </summary>
	public GameObject CalculateHoveredUIObject()
	{
		uiHits.Clear();
		EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = PointerInput.GetPointerPosition() }, uiHits);
		return uiHits.Count > 0 ? uiHits[0].gameObject : null;
	}

	/// <summary>
	/// The sheet world point shown at the same spot of the screen as a point of the UI world.
	/// </summary>
	public Vector3 UIToWorldPosition(Vector3 uiWorldPosition)
	{
		Vector3 position = sheetCamera.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(uiWorldPosition));
		position.z = 0;
		return position;
	}

	public Vector3 WorldToScreenPosition(Vector3 worldPosition)
	{
		return sheetCamera.WorldToScreenPoint(worldPosition);
	}

	/// <summary>
	/// Of the colliders over the point, the one nearest the camera (lowest z) wins, as with 2D
	/// physics; on equal z an element wins over the measure it lies in, and of two elements the one
	/// whose collider's centre is nearest the point (a chord's note colliders overlap).
	/// </summary>
	private static ClickableSheetElement FindElementAt(Vector3 worldPosition)
	{
		ClickableSheetElement best = null;
		float bestZ = float.PositiveInfinity;
		float bestDistance = float.PositiveInfinity;
		foreach (Collider2D collider in Physics2D.OverlapPointAll(worldPosition))
		{
			// A measure's collider sits on its highlight child, so the element is looked up from
			// the collider upwards.
			ClickableSheetElement element = collider.GetComponentInParent<ClickableSheetElement>();
			if (element == null)
				continue;
			float z = collider.transform.position.z;
			float distance = Vector2.Distance(collider.bounds.center, worldPosition);
			if (z < bestZ || (z == bestZ && !(element is MeasureObject) && (best is MeasureObject || distance < bestDistance)))
			{
				best = element;
				bestZ = z;
				bestDistance = distance;
			}
		}
		return best;
	}
}
