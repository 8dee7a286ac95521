/// <summary>
/// Base for state handlers, sharing the sheetActions they act on.
/// </summary>
public abstract class StateController
{
    protected readonly SheetActions sheetActions;

    public StateController(SheetActions sheetActions)
    {
        this.sheetActions = sheetActions;
    }
}
