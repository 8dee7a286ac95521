/// <summary>
/// Three skin sizes; SheetSprites.Load builds its Resources path from the member's name.
/// </summary>
public enum SheetSkinType { Large, Medium, Small }
