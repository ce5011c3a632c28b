/*
 * Wraps the Animator parameters a humanoid character needs: callers write requests such as
 * PleaseJump, PleaseDuck, PleaseAttack, PleaseDie and Vertical, and read back the Is flags that
 * the state behaviours set on entry and clear on exit.
 */
using System;
using UnityEngine;

public class HumanoidAnimatorController : OrientableGroundedAnimatorController
{
	/// <summary>
	/// GetBehaviour gives the first JumpStateBehaviour on the controller, so both getter and setter
	/// throw when the controller has none.
	/// </summary>
	public IMovement JumpInterface
	{
		get
		{
			return this.mAnim.GetBehaviour<JumpStateBehaviour>().MovementInterface;
		}
		set
		{
			this.mAnim.GetBehaviour<JumpStateBehaviour>().MovementInterface = value;
		}
	}

	#region Animator Controls
	#region Jump.
	public float Vertical
	{
		get
		{
			return this.mAnim.GetFloat(AnimatorParameterNames.VerticalAsFloat);
		}
		set
		{
			// Stores the raw value for blending and its sign as an integer for transitions; for
			// example -0.4 gives -1 and 0 gives 0.
			this.mAnim.SetFloat(AnimatorParameterNames.VerticalAsFloat, value);
			this.mAnim.SetInteger(AnimatorParameterNames.Vertical, Math.Sign(value));
		}
	}

	public bool PleaseJump
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.PleaseJump);
		}
		set
		{
			mAnim.SetBool(AnimatorParameterNames.PleaseJump, value);
		}
	}
	#endregion

	#region Die.
	/// <summary>
	/// A trigger, so it stays set until a transition consumes it.
	/// </summary>
	public void PleaseDie()
	{
		mAnim.SetTrigger(AnimatorParameterNames.PleaseDie);
	}
	#endregion

	#region Duck.
	public bool PleaseDuck
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.PleaseDuck);
		}
		set
		{
			mAnim.SetBool(AnimatorParameterNames.PleaseDuck, value);
		}
	}
	#endregion

	#region Attack.
	public bool PleaseAttack
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.PleaseAttack);
		}
		set
		{
			mAnim.SetBool(AnimatorParameterNames.PleaseAttack, value);
		}
	}
	#endregion
	#endregion
	#region ReadOnly Information.
	public bool IsJumping
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.IsJumping);
		}
	}
	
	public bool IsAttacking
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.IsAttacking);
		}
	}
	
	public bool IsDucking
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.IsDucking);
		}
	}
	
	public bool IsIdle
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.IsIdle);
		}
	}
	
	public bool IsRunning
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.IsRunning);
		}
	}
	
	public float HorizontalSpeed
	{
		get
		{
			return mAnim.GetFloat(AnimatorParameterNames.HorizontalSpeed);
		}
	}
	#endregion

	public override string ToString()
	{
		// The game object is argument 10 but is printed first.
		return string.Format("[{10}: Grounded={0}, Horizontal={1}, Vertical={2}, PleaseDuck={3}, PleaseAttack={4}, IsAttacking={5}, IsDucking={6}, IsIdle={7}, IsRunning={8}, HorizontalSpeed={9}]", 
			Grounded, Horizontal, Vertical, PleaseDuck, PleaseAttack, IsAttacking, IsDucking, IsIdle, IsRunning, HorizontalSpeed, base.gameObject);
	}
}
