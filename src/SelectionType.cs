/// <summary>
/// Two selection states. Normal is zero, so an unset value reads as Normal.
/// </summary>
public enum SelectionType
{
  Normal,
  Selected,
}
