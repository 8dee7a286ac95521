using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Receives the pointer events of this object and passes them on to Target.
/// </summary>
public partial class PointerEventsDispatcher : IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public GameObject Target;
}
