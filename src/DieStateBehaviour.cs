/*
 * On entering this state, marks the animator as dead and calls Die on an IDamageResolver component
 * of the same object when one is present.
 */
using UnityEngine;

public class DieStateBehaviour : StateMachineBehaviour
{
	IDamageResolver mDamageResolver;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsDead, true);
		mDamageResolver = animator.gameObject.GetComponent<IDamageResolver>();
		if (mDamageResolver != null)
		{
			mDamageResolver.Die();
		}
	}
}
