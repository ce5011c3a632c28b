using UnityEngine;
/// <summary>
/// Behaviour for inheriting (trivially) from the AIController.
/// </summary>
[RequireComponent(typeof(IWeapon))]
public sealed class TurretController : AIController
{
    public Sprite DestroyedState;

    private Collider2D mTargetCollider;
    private IWeapon mWeapon;
    private Transform mTransform;

    public float RotationSpeed = 50;

    protected override void Awake()
    {
        base.Awake();
        mWeapon = GetComponent<IWeapon>();
        mTransform = GetComponent<Transform>();

        Transform parent = transform.parent;
        // Expects a parent with an IDamageResolver; without one this throws.
        IDamageResolver resolver = parent.GetComponent<IDamageResolver>();
        resolver.PreDied += DetachChildrenHandler;
    }

    protected override void Start()
    {
        base.Start();
        // Unfortunately, trying to access AIController things within AIController's Awake method caused null exceptions to pop up...
        // Nevertheless, let's try to fit all exceptions' problems into this single object as much as possible.
        mTargetCollider = mTargetTransform.gameObject.GetComponent<Collider2D>();
    }

    void DetachChildrenHandler(object sender, DiedEventArgs e)
    {
        // Detach all children...
        e.gameObject.transform.DetachChildren();
        // ... and change the visuals.
    
        GetComponent<SpriteRenderer>().sprite = DestroyedState;
    }

    void OnDisable()
    {

        // When disabled once freed, a Rigidbody2D is added so the freed turret falls.
        if (transform.parent == null && GetComponent<Rigidbody2D>() == null)
            gameObject.AddComponent<Rigidbody2D>();
        mWeapon.ExitAttackState();
    }

    void OnDestroy()
    {

        Transform parent = transform.parent;
        // if there's no parent, then either
        // a) the object has been detached
        // b) the object is already dying.
        if (!parent)
            return;

        IDamageResolver resolver = parent.GetComponent<IDamageResolver>();
        if (resolver == null)
            return;

        resolver.PreDied -= DetachChildrenHandler;
    }

    // Disable itself if its parent isn't enabled.
    void Update()
    {
        // if there's no parent, then this behaviour has been successfully detached and we no longer need to execute.
        if ((mTransform.parent == null))
            enabled = false;
        else if (DistanceFromTarget() <= DistanceThreshold)
        {
            /// Behaviour; point the gun at the player, basically.
            Vector2 vec = mTargetCollider.bounds.center - mTransform.position;
            float atan = Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg;
            Quaternion targetRotation = Quaternion.AngleAxis(atan, Vector3.forward);

            // For the turret cannon to align correctly with its parent spriterenderer:
            // 1) turn the turret to 90 degrees
            // 2) rotate only the cannon by about 170-180 degrees
            mTransform.rotation = Quaternion.RotateTowards(mTransform.rotation, targetRotation, RotationSpeed * Time.deltaTime);
            mWeapon.EnterAttackState(ShootingDirection.Forward);
        }
        else
        {
            mWeapon.ExitAttackState();
        }
    }
}
