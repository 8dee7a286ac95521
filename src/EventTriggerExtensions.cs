using System;
using UnityEngine.EventSystems;

public static class EventTriggerExtensions {

    /// <summary>
    /// Adds an entry for the event type whose action runs only for the left mouse button (touches
    /// come as the left button).
    /// </summary>
    public static void AddListenerForLeftButton(this EventTrigger trigger, EventTriggerType eventType, Action<PointerEventData> action) {
        var entry = new EventTrigger.Entry { eventID = eventType };
        entry.callback.AddListener(data => {
            var pointerData = (PointerEventData)data;
            if (pointerData.button == PointerEventData.InputButton.Left)
                action(pointerData);
        });
        trigger.triggers.Add(entry);
    }
}
