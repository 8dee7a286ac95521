/// <summary>
/// Empty class with no members; only its type carries meaning.
/// </summary>
public class ToolbarSizeChangedEvent { }
