/// <summary>
/// A component that puts its key listeners into the input context it belongs to (the nearest
/// InputContextComponent at or above it).
/// </summary>
public interface IInputMapper
{
	void Register(IInputContext context);
}
