using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lets go of a mouse button where the pointer is.
/// </summary>
public class MouseUpCompoundAction : IEnumerable<ISimulatedAction>
{
    private readonly int mouseID;

    public MouseUpCompoundAction(int mouseID)
    {
        this.mouseID = mouseID;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new MouseButtonStateAction(mouseID, false);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
