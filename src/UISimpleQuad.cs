/*
 * Draws a solid rectangle in the graphic's color covering its RectTransform, rebuilding a
 * four-corner mesh whenever Unity requests geometry.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer))]
public class UISimpleQuad : MaskableGraphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Corners are measured from the pivot; with pivot 0.5 and width 100, x runs from -50 to
        // 50.
        var x1 = -rectTransform.pivot.x;
        var y1 = -rectTransform.pivot.y;
        var x2 = 1 - rectTransform.pivot.x;
        var y2 = 1 - rectTransform.pivot.y;
        var rr = rectTransform.rect;
        x1 *= rr.width;
        y1 *= rr.height;
        x2 *= rr.width;
        y2 *= rr.height;

        // Clearing first keeps repeated rebuilds from stacking extra quads.
        vh.Clear();
        UIVertex vert = UIVertex.simpleVert;
        vert.color = color;

        vert.position = new Vector2(x1, y1);
        vh.AddVert(vert);

        vert.position = new Vector2(x1, y2);
        vh.AddVert(vert);

        vert.position = new Vector2(x2, y2);
        vh.AddVert(vert);

        vert.position = new Vector2(x2, y1);
        vh.AddVert(vert);

        // Both triangles share corners 0 and 2, the diagonal.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }
}
