/// <summary>
/// When a key listener of an input context is called: the frame the key goes down, each later
/// frame it stays down, or the frame it is let go.
/// </summary>
public enum KeyState
{
	Down,
	Held,
	Release
}
