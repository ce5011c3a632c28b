/*
 * Adds a HumanoidAnimatorController, fetched in Awake after the base setup, for subclasses to
 * drive.
 */
using UnityEngine;

[RequireComponent(typeof(HumanoidAnimatorController))]
public class HumanoidAIController : OrientableAIController {
	protected HumanoidAnimatorController mAnimator;

    protected override void Awake() {
        base.Awake();
        mAnimator = GetComponent<HumanoidAnimatorController>();
    }
}
