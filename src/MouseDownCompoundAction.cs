using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Presses a mouse button where the pointer is and keeps it held.
/// </summary>
public class MouseDownCompoundAction : IEnumerable<ISimulatedAction>
{
    private readonly int mouseID;

    public MouseDownCompoundAction(int mouseID)
    {
        this.mouseID = mouseID;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new MouseButtonStateAction(mouseID, true);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
