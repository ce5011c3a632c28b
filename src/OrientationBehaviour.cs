/*
 * Each frame in this state turns the Animator's float inputs into sign integers, flips facing when
 * horizontal input changes direction, makes the IMovement idle or move unless ducking, and reports
 * its relative speed back as HorizontalSpeed.
 */
using System;
using UnityEngine;

public class OrientationBehaviour : BaseStateBehaviour
{
	protected Collider2D mCollider;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		
		mCollider = animator.gameObject.GetComponent<Collider2D>();
		mMovement = animator.gameObject.GetComponent<IMovement>();
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		int lHorizontal = Math.Sign(animator.GetFloat(AnimatorParameterNames.HorizontalAsFloat));

		// Calculate Horizontal integer.
		animator.SetInteger(AnimatorParameterNames.Horizontal, lHorizontal);
		// Calculate Vertical integer.
		animator.SetInteger(AnimatorParameterNames.Vertical, Math.Sign(animator.GetFloat(AnimatorParameterNames.VerticalAsFloat)));

		float lPreviousOrientation = animator.GetFloat(AnimatorParameterNames.Orientation);
		float lNewOrientation = UnityEngine.Mathf.Sign(lHorizontal);

		// Zero input keeps the last facing; for example stored orientation 1 and input -0.7 give
		// sign -1, so orientation becomes -1 and the transform is turned.
		if (lHorizontal != 0 && lNewOrientation != lPreviousOrientation)
		{
			animator.SetFloat(AnimatorParameterNames.Orientation, UnityEngine.Mathf.Sign(lNewOrientation));
			MathUtils.TurnToDirection(mTransform, lHorizontal);
		}
		
		// While IsDucking is set, neither Idle nor Move is called.
		if (!animator.GetBool(AnimatorParameterNames.IsDucking))
		{			
			if (lHorizontal == 0)
			{
				mMovement.Idle();
			}
			else
			{
				mMovement.Move();
			}
		}

		animator.SetFloat(AnimatorParameterNames.HorizontalSpeed, mMovement.GetRelativeHorizontalSpeed());
	}
}
