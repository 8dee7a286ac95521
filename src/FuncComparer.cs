using System;
using System.Collections.Generic;

/// <summary>
/// An IComparer made from a comparison function, for the sorts that take a comparer.
/// </summary>
public class FuncComparer<T> : IComparer<T>
{
    private readonly Func<T, T, int> compareFunc;

    public FuncComparer(Func<T, T, int> compareFunc)
    {
        this.compareFunc = compareFunc;
    }

    public int Compare(T x, T y)
    {
        return compareFunc(x, y);
    }
}
