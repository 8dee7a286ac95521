/*
 * Shows the privacy policy as an accept dialog whose confirm button stays hidden until the toggle
 * is switched on. It sizes its wrapper width from the screen aspect ratio on wake and on each
 * screen size change while enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrivacyPolicyDialog : AcceptDialog
{
    [SerializeField] private AwesomeToggle awesomeToggle;
    [SerializeField] private RectTransform dialogWrapper;
    
    public static PrivacyPolicyDialog Create(Action onConfirm = null)
    {
        var title = Language.Get("privacy-policy-dialog-title");
        var acceptMessage = Language.Get("privacy-policy-dialog-accept");
        var url = "https://www.vendor.example/privacy";

        return (PrivacyPolicyDialog)Create("Dialogs/Privacy Policy Dialog", title, acceptMessage, url, onConfirm);
    }

    #region MonoBehaviour
    protected override void Awake()
    {
        base.Awake();
        if (awesomeToggle != null)
        {
            awesomeToggle.onValueChanged.AddListener(this.OnToggleValueChanged);
            awesomeToggle.isOn = false;
        }

        // Called directly so the confirm button starts hidden even when no toggle is assigned.
        OnToggleValueChanged(false);
        
        ResizeDialog(Screen.width / (float)Screen.height);
    }

    protected override void OnToggleValueChanged(bool value)
    {
        base.OnToggleValueChanged(value);
        ConfirmButton.gameObject.SetActive(value);
    }

    protected override void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled or destroyed
        // dialog receives no resize events.
        ScreenManager.ScreenSizeChanged += OnScreenSizeChanged;
    }

    protected override void OnDisable()
    {
        ScreenManager.ScreenSizeChanged -= OnScreenSizeChanged;
    }

    private void OnScreenSizeChanged(ScreenManager.ScreenSizeChangeEventArgs ev)
    {
        ResizeDialog(ev.AspectRatio);
    }
    #endregion

    private void ResizeDialog(float aspectRatio)
    {
        // Width grows linearly from 480 at 1:1 to 600 at 16:9. A ratio of about 1.389 sits halfway
        // and gives 540, and ratios outside that range stay at the ends.
        var width = Mathf.Lerp(480, 600, Mathf.InverseLerp(1f, 1.77777777778f, aspectRatio));
        var dialogRect = (RectTransform) DialogTransform;

        // Only the width changes; the height is copied from the dialog transform.
        dialogWrapper.sizeDelta = new Vector2(
            Mathf.Clamp(width, 480, 600),
            dialogRect.sizeDelta.y
        );
    }
}
