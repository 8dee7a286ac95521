using UnityEngine;

public static class TooltipsManagerConfiguration
{
	// Animation durations in seconds.
	public const float TooltipForwardAnimationDuration = 0.25f;
	/// <summary>
	/// Hiding takes half as long as showing, 0.125 s against 0.25 s. The touch offset of (0, 70) is
	/// positive in y, which is up in Unity's coordinates.
	/// </summary>
	public const float TooltipBackwardAnimationDuration = 0.125f;
	
	// Pivot of the tooltip, for where it should be positioned on a mouse click. (0,0)=left-bottom, (1,1)=right-top, (0.5,0.75)=center-75% up.
	public static readonly Vector2 TooltipPivotForMouse = new Vector2(0, 0 /* Bottom left */);
	
	// Pivot of the tooltip, for where it should be positioned on a touchscreen click. (0,0)=left-bottom, (1,1)=right-top, (0.5,0.75)=center-75% up.
	public static readonly Vector2 TooltipPivotForTouch = new Vector2(0.5f /* Centered horizontally */, 0 /* Bottom */);
	
	// Amount to offset the tooltip on a touchscreen click.
	public static readonly Vector2 TooltipOffsetForTouch = new Vector2(0, 70);
}
