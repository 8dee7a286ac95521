/*
 * Lazy integer, character and repeated-value sequences plus concatenation helpers, all written as
 * iterators so no loop body runs until the result is enumerated; the unbounded Repeat must be cut
 * off by the caller, for example with Take.
 */
using System;
using System.Collections.Generic;

namespace Functional
{
    public static class F
    {
        public static IEnumerable<T> Id<T>(T value)
        {
            yield return value;
        }
		
		/// <summary>
		/// Yields 0 up to end - 1, so end of zero or below gives an empty sequence.
		/// </summary>
		public static IEnumerable<int> Range(int end)
		{
			for (int i = 0, lim = end; i < lim; ++i)
				yield return i;
		}

		public static IEnumerable<int> Range(int start, int end)
		{
			for (int i = start, lim = end; i < lim; ++i)
				yield return i;
		}

		public static IEnumerable<int> Range(int start, int end, int step)
		{
			// The step should be positive: with start < end, a step of zero or below keeps i under
			// lim and the loop never ends.
			for (int i = start, lim = end; i < lim; i += step)
				yield return i;
		}
		
	    public static IEnumerable<int> RangeInclusive(int start, int end)
		{
			// Adding 1 to end makes it included, so (2, 4) yields 2, 3, 4; in an unchecked context
			// end = int.MaxValue wraps lim to int.MinValue and the sequence is empty.
			for (int i = start, lim = end + 1; i < lim; ++i)
				yield return i;
		}

	    public static IEnumerable<int> RangeInclusive(int start, int end, int step)
		{
			for (int i = start, lim = end + 1; i < lim; i += step)
				yield return i;
		}
		
	    public static IEnumerable<char> CharRange(char start, char end)
		{
			for (int i = start, lim = checked(end + 1); i < lim; ++i)
				yield return (char)i;
		}

	    public static IEnumerable<T> Repeat<T>(T val)
		{
			while (true)
				yield return val;
		}

	    public static IEnumerable<T> Repeat<T>(T val, int count)
		{
			// A count of zero or below yields nothing.
			while (count-- > 0)
				yield return val;
		}
		
		public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] seqs)
		{
			foreach (var e in seqs)
			foreach (var t in e)
				yield return t;
		}

        /// <summary>
        /// Maps each element instead of flattening, so x =&gt; x * 2 over {1} and {2, 3} yields 2,
        /// 4, 6.
        /// </summary>
        public static IEnumerable<R> ConcatMap<T, R>(Func<T, R> fun, params IEnumerable<T>[] seqs)
		{
			foreach (var e in seqs)
			foreach (var t in e)
				yield return fun(t);
		}
    }
}
