using System;

/// <summary>
/// What the user data unlocks; Userdata sets these from the licence and the purchases. The full
/// version holds the trial's unlocks (NoAds: exports; UnlimitedScoresInTrial: new scores).
/// </summary>
[Flags]
public enum AppFeatures
{
	None = 0,
	FullVersion = 1 | NoAds | UnlimitedScoresInTrial,
	AllDlc = 2,
	NoAds = 4,
	UnlimitedScoresInTrial = 8
}

/// <summary>
/// What a licence grants beside the full version; saved as its int in the userdata file.
/// </summary>
[Flags]
public enum LicenseFeatures
{
	None = 0,
	AllDlc = 1
}
