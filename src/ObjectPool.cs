using System;
using System.Collections.Generic;

/// <summary>
/// A pool of reusable objects. Get and Add run the activate and deactivate functions every time.
/// The WithoutActivating pair is for redraws: objects handed back with AddWithoutDeactivating stay
/// active in an unused list and are taken again first, so a redraw that reuses them never switches
/// them off and on; DeactivateUnusedObjects then deactivates whatever was not taken again.
/// </summary>
public class ObjectPool<T>
{
    private readonly Func<T> createFunc;
    private readonly Action<T> activateFunc;
    private readonly Action<T> deactivateFunc;
    // Deactivated objects, ready to be activated again.
    private readonly Stack<T> inactiveObjects = new Stack<T>();
    // Objects handed back with AddWithoutDeactivating: still active, waiting for reuse or for
    // DeactivateUnusedObjects. First in, first out, so a full redraw takes them in the order it
    // handed them back.
    private readonly Queue<T> unusedObjects = new Queue<T>();

    /// <summary>
    /// initialCount objects are created at once and stored deactivated.
    /// </summary>
    public ObjectPool(Func<T> createFunc, Action<T> activateFunc, Action<T> deactivateFunc, int initialCount = 0)
    {
        this.createFunc = createFunc;
        this.activateFunc = activateFunc;
        this.deactivateFunc = deactivateFunc;
        for (int i = 0; i < initialCount; ++i)
        {
            var obj = createFunc();
            deactivateFunc(obj);
            inactiveObjects.Push(obj);
        }
    }

    /// <summary>
    /// An unused or stored object, or a new one, always activated.
    /// </summary>
    public T Get()
    {
        T obj;
        if (unusedObjects.Count > 0)
            obj = unusedObjects.Dequeue();
        else if (inactiveObjects.Count > 0)
            obj = inactiveObjects.Pop();
        else
            obj = createFunc();
        activateFunc(obj);
        return obj;
    }

    /// <summary>
    /// Deactivates the object and stores it.
    /// </summary>
    public void Add(T obj)
    {
        deactivateFunc(obj);
        inactiveObjects.Push(obj);
    }

    /// <summary>
    /// Takes an object handed back with AddWithoutDeactivating first, as it is (still active).
    /// A stored or new object is activated, since callers do not activate it themselves.
    /// </summary>
    public T GetWithoutActivating()
    {
        if (unusedObjects.Count > 0)
            return unusedObjects.Dequeue();
        var obj = inactiveObjects.Count > 0 ? inactiveObjects.Pop() : createFunc();
        activateFunc(obj);
        return obj;
    }

    /// <summary>
    /// Parks the object, still active, until it is taken again or DeactivateUnusedObjects runs.
    /// </summary>
    public void AddWithoutDeactivating(T obj)
    {
        unusedObjects.Enqueue(obj);
    }

    /// <summary>
    /// Deactivates every parked object and stores it.
    /// </summary>
    public void DeactivateUnusedObjects()
    {
        foreach (var obj in unusedObjects)
        {
            deactivateFunc(obj);
            inactiveObjects.Push(obj);
        }
        unusedObjects.Clear();
    }
}
