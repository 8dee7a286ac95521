using UnityEngine;

/// <summary>
/// Keeps the sheet camera's view on the sheet: the view may not pass the sheet's left or top edge,
/// nor its right or bottom edge while the sheet is larger than the view. A sheet narrower or
/// shorter than the view stays at the view's left or top.
/// </summary>
public class CameraBoundsManager : MonoBehaviour
{
	[SerializeField] private Camera sheetCamera;
	[SerializeField] private ScoreObject scoreObject;

	/// <summary>
	/// The move that brings a camera centred at position back inside the sheet's bounds (zero when
	/// it is inside). The margins let the view go that far past the sheet's edges, in world units.
	/// </summary>
	public Vector2 CalculateOffsetToStayInBounds(Vector3 position, float horizontalMargin, float verticalMargin)
	{
		Rect sheetBounds = scoreObject.GetSheetBounds();
		Vector2 viewHalfSize = sheetCamera.GetViewHalfSizeInPixels();

		float minX = sheetBounds.xMin + viewHalfSize.x - horizontalMargin;
		float maxX = Mathf.Max(minX, sheetBounds.xMax - viewHalfSize.x + horizontalMargin);
		float maxY = sheetBounds.yMax - viewHalfSize.y + verticalMargin;
		float minY = Mathf.Min(maxY, sheetBounds.yMin + viewHalfSize.y - verticalMargin);

		return new Vector2(Mathf.Clamp(position.x, minX, maxX) - position.x,
			Mathf.Clamp(position.y, minY, maxY) - position.y);
	}
}
