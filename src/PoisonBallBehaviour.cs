using UnityEngine;

/// <summary>
/// Poison ball projectile; on impact it splits into further shots, leaves sludge on the ground or damages what it hits.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class PoisonBallBehaviour : ProjectileBehaviour
{
    /// <summary>
    /// The Sludge prefab to generate on impact.
    /// </summary>
    public GameObject PoisonSludgePrefab;

    /// <summary>
    /// How many subsequent shots will be spawned on impact.
    /// </summary>
    public int Spawns = 3;

    /// <summary>
    /// The impulse force to use on projectile shooting.
    /// </summary>
    [UnityEngine.Range(0f, 1000f)]
    public float ImpulseForce = 500f;

    /// <summary>
    /// The force reduction factor when a subsequent spawn is generated.
    /// </summary>
    [UnityEngine.Range(0f, 1f)]
    public float SpawnForceModifier = 0.75f;

    /// <summary>
    /// How much will we displace the spawn position by along the current shooting vector. Positive is along the current vector, negative is the opposite.
    /// </summary>
    /// <remarks>It is "epsilon" because we only need a fraction of the sprite's side.</remarks>
    [UnityEngine.Range(0f, 1f)]
    public float ForwardEpsilon = 0.1f;

    /// <summary>
    /// Hide this member from the editor.
    /// </summary>
    [HideInInspector()]
    [SerializeField()]
    public int DerivedCount;

    private Rigidbody2D mRigidbody;
    private GameObject mSelfReferentialPrefabViaOwner;

    protected override void Awake()
    {
        base.Awake();
        mRigidbody = GetComponent<Rigidbody2D>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The impulse shrinks geometrically with each generation: with 500 and 0.75, a
        // second-generation shot (DerivedCount 2) gets 500 * 0.5625 = 281.25.
        mRigidbody.AddForce(transform.right * ImpulseForce * Mathf.Pow(SpawnForceModifier, DerivedCount), ForceMode2D.Impulse);
    }

    /// <remarks>Only invoked physically.</remarks>
    void OnCollisionEnter2D(Collision2D info)
    {
        // let's not affect who shot us.
        if (gameObject.layer == info.gameObject.layer)
        {
            return;
        }

        // Each split passes on Spawns - 1, so with Spawns 3 one ball can end in up to 2 + 4 + 8 =
        // 14 extra shots.
        if (Spawns > 0)
            DoSpawnMore(info);

        if (info.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            SpawnSludge(info);
        }
        else
        {
            DoSimpleDamage(info);
        }

        INeedsExplicitCollisionExit collisionExitable = info.gameObject.GetComponent<INeedsExplicitCollisionExit>();
        // interact with the game behaviours that need to do so explicitly.
        if (collisionExitable != null)
            collisionExitable.ExplicitCollisionExit(GetComponent<Collider2D>());
        // The explicit exit call comes before Destroy so the hit object still sees this collider
        // while it is alive.
        Destroy(gameObject);
    }

    private void DoSpawnMore(Collision2D info)
    {
        // Fire two subprojectiles off!
        // Vector of incidence...
        Vector3 vincidence = info.contacts[0].normal.MakeVector3();
        // ... and its rotation.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, vincidence);

        // The initial layout is a horizontal orientation, so let's keep it that way.
        for (int i = 0; i < 2; ++i)
        {
            // The two children leave at -45 and +45 degrees around the contact normal, a 90-degree
            // fan.
            Quaternion newRotation = Quaternion.AngleAxis(-45 + 90 * i, Vector3.forward) * rotation;
            // the shooting direction of the new projectile.
            Vector3 st = newRotation * Vector3.right;

            // The child is offset along its own direction by ForwardEpsilon so it does not start
            // inside the surface it just hit.
            GameObject shot = Manager<PoolsManager>.Instance.Instantiate(GetComponent<PrefabReference>().Prefab, transform.position + ForwardEpsilon * st, newRotation);
            PoisonBallBehaviour projectile = shot.GetComponent<PoisonBallBehaviour>();
            projectile.SetOwner(GetOwner());
            projectile.Spawns = Spawns - 1;
            // The child is one generation past this ball, whatever the copy held; it must be set
            // before SetActive, which runs OnEnable and reads DerivedCount.
            projectile.DerivedCount = DerivedCount + 1;
            shot.SetActive(true);
        }
    }

    private void SpawnSludge(Collision2D coll)
    {
        // Hit a wall...
        // The direction the sludge should point to...
        Quaternion target = Quaternion.FromToRotation(Vector3.up, coll.contacts[0].normal.MakeVector3());
        // for parenting purposes.
        GameObject sludge = Manager<PoolsManager>.Instance.Instantiate(PoisonSludgePrefab, transform.position, target);
        // Parenting with world position kept lets the sludge follow a moving ground object.
        sludge.transform.SetParent(coll.gameObject.transform, true);
        sludge.SetActive(true);
    }

    private void DoSimpleDamage(Collision2D coll)
    {
        // Take damage, if the object can possibly do so.
        IDamageResolver resolver = coll.gameObject.GetComponent<IDamageResolver>();
        if (resolver != null)
            resolver.TakeDamageFrom(this);
    }

	public override void Recycle ()
	{
        // Resets the generation so a reused ball fires at full force again.
        DerivedCount = 0;
	}
}
