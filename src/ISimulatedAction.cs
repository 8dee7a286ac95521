/// <summary>
/// One step of simulated input. A driver carries out one step per frame, so a press and its
/// release given as two steps land in two frames, as a real click does.
/// </summary>
public interface ISimulatedAction
{
    void Execute();
}
