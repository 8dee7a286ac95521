/*
 * Draws a bracket from three sprite lines: a horizontal main line with optional vertical end lines
 * hanging below it. Setup parents the bracket and switches the end lines on or off, and Position
 * then sizes and places only the lines that are active. Because of that, Setup must run before
 * Position.
 */
using UnityEngine;

public class BracketObject : MonoBehaviour
{
    [SerializeField] private SpriteRenderer leftLine = null;
    [SerializeField] private SpriteRenderer mainLine = null;
    [SerializeField] private SpriteRenderer rightLine = null;

    /// <summary>
    /// Reads the active state that Setup gave the left line, so the value follows the last Setup
    /// call.
    /// </summary>
    public bool HasLeft => leftLine.gameObject.activeSelf;
    public bool HasRight => rightLine.gameObject.activeSelf;
    
    public bool LeftLineTransform => leftLine.transform != null;
    public bool MainLineTransform => mainLine.transform != null;
    public bool RightLineTransform => rightLine.transform != null;

    public void Setup(Transform parent, bool hasLeft = true, bool hasRight = true)
    {
        transform.SetParent(parent, false);
        leftLine.gameObject.SetActive(hasLeft);
        rightLine.gameObject.SetActive(hasRight);
    }

    /// <summary>
    /// Each line is placed by scaling its transform to the wanted width and height, so the sprites
    /// are assumed to be one unit in size.
    /// </summary>
    public void Position(Vector3 localPosition, float bracketWidth, float bracketHeight, float lineThickness,
        float zRotation = 0f)
    {
        PositionLine(mainLine.transform, bracketWidth, lineThickness, 0f, 0f);
        // The end lines sit at the bracket's edges, inset by half a thickness, and are lowered by
        // half their height so they hang from the main line. For example, width 10, thickness 1
        // and height 4 put the left line at (-4.5, -2).
        if (leftLine.gameObject.activeSelf)
            PositionLine(leftLine.transform, lineThickness, bracketHeight, -bracketWidth / 2 + lineThickness / 2,
                -(bracketHeight) / 2);
        if (rightLine.gameObject.activeSelf)
            PositionLine(rightLine.transform, lineThickness, bracketHeight, bracketWidth / 2 - lineThickness / 2,
                -(bracketHeight) / 2);

        this.transform.localPosition = localPosition;
        this.transform.localRotation = Quaternion.Euler(0f, 0f, zRotation);
    }

    public void SetColor(Color color)
    {
        // Only the main line's color is compared; this is enough because all three lines are
        // always given the same color together.
        if (mainLine.color != color)
        {
            leftLine.color = rightLine.color = mainLine.color = color;
        }
    }

    private static void PositionLine(Transform t, float lineWidth, float lineHeight, float x, float y)
    {
        t.localScale = new Vector3(lineWidth, lineHeight, 1f);
        t.localPosition = new Vector3(x, y, 0f);
    }
}
