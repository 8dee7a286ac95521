using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Sequence and list helpers in the functional style of Functional.F. Declared in the global
/// namespace, so files that import neither Functional nor System.Linq see them too.
/// </summary>
public static partial class FunctionalExtensions
{
    public static IEnumerable<R> Map<T, R>(this IEnumerable<T> sequence, Func<T, R> function)
    {
        foreach (var element in sequence)
            yield return function(element);
    }

    public static IEnumerable<T> Filter<T>(this IEnumerable<T> sequence, Func<T, bool> predicate)
    {
        foreach (var element in sequence)
            if (predicate(element))
                yield return element;
    }

    /// <summary>
    /// The first element; throws when the sequence is empty.
    /// </summary>
    public static T Head<T>(this IEnumerable<T> sequence)
    {
        foreach (var element in sequence)
            return element;
        throw new InvalidOperationException("Head called on an empty sequence");
    }

    /// <summary>
    /// Counts the elements by walking the whole sequence.
    /// </summary>
    public static int Length<T>(this IEnumerable<T> sequence)
    {
        int count = 0;
        foreach (var _ in sequence)
            ++count;
        return count;
    }

    /// <summary>
    /// Declared on IList so that, where System.Linq is imported too, a list call picks this one
    /// rather than being ambiguous.
    /// </summary>
    public static bool Any<T>(this IList<T> list, Func<T, bool> predicate)
    {
        foreach (var element in list)
            if (predicate(element))
                return true;
        return false;
    }

    /// <summary>
    /// Throws when the list is empty.
    /// </summary>
    public static T Last<T>(this IList<T> list)
    {
        if (list.Count == 0)
            throw new InvalidOperationException("Last called on an empty list");
        return list[list.Count - 1];
    }

    public static void RemoveLast<T>(this IList<T> list)
    {
        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Sorts in place keeping equal elements in their original order (unlike List.Sort).
    /// </summary>
    public static void StableInsertionSort<T>(this IList<T> list, Comparison<T> comparison)
    {
        for (int i = 1; i < list.Count; ++i)
        {
            var element = list[i];
            int j = i - 1;
            while (j >= 0 && comparison(list[j], element) > 0)
            {
                list[j + 1] = list[j];
                --j;
            }
            list[j + 1] = element;
        }
    }

    /// <summary>
    /// Looks for the very same object, ignoring any Equals override.
    /// </summary>
    public static bool ContainsByReference<T>(this IEnumerable<T> sequence, T item) where T : class
    {
        foreach (var element in sequence)
            if (ReferenceEquals(element, item))
                return true;
        return false;
    }

    public static string ToStringAllElements<T>(this IEnumerable<T> sequence, string separator)
    {
        var sb = new StringBuilder();
        bool isFirst = true;
        foreach (var element in sequence)
        {
            if (!isFirst)
                sb.Append(separator);
            sb.Append(element);
            isFirst = false;
        }
        return sb.ToString();
    }
}
