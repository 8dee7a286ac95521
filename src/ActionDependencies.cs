/// <summary>
/// How the pool of possible actions changes once an action is picked: Remove is taken out first,
/// then Add is put in.
/// </summary>
public class ActionDependencies
{
    public ActionAndWeightCompound[] Remove;
    public ActionAndWeightCompound[] Add;
}
