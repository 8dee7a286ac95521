/*
 * Relays pointer press and release to the PointerDown and PointerUp callbacks, discarding the
 * event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public partial class EventTriggerForUpAndDown : MonoBehaviour
{
    public void OnPointerDown(PointerEventData eventData)
    {
        // Skipped when no handler is attached.
        if (PointerDown != null)
            PointerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (PointerUp != null)
            PointerUp();
    }
}
