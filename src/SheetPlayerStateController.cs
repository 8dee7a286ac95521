/*
 * Each time its state is entered, sets a random "StateIndex" through PrimaryStateController's
 * shared helper.
 */
using UnityEngine;

public class SheetPlayerStateController : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PrimaryStateController.SetRandomStateValue(animator);
    }
}
