using System.Collections.Generic;

public static partial class FunctionalExtensions
{
    /// <summary>
    /// The sequence followed by the given elements.
    /// </summary>
    public static IEnumerable<T> Append<T>(this IEnumerable<T> sequence, params T[] elements)
    {
        foreach (var element in sequence)
            yield return element;
        foreach (var element in elements)
            yield return element;
    }
}
