/// <summary>
/// Six decorator kinds; SheetSkinner has a matching sprite loader for each one.
/// </summary>
public enum DecoratorType { Sharp, Flat, Natural, Dot, Tie, Slur }
