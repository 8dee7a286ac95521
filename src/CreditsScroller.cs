/*
 * A ScrollRect that, after its own drag handling, raises OnBeginDragAction and OnEndDragAction;
 * both must be assigned before any drag.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreditsScroller : ScrollRect
{
    public Action OnBeginDragAction;
    public Action OnEndDragAction;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        OnBeginDragAction();
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        OnEndDragAction();
    }
}
