using System;

public static class ButtonAddonsConfiguration
{
	// The volume of the buttons' sounds, from 0 to 1; the app sets it from the user's settings.
	public static Func<float> GetSoundsVolume;
}
