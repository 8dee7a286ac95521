/*
 * Expresses a RectTransform's rectangle in another transform's local space by transforming its
 * minimum and maximum corners through a combined matrix.
 */
using System.Linq;
using UnityEngine;

public static class RectExtensions
{
    /// <summary>
    /// Matrices apply right to left, so a point goes from local space to world space first and then
    /// into the target's local space.
    /// </summary>
    public static Matrix4x4 TransformTo(this Transform from, Transform to) => to.worldToLocalMatrix * from.localToWorldMatrix;

    public static Rect RectRelativeTo(this RectTransform transform, Transform to)
    {
        Matrix4x4 matrix = TransformTo( transform, to );
        Rect rect = transform.rect;

        // The corners are cast to Vector3 with z set to 0, which places them on the rect's own
        // plane before the point transform.
        var min = (Vector3) new Vector2( rect.xMin, rect.yMin );
        var max = (Vector3) new Vector2( rect.xMax, rect.yMax );

        min = matrix.MultiplyPoint( min );
        max = matrix.MultiplyPoint( max );

        rect.xMin = min.x;
        rect.yMin = min.y;
        rect.xMax = max.x;
        rect.yMax = max.y;

        return rect;
    }
}
