/// <summary>
/// Holds no fields or data; its empty constructor just creates a bare marker object.
/// </summary>
public class NewSheetCreatedEvent
{
    public NewSheetCreatedEvent()
    {
    }
}
