/*
 * Tracks a selected index into a list. Stepping forward or back either wraps around the ends or
 * clamps to them, and the list's current Count is read on every step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum SortType { None, Ascending, Descending }

public class ListSelection
{
    private readonly IList list;

    public int CurrentIndex { get; private set; }

    public ListSelection(IList list)
    {
        CurrentIndex = 0;
        this.list = list;
    }

    /// <summary>
    /// Stores the index as given; only Next and Previous bring it back into range.
    /// </summary>
    public void Set(int index)
    {
        CurrentIndex = index;
    }

    public int Reset()
    {
        CurrentIndex = 0;

        return CurrentIndex;
    }

    public int Next(bool wrap = true)
    {
        CurrentIndex++;
        CurrentIndex = wrap ? Wrap( CurrentIndex ) : Clamp( CurrentIndex );

        return CurrentIndex;
    }

    public int Previous(bool wrap = true)
    {
        CurrentIndex--;
        CurrentIndex = wrap ? Wrap( CurrentIndex ) : Clamp( CurrentIndex );

        return CurrentIndex;
    }

    /// <summary>
    /// Adding Count first keeps the remainder non-negative: with 5 items, -1 becomes (−1+5)%5=4 and
    /// 5 becomes 10%5=0.
    /// </summary>
    private int Wrap(int index)
    {
        return (index + list.Count) % list.Count;
    }

    /// <summary>
    /// With 5 items, a step to 5 returns 4 and a step to -1 returns 0, so the selection stops at
    /// either end.
    /// </summary>
    private int Clamp(int index)
    {
        if (index < 0)
            return 0;

        if (index >= list.Count)
            return list.Count - 1;

        return index;
    }
}
