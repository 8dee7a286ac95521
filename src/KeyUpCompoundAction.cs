using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets go of the keys together, in one step.
/// </summary>
public class KeyUpCompoundAction : IEnumerable<ISimulatedAction>
{
    private readonly KeyCode[] keys;

    public KeyUpCompoundAction(params KeyCode[] keys)
    {
        this.keys = keys;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new KeyStateAction(false, keys);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
