using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    /// <summary>
    /// Scrolls back to where the content starts, its top left corner. With updateCanvasesFirst the
    /// layout is brought up to date first, for content that has just changed.
    /// </summary>
    public static void ForceToDefaultPosition(this ScrollRect scrollRect, bool updateCanvasesFirst)
    {
        if (updateCanvasesFirst)
            Canvas.ForceUpdateCanvases();
        scrollRect.horizontalNormalizedPosition = 0f;
        scrollRect.verticalNormalizedPosition = 1f;
    }
}
