using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Presses a key, keeps it held for framesHeld more frames and lets it go.
/// </summary>
public class KeyClickAction : IEnumerable<ISimulatedAction>
{
    private readonly int framesHeld;
    private readonly KeyCode key;

    public KeyClickAction(int framesHeld, KeyCode key)
    {
        this.framesHeld = framesHeld;
        this.key = key;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        yield return new KeyStateAction(true, key);
        for (int i = 0; i < framesHeld; i++)
        {
            yield return new WaitFrameAction();
        }
        yield return new KeyStateAction(false, key);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
