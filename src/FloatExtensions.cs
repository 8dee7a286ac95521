/*
 * Maps a value linearly between ranges; 5 in 0..10 mapped to 0..100 gives 50.
 */
using UnityEngine;

public static class FloatExtensions {

    public static float Remap(this float value, float oldMin, float oldMax, float newMin, float newMax) {
        return ((value - oldMin) / (oldMax - oldMin)) * (newMax - newMin) + newMin;
    }

}
