using System.Collections.Generic;

public static class ListExtensions {

    /// <summary>
    /// Wraps an index into 0..Count-1 from either side: with 9 items, 9 gives 0 and -1 gives 8.
    /// </summary>
    public static int WrapIndex<T>(this IList<T> list, int index) {
        int count = list.Count;
        return ((index % count) + count) % count;
    }

}
