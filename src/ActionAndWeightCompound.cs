using System.Collections.Generic;

/// <summary>
/// A compound action (its steps, played in order) and how likely it is to be picked, relative to
/// the others in the pool. Compared by reference, so it can key the dependency table.
/// </summary>
public class ActionAndWeightCompound
{
    public float weight;
    public IEnumerable<ISimulatedAction> action;
}
