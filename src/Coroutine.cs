using System;
using System.Collections;

using UnityEngine;

/// <summary>
/// Coroutine encapsulation that has a return value and can be paused, resumed and exited.
/// </summary>
/// <typeparam name="T">The return type in the enumerator</typeparam>
public class Coroutine<T> {

    private T result;

    private Exception exception;

    private Coroutine coroutine;

    private IEnumerator method;

    private MonoBehaviour behaviour;

    /// <summary>
    /// Rethrows any exception thrown by the wrapped enumerator. Otherwise gives the last yielded
    /// value of type T, or default before one appears.
    /// </summary>
    public T Result {
        get {
            if (exception != null) {
                throw exception;
            }
            return result;
        }
    }

    public bool IsRunning { get; private set; }

    public bool HasEnded { get; private set; }

    private bool hasRun = false;

    public static Coroutine<T> Start(MonoBehaviour behaviour, IEnumerator method) {
        return new Coroutine<T>(behaviour, method);
    }

    public static Coroutine<T> Create(MonoBehaviour behaviour, IEnumerator method) {
        return new Coroutine<T>(behaviour, method, false);
    }

    /// <summary>
    /// Creates and (optionally) runs a Coroutine.
    /// </summary>
    /// <param name="behaviour">The behaviour that will execute this coroutine.</param>
    /// <param name="method">the route that will run. It can contain output $return variables</param>
    /// <param name="start">If true will automatically start the coroutine.</param>
    public Coroutine(MonoBehaviour behaviour, IEnumerator method, bool start = true) {
        this.behaviour = behaviour;
        this.method = method;

        if (start) {
            Run();
        }
    }

    /// <summary>
    /// Starts/Resumes this coroutine.
    /// </summary>
    /// <exception cref="System.Exception">Attempting to restart a coroutine that has ended.</exception>
    public void Run() {
        if (HasEnded) {
            throw new Exception("This coroutine has already completed or exited. To run the same coroutine again use a new Coroutine<T>.");
        }

        // The Unity coroutine is started only once; later calls only clear the pause.
        if (!hasRun) {
            hasRun = true;
            this.coroutine = behaviour.StartCoroutine(internalRun(method));
        }

        IsRunning = true;
    }

    /// <summary>
    /// Pause the execution of this coroutine.
    /// </summary>
    public void Pause() {
        if (HasEnded) {
            throw new Exception("This coroutine has already completed or exited. To run the same coroutine again use a new Coroutine<T>.");
        }

        IsRunning = false;
    }

    /// <summary>
    /// Stop the execution of this coroutine.
    /// </summary>
    public void Exit() {
        // The wrapped enumerator is not stepped again after the current step, but the method
        // already yielded this frame is not interrupted.
        IsRunning = false;
        HasEnded = true;
    }

    /// <summary>
    /// Wait until the coroutine runs. Used as yield return for other coroutines.
    /// </summary>
    public Coroutine Wait() {
        // Null until Run has been called for the first time.
        return this.coroutine;
    }

    /// <summary>
    /// Internal IEnumerator that can detect when to stop the execution and skips retrieving
    /// new values from the coroutine.
    /// </summary>
    /// <returns>Returns the intermediate not-null values produced by the encapsulated code.</returns>
    /// <param name="method">The target coroutine.</param>
    private IEnumerator internalRun(IEnumerator method) {
        result = default(T);
        exception = null;

        do {
            try {
                if (!method.MoveNext()) {
                    Exit();
                    yield break;
                }
            } catch (Exception ex) {
                exception = ex;

                Exit();
                yield break;
            }

            var space = method.Current;
            // Only an exact type match is stored; subclasses of T are treated as ordinary yields.
            // Values of type T pass through even while paused.
            if (space != null && space.GetType() == typeof(T)) {
                result = (T)space;
            } else {
                // Block intermediate results.
                while (!IsRunning && !HasEnded) {
                    yield return null;
                }
            }

            yield return method.Current;
        } while (!HasEnded);
    }
}
