/// <summary>
/// Sets, clears and tests one bit of a byte; bit 3 means mask 1 &lt;&lt; 3, which is 8.
/// </summary>
public static class ByteExtensions {
    public static void SetBit(ref this byte b, int bit) {
        b |= (byte)(1 << bit);
    }

    public static void UnsetBit(ref this byte b, int bit) {
        b &= (byte)~(1 << bit);
    }

    public static bool IsBitSet(this byte b, int bit) {
        return (b & (1 << bit)) != 0;
    }
}
