namespace UnityEngine.UI
{
    /// <summary>
    /// The canvas raycaster that HelpModeBlocker asks for the UI under its blocker.
    /// </summary>
    public class CustomGraphicRaycaster : GraphicRaycaster
    {
    }
}
