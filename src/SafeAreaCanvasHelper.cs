/*
 * Fits a RectTransform's anchors to the screen safe area: it applies the current area at Start,
 * then again whenever ScreenManager reports a safe-area or screen-size change, with handlers
 * attached in Awake and removed in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class SafeAreaCanvasHelper : MonoBehaviour
{
    [SerializeField]
    private RectTransform safeAreaTransform;

    private Canvas canvas;
    private void Awake()
    {
        canvas = GetComponent<Canvas>();
        ScreenManager.SafeAreaChanged += OnSafeAreaChange;
        ScreenManager.ScreenSizeChanged += OnScreenSizeChange;
    }

    private void OnDestroy()
    {
        ScreenManager.SafeAreaChanged -= OnSafeAreaChange;
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChange;
    }

    void Start()
    {
        ApplySafeArea(ScreenManager.GetSafeArea());
    }

    private void OnScreenSizeChange(ScreenManager.ScreenSizeChangeEventArgs eventArgs)
    {
        // The size-change arguments go unused, so the current safe area is read again.
        ApplySafeArea(ScreenManager.GetSafeArea());
    }

    private void OnSafeAreaChange(ScreenManager.SafeAreaChangeEventArgs eventArgs)
    {
        ApplySafeArea(eventArgs.SafeArea);
    }

    /// <summary>
    /// Divides the pixel corners by the canvas pixel size to get 0–1 anchors; e.g. min (0,100), max
    /// (1080,2300) on a 1080×2400 canvas gives anchorMin (0,0.042), anchorMax (1,0.958).
    /// </summary>
    private void ApplySafeArea(Rect safeArea)
    {
        Vector2 newAnchorMin = safeArea.min;
        Vector2 newAnchorMax = safeArea.max;

        var pixelRect = canvas.pixelRect;
        newAnchorMin.x /= pixelRect.width;
        newAnchorMin.y /= pixelRect.height;
        newAnchorMax.x /= pixelRect.width;
        newAnchorMax.y /= pixelRect.height;

        safeAreaTransform.anchorMin = newAnchorMin;
        safeAreaTransform.anchorMax = newAnchorMax;
    }
}
