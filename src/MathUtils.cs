using UnityEngine;

public static class MathUtils {

    public static bool IsApproximatelyPowerOfTwo(float value) {
        // machine epsilon is about 1.19209290E-07 but we need to account for some floating point errors, so we use a really small number 0.00001
        var mySqr = value * 256;
        var serializableSqr = Mathf.RoundToInt(mySqr);

        // The tolerance is scaled by 256 too, so it stays 0.00001 in the caller's units.
        if (mySqr < serializableSqr - 0.00001f * 256 || mySqr > serializableSqr + 0.00001f * 256)
            return false;

        return (serializableSqr != 0 && (serializableSqr & (serializableSqr - 1)) == 0);
    }
}
