using UnityEngine.EventSystems;

/// <summary>
/// Receives a press held in place on the object, the touch counterpart of a right click.
/// </summary>
public interface IPointerLongPressHandler : IEventSystemHandler
{
    void OnPointerLongPress(PointerEventData eventData);
}
