using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the simulated steps put their input: UnityService.Current, which must be a
/// UnityServiceReproducer. Each step adds the next frame to it and moves on to that frame, so the
/// app reads the step through UnityService. What was held stays held; a press or a release reads
/// as Down or Up for that one frame.
/// </summary>
public static class SimulatedInputFrame
{
    public static FrameInputData Next()
    {
        var reproducer = (UnityServiceReproducer)UnityService.Current;
        List<FrameInputData> frames = reproducer.GetReproducedFrames();
        FrameInputData frame = frames.Count > 0 ? FrameInputData.Clone(frames[frames.Count - 1]) : FrameInputData.GetInitializedFrame();
        FrameInputData.FillWithTime(frame);
        frame.Keys = Held(frame.Keys);
        frame.MouseButtons = Held(frame.MouseButtons);
        reproducer.Add(frame);
        reproducer.MoveNext();
        return frame;
    }

    public static void Set<T>(Dictionary<T, PressedState> states, T key, bool held)
    {
        if (held != states.ContainsKey(key))
        {
            states[key] = held ? PressedState.Down : PressedState.Up;
        }
    }

    private static Dictionary<T, PressedState> Held<T>(Dictionary<T, PressedState> states)
    {
        var held = new Dictionary<T, PressedState>();
        foreach (var state in states)
        {
            if (state.Value == PressedState.Down || state.Value == PressedState.Pressed)
            {
                held[state.Key] = PressedState.Pressed;
            }
        }
        return held;
    }
}

/// <summary>
/// Holds or lets go of keys, all in the same step.
/// </summary>
public class KeyStateAction : ISimulatedAction
{
    public readonly bool Held;
    public readonly KeyCode[] Keys;

    public KeyStateAction(bool held, params KeyCode[] keys)
    {
        Held = held;
        Keys = keys;
    }

    public void Execute()
    {
        FrameInputData frame = SimulatedInputFrame.Next();
        foreach (KeyCode key in Keys)
        {
            SimulatedInputFrame.Set(frame.Keys, key, Held);
        }
    }
}

/// <summary>
/// Holds or lets go of a mouse button where the pointer is.
/// </summary>
public class MouseButtonStateAction : ISimulatedAction
{
    public readonly int MouseID;
    public readonly bool Held;

    public MouseButtonStateAction(int mouseID, bool held)
    {
        MouseID = mouseID;
        Held = held;
    }

    public void Execute()
    {
        SimulatedInputFrame.Set(SimulatedInputFrame.Next().MouseButtons, MouseID, Held);
    }
}

/// <summary>
/// Puts the pointer at a screen position (pixels).
/// </summary>
public class MousePositionAction : ISimulatedAction
{
    public readonly Vector2 Position;

    public MousePositionAction(Vector2 position)
    {
        Position = position;
    }

    public void Execute()
    {
        SimulatedInputFrame.Next().mousePosition = Position;
    }
}

/// <summary>
/// A step that changes nothing: what is held stays held for one more frame.
/// </summary>
public class WaitFrameAction : ISimulatedAction
{
    public void Execute()
    {
        SimulatedInputFrame.Next();
    }
}
