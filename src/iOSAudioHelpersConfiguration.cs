/// <summary>
/// All options are false, and only PollOutputChangesOnUpdate is static readonly. The other three
/// are const and inlined where used.
/// </summary>
public static class iOSAudioHelpersConfiguration
{
	// Whether to poll for output route changes in each frame.
	// This is useful when no event is fired on an output route change, in which case you want to get updates in each frame (in iOS's AVAudioSession).
	public static readonly bool PollOutputChangesOnUpdate = false;
	
	// Whether to use video recording mode.
	public const bool UseVideoRecordingMode = false;
	
	// Whether to mix audio output with other applications.
	public const bool UseMixWithOthers = false;
	
	// Whether to use Bluetooth HFP.
	public const bool UseBluetoothHFP = false;
}
