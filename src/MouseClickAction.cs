using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clicks a mouse button at a random point within pixelRadius of the pointer (where the pointer is
/// when the radius is 0): press in one frame, release in the next.
/// </summary>
public class MouseClickAction : IEnumerable<ISimulatedAction>
{
    private readonly int mouseID;
    private readonly float pixelRadius;

    public MouseClickAction(int mouseID, float pixelRadius)
    {
        this.mouseID = mouseID;
        this.pixelRadius = pixelRadius;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        if (pixelRadius > 0)
        {
            Vector2 position = (Vector2)UnityService.mousePosition + Random.insideUnitCircle * pixelRadius;
            position.x = Mathf.Clamp(position.x, 0, Screen.width);
            position.y = Mathf.Clamp(position.y, 0, Screen.height);
            yield return new MousePositionAction(position);
        }
        yield return new MouseButtonStateAction(mouseID, true);
        yield return new MouseButtonStateAction(mouseID, false);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
