using System;
using System.Collections.Generic;

/// <summary>
/// An equality comparer made of two functions, for dictionaries and sets that compare by other
/// rules than the type's own Equals.
/// </summary>
public class FuncEqualityComparer<T> : IEqualityComparer<T>
{
    private readonly Func<T, T, bool> equalsFunc;
    private readonly Func<T, int> hashFunc;

    public FuncEqualityComparer(Func<T, T, bool> equalsFunc, Func<T, int> hashFunc)
    {
        this.equalsFunc = equalsFunc;
        this.hashFunc = hashFunc;
    }

    public bool Equals(T x, T y)
    {
        return equalsFunc(x, y);
    }

    public int GetHashCode(T obj)
    {
        return hashFunc(obj);
    }
}
