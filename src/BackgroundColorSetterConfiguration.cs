/*
 * Holds the default background color: black at 200/255 alpha, about 78% opaque.
 */
using UnityEngine;

public static class BackgroundColorSetterConfiguration
{
	public static readonly Color DefaultColor = new Color(0 / 255.0f, 0 / 255.0f, 0 / 255.0f, 200 / 255.0f);
}
