/*
 * Keeps a dialog's width matched to the screen aspect ratio at start and on every screen size
 * change while enabled.
 */
using UnityEngine;

public class ChoiceDialogResizer : MonoBehaviour
{
    [SerializeField] private RectTransform dialogTransform;

    private void Awake()
    {
        float aspectRatio = (float)Screen.width / Screen.height;
        ResizeDialog(aspectRatio);
    }

    private void OnEnable()
    {
        ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
    }

    private void OnDisable()
    {
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
    }

    private void ResizeDialog(float aspectRatio)
    {
        // resize dialog based on aspect ratio
        float width = Mathf.Lerp(480.0f, 600.0f, Mathf.InverseLerp(1.0f, 16f / 9f, aspectRatio));
        // InverseLerp clamps to 0..1, so aspect 1.0 or narrower gives 480, 16:9 or wider gives
        // 600, and 4:3 gives about 531.
        dialogTransform.sizeDelta = new Vector2(Mathf.Clamp(width, 480.0f, 600.0f), dialogTransform.sizeDelta.y);
    }

    private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev)
    {
        ResizeDialog(ev.AspectRatio);
    }
}
