/*
 * Adds read-only access to the Animator's Grounded flag and requires a Collider2D on the same
 * object.
 */
using UnityEngine;

[RequireComponent (typeof (Collider2D))]
public class OrientableGroundedAnimatorController : OrientableAnimatorController
{
	protected override void Awake()
	{
		base.Awake();
	}
	
	#region Entity Informations.
	public bool Grounded
	{
		get
		{
			return mAnim.GetBool(AnimatorParameterNames.Grounded);
		}
	}

	#endregion
}
