/// <summary>
/// Event carrying the new zoom bar state, raised on every UserSettings.IsZoomBarActive assignment.
/// </summary>
public class ZoomBarChangeEvent {
  public bool isZoomBarActive;
}
