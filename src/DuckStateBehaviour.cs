/*
 * Sets IsDucking and starts a duck on the object's IMovement while this state runs, then ends both
 * on exit.
 */
using UnityEngine;

public class DuckStateBehaviour : StateMachineBehaviour
{
	IMovement mMovement;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.IsDucking, true);
		mMovement = animator.gameObject.GetComponent<IMovement>();
		if (mMovement != null)
		{
			mMovement.BeginDuck();
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Reuses the movement found on entry, so EndDuck is skipped when none was found.
		if (mMovement != null)
		{
			mMovement.EndDuck();
		}
		animator.SetBool(AnimatorParameterNames.IsDucking, false);
	}
}
