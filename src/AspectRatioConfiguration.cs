/// <summary>
/// Static aspect-ratio settings: a limiting switch, off here, with 1.777777777 as the maximum and
/// 1.6 as the minimum bound.
/// </summary>
public static class AspectRatioConfiguration
{
	public static readonly bool ForceLimitAspectRatios = false;
	public static readonly float ForcedMaxAspectRatio = 1.777777777f;
	public static readonly float ForcedMinAspectRatio = 1.6f;
}
