/*
 * Flying drone that does nothing while the target is IdleThreshold or farther away. Inside that
 * range, FixedUpdate pushes the rigidbody along its facing with a continuous force. Update turns
 * the body toward the target on x and fires downward within DistanceThreshold, stopping the weapon
 * when it is farther off.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(IWeapon))]
public class AlienDroneAI : AIController {
    public float MoveSpeed = 500.0f;
    public float IdleThreshold = 8.0f;

    protected Rigidbody2D mRigidbody;
    protected IWeapon mWeapon;

    protected override void Awake() {
        base.Awake();
        mRigidbody = GetComponent<Rigidbody2D>();
        mWeapon = GetComponent<IWeapon>();
    }

    private void FixedUpdate() {
        if (DistanceFromTarget() >= IdleThreshold)
            return;

		// The force acts along transform.right, and the turn in Update keeps that axis pointed at
		// the target.
		mRigidbody.AddForce(MoveSpeed*transform.right, ForceMode2D.Force);
    }

    private void Update() {
        if (DistanceFromTarget() >= IdleThreshold)
            return;

        //rotate the body to player
        MathUtils.TurnToDirection(transform, mTargetTransform.position.x - transform.position.x);
        //shoot at player
        if (DistanceFromTarget() <= DistanceThreshold)
            mWeapon.EnterAttackState(ShootingDirection.Down);
        //or stop
        else mWeapon.ExitAttackState();
    }
}
