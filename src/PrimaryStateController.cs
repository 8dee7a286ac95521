/*
 * Drives the animator's "StateIndex" integer with random values from 0 to 8. It sets one the first
 * time this behaviour instance enters its state and again on updates past two full plays, then
 * writes an out-of-range value on exit.
 */
using UnityEngine;

public class PrimaryStateController : StateMachineBehaviour
{
    private const int numberStates = 9;
    private bool firstTime = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (firstTime)
        {
            SetRandomStateValue(animator);
            firstTime = false;
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Once reached, this picks a new value on every later update, not once.
        if (stateInfo.normalizedTime >=2)
        {
            SetRandomStateValue(animator);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // 10 lies outside the random range 0–8.
        animator.SetInteger("StateIndex", numberStates + 1);
    }

    public static void SetRandomStateValue(Animator animator)
    {
        // The cast truncates, e.g. 0.55 * 9 = 4.95 gives 4.
        int nextState = (int)(Random.value * numberStates); //0 ~ numberStates - 1
        animator.SetInteger("StateIndex", nextState);
    }
}
