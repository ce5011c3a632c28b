/*
 * Keeps the animator's IsAttacking flag true only while this state is active: entering the state
 * sets it and leaving the state clears it again.
 */
using UnityEngine;

public class AttackStateBehaviour : StateMachineBehaviour
{
	public AttackStateBehaviour()
	{

	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsAttacking, true);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{

	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsAttacking, false);
	}
}
