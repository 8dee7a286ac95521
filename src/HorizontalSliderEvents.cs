/*
 * Resizes and repositions a viewport and its background together, applying one configured size and
 * anchored position while this component is enabled and the other while it is disabled.
 */
using UnityEngine;

public class HorizontalSliderEvents : MonoBehaviour
{
    [Header("Size")]
    [SerializeField] private Vector2 enabledSize;
    [SerializeField] private Vector2 disabledSize;

    [Header("Position")]
    [SerializeField] private Vector2 enabledPosition;
    [SerializeField] private Vector2 disabledPosition;

    [Header("References")]
    [SerializeField] private RectTransform viewport;
    [SerializeField] private RectTransform background;

    private void OnEnable()
    {
        // The viewport and background always receive identical values, so their rects stay aligned
        // in both states.
        viewport.sizeDelta = enabledSize;
        background.sizeDelta = enabledSize;

        viewport.anchoredPosition = enabledPosition;
        background.anchoredPosition = enabledPosition;
    }

    private void OnDisable()
    {
        viewport.sizeDelta = disabledSize;
        background.sizeDelta = disabledSize;

        viewport.anchoredPosition = disabledPosition;
        background.anchoredPosition = disabledPosition;
    }
}
