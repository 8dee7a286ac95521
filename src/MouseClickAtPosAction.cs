using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the pointer to a screen position and clicks a mouse button there: move, press and
/// release, one frame each.
/// </summary>
public class MouseClickAtPosAction : IEnumerable<ISimulatedAction>
{
    private readonly int mouseID;
    private readonly Vector2 position;

    public MouseClickAtPosAction(int mouseID, Vector2 position)
    {
        this.mouseID = mouseID;
        this.position = position;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new MousePositionAction(position);
        yield return new MouseButtonStateAction(mouseID, true);
        yield return new MouseButtonStateAction(mouseID, false);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
