/*
 * Adds IsAttacking upkeep to the evented base; because the event fires first, StateEnter
 * subscribers still see the flag false and StateExit subscribers still see it true.
 */
using UnityEngine;

public class IsAttackingStateBehaviour : EventedStateBehaviour
{
	public IsAttackingStateBehaviour()
	{
		
	}
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		animator.SetBool(AnimatorParameterNames.IsAttacking, true);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		animator.SetBool(AnimatorParameterNames.IsAttacking, false);
	}
}
