/*
 * Gathers, under their Unity names, the Time and Input values that game code reads. Callers go
 * through this interface rather than the static engine classes, so one implementation can forward
 * to the engine and another can replay stored values.
 */
using UnityEngine;

/// <summary>
/// The engine's time and input values, behind an interface so that a recorded session
/// (UnityServiceReproducer) can stand in for the live engine (UnityService.Current).
/// </summary>
public interface IUnityService
{
    float realtimeSinceStartup { get; }
    int renderedFrameCount { get; }
    int frameCount { get; }
    float timeScale { get; }
    float maximumParticleDeltaTime { get; }
    float smoothDeltaTime { get; }
    float maximumDeltaTime { get; }
    int captureFramerate { get; }
    float fixedDeltaTime { get; }
    float unscaledDeltaTime { get; }
    float fixedUnscaledTime { get; }
    float unscaledTime { get; }
    float fixedTime { get; }
    float deltaTime { get; }
    float timeSinceLevelLoad { get; }
    float time { get; }
    float fixedUnscaledDeltaTime { get; }
    /// <summary>
    /// True while Unity is running a fixed-timestep update.
    /// </summary>
    bool inFixedTimeStep { get; }
    bool anyKey { get; }
    bool anyKeyDown { get; }
    int touchCount { get; }
    Vector2 mouseScrollDelta { get; }
    Vector3 mousePosition { get; }
    float GetAxis(string axisName);
    /// <summary>
    /// Returns the axis value without Unity's input smoothing, unlike GetAxis.
    /// </summary>
    float GetAxisRaw(string axisName);
    bool GetButton(string buttonName);
    bool GetButtonDown(string buttonName);
    bool GetButtonUp(string buttonName);
    bool GetKey(KeyCode key);
    bool GetKeyDown(KeyCode key);
    bool GetKeyUp(KeyCode key);
    /// <summary>
    /// Uses Unity's button numbers: 0 is left, 1 right and 2 middle.
    /// </summary>
    bool GetMouseButton(int button);
    bool GetMouseButtonDown(int button);
    bool GetMouseButtonUp(int button);
    /// <summary>
    /// Valid indexes run from 0 to touchCount − 1.
    /// </summary>
    Touch GetTouch(int index);
}
