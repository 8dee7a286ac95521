/*
 * Forwards five pointer callbacks to the GameObject held in Target, passing along the incoming
 * event data and choosing the matching handler interface for each through ExecuteEvents.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public partial class PointerEventsDispatcher : MonoBehaviour
{
    public void OnPointerEnter(PointerEventData ev)
    {
        // The same PointerEventData goes through unchanged, so handlers on Target see the original
        // position and button; Execute calls only components on Target itself, without bubbling to
        // its parents.
        ExecuteEvents.Execute(Target, ev, ExecuteEvents.pointerEnterHandler);
    }

    public void OnPointerExit(PointerEventData ev)
    {
         ExecuteEvents.Execute(Target, ev, ExecuteEvents.pointerExitHandler);
    }
    public void OnPointerDown(PointerEventData ev)
    {
        ExecuteEvents.Execute(Target, ev, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerUp(PointerEventData ev)
    {
        ExecuteEvents.Execute(Target, ev, ExecuteEvents.pointerUpHandler);
    }

    public void OnPointerClick(PointerEventData ev)
    {
        ExecuteEvents.Execute(Target, ev, ExecuteEvents.pointerClickHandler);
    }
}
