using System;
using System.Collections.Generic;

/// <summary>
/// Picks one element at random, each with a chance proportional to its weight.
/// </summary>
public static class WeightedRandom
{
    /// <summary>
    /// totalWeight must be the sum of all the weights. A point is drawn in [0, totalWeight) and the
    /// element whose share of the line holds it is returned; rounding that leaves the point past the
    /// last share gives the last element.
    /// </summary>
    public static T Choose<T>(IList<T> elements, Func<T, float> weightFunction, float totalWeight)
    {
        float threshold = UnityEngine.Random.value * totalWeight;
        foreach (T element in elements)
        {
            threshold -= weightFunction(element);
            if (threshold < 0)
            {
                return element;
            }
        }
        return elements[elements.Count - 1];
    }
}
