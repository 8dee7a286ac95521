using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the pointer in a straight line to a random point on the screen, over a random number of
/// frames, so a held button drags along the way.
/// </summary>
public class MouseMoveCompoundAction : IEnumerable<ISimulatedAction>
{
    private const int MaxSteps = 10;

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        // The start is read when the move is played, not when it was built; before any step has
        // added a frame, it is where the first frame puts the pointer.
        Vector2 start = ((UnityServiceReproducer)UnityService.Current).Index < 0 ? FrameInputData.GetInitializedFrame().mousePosition : UnityService.mousePosition;
        Vector2 end = new Vector2(Random.Range(0f, Screen.width), Random.Range(0f, Screen.height));
        int steps = Random.Range(1, MaxSteps + 1);
        for (int i = 1; i <= steps; i++)
        {
            yield return new MousePositionAction(Vector2.Lerp(start, end, (float)i / steps));
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
