/// <summary>
/// An endless source of simulated input steps.
/// </summary>
public interface ISimulatedActionGenerator
{
    ISimulatedAction GetNextAction();
}
