/*
 * Drives a variable-height jump: entry clears Grounded, sets IsJumping and begins the jump,
 * updates keep pushing it while PleaseJump holds, and exit ends it and clears both jump flags.
 */
using UnityEngine;

public class JumpStateBehaviour : StateMachineBehaviour
{
	public IMovement MovementInterface;
	bool mStillJumping;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(AnimatorParameterNames.Grounded, false);

		animator.SetBool(AnimatorParameterNames.IsJumping, true);
		mStillJumping = true;
		
		if (MovementInterface != null)
		{
			MovementInterface.BeginJump();
		}
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Once PleaseJump goes false the jump cannot resume in this state, even if pressed again,
		// because mStillJumping stays false until the next entry.
		if (animator.GetBool(AnimatorParameterNames.PleaseJump))
		{
			if (MovementInterface != null)
			{
				if (mStillJumping)
				{
					MovementInterface.KeepJumping();
				}
			}
		}
		else
		{
			mStillJumping = false;
		}
    }

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		mStillJumping = false;
		if (MovementInterface != null)
		{
			MovementInterface.EndJump();
		}
		animator.SetBool(AnimatorParameterNames.IsJumping, false);
		animator.SetBool(AnimatorParameterNames.PleaseJump, false);
	}
}
