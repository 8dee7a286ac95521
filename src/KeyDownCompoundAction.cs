using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Presses the keys together, in one step, and keeps them held.
/// </summary>
public class KeyDownCompoundAction : IEnumerable<ISimulatedAction>
{
    private readonly KeyCode[] keys;

    public KeyDownCompoundAction(params KeyCode[] keys)
    {
        this.keys = keys;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new KeyStateAction(true, keys);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
