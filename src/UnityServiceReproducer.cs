/*
 * Replays a list of FrameInputData through IUnityService, answering every query from the frame at
 * Index. Index starts at -1, so MoveNext must be called before any query; each call advances one
 * frame and returns false once past the last one. Missing dictionaries or entries read as 0 or
 * false. GetButton, GetKey and GetMouseButton accept Down as well as Pressed, which matches the
 * recorder storing a newly pressed input only as Down.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that implements IUnityService and reproduces data from a FrameInputData that was recorded.
/// </summary>
public class UnityServiceReproducer : IUnityService
{
    protected readonly List<FrameInputData> inputFrames;
    public int Index { get; protected set; }
    
    public UnityServiceReproducer()
    {
        inputFrames = new List<FrameInputData>();
        Index = -1;
    }

    /// <summary>
    /// Keeps the given list itself, so Add and any later changes by the caller act on the same
    /// frames.
    /// </summary>
    public UnityServiceReproducer(List<FrameInputData> inputFrameData)
    {
        inputFrames = inputFrameData;
        Index = -1;
    }

    public void Add(FrameInputData inputData)
    {
        inputFrames.Add(inputData);
    }

    public List<FrameInputData> GetReproducedFrames()
    {
        return inputFrames;
    }

    /// <summary>
    /// The List indexer throws ArgumentOutOfRangeException while Index is -1 or equal to the count,
    /// that is, before the first MoveNext or after MoveNext has returned false.
    /// </summary>
    public FrameInputData Current => inputFrames[Index];

    public bool MoveNext()
    {
        Index += 1;
        // With 2 frames, successive calls move Index to 0 (true), 1 (true), then 2 (false).
        return Index < inputFrames.Count;
    }

    public bool HasMore()
    {
        // Does not advance, and is also true before the first MoveNext, since -1 is below Count.
        return Index < inputFrames.Count;
    }

    public void Reset()
    {
        // Only rewinds to before the first frame; the list itself is kept.
        Index = -1;
    }

    public float realtimeSinceStartup => Current.realtimeSinceStartup;

    public int renderedFrameCount => Current.renderedFrameCount;

    public int frameCount => Current.frameCount;

    public float timeScale => Current.timeScale;

    public float maximumParticleDeltaTime => Current.maximumParticleDeltaTime;

    public float smoothDeltaTime => Current.smoothDeltaTime;

    public float maximumDeltaTime => Current.maximumDeltaTime;

    public int captureFramerate => Current.captureFramerate;

    public float fixedDeltaTime => Current.fixedDeltaTime;

    public float unscaledDeltaTime => Current.unscaledDeltaTime;

    public float fixedUnscaledTime => Current.fixedUnscaledTime;

    public float unscaledTime => Current.unscaledTime;

    public float fixedTime => Current.fixedTime;

    public float deltaTime => Current.deltaTime;

    public float timeSinceLevelLoad => Current.timeSinceLevelLoad;

    public float time => Current.time;

    public float fixedUnscaledDeltaTime => Current.fixedUnscaledDeltaTime;

    public bool inFixedTimeStep => Current.inFixedTimeStep;

    /// <summary>
    /// Uses the frame's cached value, so after editing Current.Keys, Current.ResetCache must run
    /// first for this answer to change.
    /// </summary>
    public bool anyKey => Current.anyKey;

    public bool anyKeyDown => Current.anyKeyDown;

    /// <summary>
    /// A null Touches array counts as zero touches.
    /// </summary>
    public int touchCount => Current.Touches?.Length ?? 0;

    public Vector2 mouseScrollDelta => Current.mouseScrollDelta;

    public Vector3 mousePosition => Current.mousePosition;

    public float GetAxis(string axisName)
    {
        if (Current.Axis != null && Current.Axis.TryGetValue(axisName, out var value))
        {
            return value;
        }
        // Returned both when the frame has no Axis dictionary and when the name is missing from
        // it.
        return 0;
    }

    public float GetAxisRaw(string axisName)
    {
        if (Current.AxisRaw != null && Current.AxisRaw.TryGetValue(axisName, out var value))
        {
            return value;
        }
        return 0;
    }

    public bool GetButton(string buttonName)
    {
        // Down counts as held, so on the first frame of a press both GetButton and GetButtonDown
        // answer true, as they would for live input.
        return Current.Buttons != null &&
               Current.Buttons.TryGetValue(buttonName, out var value) &&
               (value == PressedState.Pressed || value == PressedState.Down);
    }

    public bool GetButtonDown(string buttonName)
    {
        return Current.Buttons != null &&
               Current.Buttons.TryGetValue(buttonName, out var value) &&
               value == PressedState.Down;
    }

    public bool GetButtonUp(string buttonName)
    {
        return Current.Buttons != null &&
               Current.Buttons.TryGetValue(buttonName, out var value) &&
               value == PressedState.Up;
    }

    public bool GetKey(KeyCode key)
    {
        return Current.Keys != null &&
               Current.Keys.TryGetValue(key, out var value) &&
               (value == PressedState.Pressed || value == PressedState.Down);
    }

    public bool GetKeyDown(KeyCode key)
    {
        return Current.Keys != null &&
               Current.Keys.TryGetValue(key, out var value) &&
               value == PressedState.Down;
    }

    public bool GetKeyUp(KeyCode key)
    {
        return Current.Keys != null &&
               Current.Keys.TryGetValue(key, out var value) &&
               value == PressedState.Up;
    }

    public bool GetMouseButton(int button)
    {
        return Current.MouseButtons != null &&
               Current.MouseButtons.TryGetValue(button, out var value) &&
               (value == PressedState.Pressed || value == PressedState.Down);
    }

    public bool GetMouseButtonDown(int button)
    {
        return Current.MouseButtons != null &&
               Current.MouseButtons.TryGetValue(button, out var value) &&
               value == PressedState.Down;
    }

    public bool GetMouseButtonUp(int button)
    {
        return Current.MouseButtons != null &&
               Current.MouseButtons.TryGetValue(button, out var value) &&
               value == PressedState.Up;
    }

    /// <summary>
    /// Throws if Touches is null or if index is not below touchCount.
    /// </summary>
    public Touch GetTouch(int index)
    {
        return Current.Touches[index];
    }
}
