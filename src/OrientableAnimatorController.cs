/*
 * Keeps the Animator's Orientation parameter and the object's facing in step with horizontal
 * input; Awake caches the Transform and Animator that every property uses.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class OrientableAnimatorController : MonoBehaviour
{
	protected Transform mTransform;
	protected Animator mAnim;

	protected virtual void Awake()
	{
		mTransform = GetComponent<Transform>();
		mAnim = GetComponent<Animator>();
	}

	#region Orientation.
	public float Orientation
	{
		get
		{
			return mAnim.GetFloat(AnimatorParameterNames.Orientation);
		}
		set
		{
			// Only a nonzero value whose sign differs from the current one turns the object; for
			// example with current 1, a value of -1 flips it, while 0 or 2 does nothing.
			if (value != 0 && Mathf.Sign(value) != Mathf.Sign(Orientation))
			{
				SetOrientation(value);
			}
		}
	}

	public float Horizontal
	{
		get
		{
			return mAnim.GetFloat(AnimatorParameterNames.HorizontalAsFloat);
		}
		set
		{
			mAnim.SetFloat(AnimatorParameterNames.HorizontalAsFloat, value);
			mAnim.SetInteger(AnimatorParameterNames.Horizontal, Math.Sign(value));
			// Passes the sign on, so facing follows the input's sign, not its size.
			Orientation = Math.Sign(value);
		}
	}
	
	protected virtual void SetOrientation(float value)
	{
		mAnim.SetFloat(AnimatorParameterNames.Orientation, value);
		MathUtils.TurnToDirection(mTransform, value);
	}
	#endregion
}
