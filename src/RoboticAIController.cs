/*
 * Caches the required RoboticAnimatorController in Awake, after the base setup, for subclasses to
 * use.
 */
using UnityEngine;

[RequireComponent(typeof(RoboticAnimatorController))]
public class RoboticAIController : OrientableAIController
{
	protected RoboticAnimatorController mAnimator;

	protected override void Awake()
	{
		base.Awake();

		mAnimator = GetComponent<RoboticAnimatorController>();
	}
}
