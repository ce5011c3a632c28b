/*
 * Turret piece that enters a forward attack in Start and never leaves it. Each frame it rotates
 * toward the centre of the target's collider at RotationSpeed. The target collider is looked up in
 * Start, after the base has resolved the target transform.
 */
using UnityEngine;

public class BrainPieceController : AIController {
    public float RotationSpeed = 10f;

    private IWeapon mWeapon;
    private Transform mTransform;
    private Collider2D mTargetCollider;

    protected override void Awake() {
        base.Awake();

        mWeapon = GetComponent<IWeapon>();
        mTransform = GetComponent<Transform>();
    }

    protected override void Start() {
        base.Start();

        mWeapon.EnterAttackState(ShootingDirection.Forward);
        mTargetCollider = mTargetTransform.gameObject.GetComponent<Collider2D>();
    }

    private void Update() {
        mTransform.localRotation = MathUtils.LookAt(mTransform, mTargetCollider.bounds.center, RotationSpeed);
    }
}
