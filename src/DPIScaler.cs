using Cyrolia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjusts the reference resolution on start and whenever the screen size changes, such that
/// it scales with DPI, meaning it looks pretty consistent across any device.
/// </summary>
public class DPIScaler : MonoBehaviour
{
    /// <summary>
    /// A particular scene can set this true such that the UI always scales with the forced
    /// reference height instead of the DPI-based one. This is meant for device emulation
    /// and testing.
    /// </summary>
    [SerializeField]
    bool forceReferenceHeight = false;

    [SerializeField]
    float normalReferenceHeight = 512;

    [SerializeField]
    float forcedReferenceHeight = 512;

    CanvasScaler canvasScaler;

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy so a destroyed scaler is never called
        // again.
        ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
    }

    void OnDestroy()
    {
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
    }
    
    void Start()
    {
        setScalingFromDPI();
    }

    void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev)
    {
        setScalingFromDPI();
    }

    void setScalingFromDPI()
    {
        // Fetched lazily because a size-change event may arrive before Start.
        if (canvasScaler == null)
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }

        float newReferenceHeight;
        if (forceReferenceHeight)
        {
            newReferenceHeight = forcedReferenceHeight;
        } else {
            // Dividing by the multiplier shrinks the reference height as the multiplier grows, so
            // the UI draws larger; e.g. 512 / 2 gives a 256 reference height.
            newReferenceHeight = normalReferenceHeight / ScreenManager.GetUIScaleMultiplier();
        }

        // referenceResolution is a struct, so the copy must be assigned back or the change is
        // lost. Only the height is changed.
        Vector2 referenceResolution = canvasScaler.referenceResolution;
        referenceResolution.y = newReferenceHeight;
        canvasScaler.referenceResolution = referenceResolution;
    }
}
