using System.Collections;
using UnityEngine;

public static class MonoBehaviourExtensions {

    /// <summary>
    /// The coroutine starts at once; CreateCoroutine below leaves it paused until Run is called.
    /// </summary>
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour behaviour, IEnumerator method) {
        return new Coroutine<T>(behaviour, method);
    }

    public static Coroutine<T> CreateCoroutine<T>(this MonoBehaviour behaviour, IEnumerator method) {
        return new Coroutine<T>(behaviour, method, false);
    }

    /// <summary>
    /// Stops the routine if one is running and clears the caller's handle.
    /// </summary>
    public static void StopAndNullCoroutine(this MonoBehaviour behaviour, ref Coroutine routine) {
        if (routine != null) {
            behaviour.StopCoroutine(routine);
            routine = null;
        }
    }

}
