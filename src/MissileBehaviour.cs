using UnityEngine;

/// <summary>
/// Missile projectile.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class MissileBehaviour : ProjectileBehaviour
{
    /// <summary>
    /// The initial impulse force.
    /// </summary>
    public float InitialImpulseForce;
    /// <summary>
    /// The constant force.
    /// </summary>
    public float ConstantForce;
    /// <summary>
    /// The lifetime.
    /// </summary>
    public float Lifetime = 2.0f;
    /// <summary>
    /// The smoke trail rate.
    /// </summary>
    public float SmokeTrailRate = 0.1f;
    /// <summary>
    /// The smoke trail prefab.
    /// </summary>
    public GameObject SmokeTrailPrefab;
    /// <summary>
    /// The explosion prefab.
    /// </summary>
    public GameObject ExplosionPrefab;

    float mTime;
    float mPrevSmokeTrail = float.NegativeInfinity;
    protected Rigidbody2D mRigidBody;
    protected Collider2D mCollider;
    /// <summary>
    /// Detones this missile on destroy.
    /// </summary>
    protected bool mDoExplosionOnDestroy = true;

    /// <summary>
    /// Raises the Awake event.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        mRigidBody = GetComponent<Rigidbody2D>();
        mCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Raises the OnEnable event.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        // The lifetime timer restarts each time the missile comes out of the pool.
        mTime = Time.time;
        InitialMove();
    }

    void Update()
    {
        // Leaving the world bounds ends the missile without an explosion.
        if(mCollider.enabled && !Manager<GameManager>.Instance.WorldBounds.Intersects(mCollider.bounds))
        {
            StartCoroutine(CallEndOfLife(0.0f));
        }
        // SmokeTrail emitter stuff
        if(SmokeTrailPrefab != null && Time.time - mPrevSmokeTrail >= SmokeTrailRate)
        {
            mPrevSmokeTrail = Time.time;
            var go = Manager<PoolsManager>.Instance.Instantiate(SmokeTrailPrefab, transform);
            go.GetComponent<IHasOwner<GameObject>>().SetOwner(GetOwner());
            go.SetActive(true);
        }
        // Check lifetime
        if(Lifetime != 0.0f && Time.time - mTime >= Lifetime)
        {
            DestroyAndExplode();
        }
    }

    void DestroyAndExplode()
    {
        StartCoroutine(CallEndOfLife(0.0f));
        // The explosion is spawned parented to this transform and takes the missile's owner.
        var go = Manager<PoolsManager>.Instance.Instantiate(ExplosionPrefab, transform);
        go.GetComponent<IHasOwner<GameObject>>().SetOwner(GetOwner());
        go.SetActive(true);
    }

    void FixedUpdate()
    {
        // Be careful not to use anything friction / gravity related here
        Move();
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Without an owner, any damageable target is hit.
        if(GetOwner() == null)
        {
            var damage = coll.gameObject.GetComponent<IDamageResolver>();
            if(damage != null)
            {
                damage.TakeDamageFrom(this);
            }
        }
        else
        {
            if(GetOwner().layer == coll.gameObject.layer)
            {
                return;
            }
            var damage = coll.gameObject.GetComponent<IDamageResolver>();
            if(damage != null)
            {
                damage.TakeDamageFrom(this);
            }
        }
        // Any trigger except the owner's layer ends the missile with an explosion, whether or not
        // it took damage.
        DestroyAndExplode();
    }

    protected virtual void InitialMove()
    {
        // The impulse is applied once per enable, then Move adds a continuous force on every
        // physics step.
        mRigidBody.AddForce(transform.right * InitialImpulseForce, ForceMode2D.Impulse);
    }

    protected virtual void Move()
    {
        mRigidBody.AddForce(ConstantForce * transform.right, ForceMode2D.Force);
    }
}
