/*
 * A walker enemy that advances until the target is within DistanceThreshold, then stops. While
 * grounded it turns back at walls and ledges. Handlers registered on the animator's idle, move and
 * attack states turn it toward the target, stop it when it faces away, and attack only while it
 * faces the target within range.
 */
using UnityEngine;

[RequireComponent(typeof(IDamageResolver))]
public class WalkerLauncherAI : RoboticAIController
{
	protected override void Start ()
	{
		base.Start();

		// Faces the target before any state handler runs.
		base.FaceTarget();

		mAnimator.AddHandlerUpdate<IsAttackingStateBehaviour>(AttackStateHandler);
		mAnimator.AddHandlerUpdate<IdleStateBehaviour>(IdleStateHandler);
		mAnimator.AddHandlerUpdate<MoveStateBehaviour>(MoveStateHandler);
	}
	
	protected virtual void Update ()
	{
		if (DistanceFromTarget() <= DistanceThreshold)
		{
			Halt();
		}
		else
		{
			if (mAnimator.Grounded)
			{
				// Only checked on the ground, so it never flips around in midair.
				if (WallAhead() || !GroundAhead())
				{
					TurnAround();
				}
			}

			MoveForward();
		}
	}

	protected virtual void AttackStateHandler(object sender, StateEventArgs e)
	{
		if (FacingWrongDirection)
		{
			// Facing away cancels the attack even when the target is in range.
			mAnimator.PleaseAttack = false;
		}
		else if (DistanceFromTarget() <= DistanceThreshold)
		{
			mAnimator.PleaseAttack = true;
		}
		else
		{
			mAnimator.PleaseAttack = false;
		}
	}

	private void IdleStateHandler(object sender, StateEventArgs e)
	{
		if (FacingWrongDirection)
		{
			FaceTarget();
		}
		if (DistanceFromTarget() <= DistanceThreshold)
		{
			mAnimator.PleaseAttack = true;
		}
	}

	private void MoveStateHandler(object sender, StateEventArgs e)
	{
		if (FacingWrongDirection)
		{
			Halt();
		}
	}
}
