using System;
using UnityEngine.EventSystems;

/// <summary>
/// Raises PointerDown and PointerUp when this object is pressed and released.
/// </summary>
public partial class EventTriggerForUpAndDown : IPointerDownHandler, IPointerUpHandler
{
    public event Action PointerDown;
    public event Action PointerUp;
}
