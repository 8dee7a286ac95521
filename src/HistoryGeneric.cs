/*
 * Keeps a back and forward history as a list with a cursor, so that adding an item after going
 * back discards the entries ahead of it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HistoryGeneric<T>
{
    private readonly List<T> list = new List<T>();
    private int currentIndex;

    public void Clear()
    {
        list.Clear();
        currentIndex = 0;
    }

    public void Add(T item)
    {
        // Example: with [A,B,C] and the cursor at 0 after two Backs, the loop removes C and B, and
        // adding D leaves [A,D] with the cursor at 1. On an empty list the loop does not run.
        for (int a = list.Count - 1; a > currentIndex; a--)
            list.RemoveAt( a );

        list.Add( item );
        currentIndex = list.Count - 1;
    }

    public void RemoveCurrent()
    {
        list.RemoveAt( currentIndex );

        // After removal the cursor steps back to the previous item; at index 0 it stays there and
        // points to the item that followed.
        if (currentIndex > 0)
            currentIndex--;
    }

    public T Current => list[currentIndex];

    public T Back()
    {
        currentIndex--;
        return list[currentIndex];
    }

    public T Forward()
    {
        currentIndex++;
        return list[currentIndex];
    }

    public bool CanGoBack()
    {
        return currentIndex > 0;
    }

    public bool CanGoForward()
    {
        return currentIndex < list.Count - 1;
    }
}
