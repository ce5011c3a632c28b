/*
 * Raises the base class's state events and also keeps IsIdle true while this state is active; the
 * event fires before the flag changes on both enter and exit.
 */
using UnityEngine;

public class IdleStateBehaviour : EventedStateBehaviour
{
	public IdleStateBehaviour()
	{

	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		animator.SetBool(AnimatorParameterNames.IsIdle, true);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		animator.SetBool(AnimatorParameterNames.IsIdle, false);
	}
}
