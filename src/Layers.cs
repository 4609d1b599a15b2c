/// <summary>
/// Layer index constants plus bitmask helpers. onlyIncluding sets bit (layer &amp; 31) for each
/// layer, so (5, 8) gives 32 | 256 = 288, and everythingBut returns the bitwise inverse of that
/// mask.
/// </summary>
public static class Layers {
    public const int DEFAULT = 0;
    public const int TRANSPARENT_FX = 1;
    public const int IGNORE_RAYCAST = 2;
    public const int WATER = 4;
    public const int UI = 5;
    public const int BACKGROUND = 8;

    public static int onlyIncluding(params int[] layers) {
        int mask = 0;
        for (int i = 0; i < layers.Length; i++) {
            mask |= 1 << (layers[i] & 31);
        }
        return mask;
    }

    public static int everythingBut(params int[] layers) {
        return ~onlyIncluding(layers);
    }
}
