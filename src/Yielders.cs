using UnityEngine;

/// <summary>
/// Shared yield instructions, so a coroutine that waits every frame does not allocate one each time.
/// </summary>
public static class Yielders {

    public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
}
