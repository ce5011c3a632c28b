using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Body of mass behaviour.
/// </summary>
public class BodyOfMassBehaviour : MonoBehaviour, IDamageGiver, IPoolable, IHasOwner<GameObject>
{
    #region Public Events

    /// <summary>
    /// Raised when this object goes away.
    /// </summary>
    public event EventHandler<GameEventArgs> EndOfLife;
    #endregion
    #region Public Data

    /// <summary>
    /// Enemies within this radius will be sucked and killed.
    /// </summary>
    [Tooltip("Enemies within this radius will be sucked and killed.")]
    [Range(0.0f, 10.0f)]
    public float SuckRadius;

    /// <summary>
    /// The layers to include.
    /// </summary>
    public LayerMask Include;

    /// <summary>
    /// The mass of this body. Proxy for gravitational pull. This is also the damage.
    /// </summary>
    [Tooltip("The mass of this body. Proxy for gravitational pull. This is also the damage.")]
    [Range(1.0f, 1000.0f)]
    public float Mass;

    /// <summary>
    /// How long this object will exist in seconds.
    /// </summary>
    [Tooltip("How long this object will exist in seconds.")]
    [Range(0.0f, 5.0f)]
    public float Lifetime;

    /// <summary>
    /// The mixer group for audio.
    /// </summary>
    [Tooltip("The mixer group that all audio clips get routed to.")]
    public AudioMixerGroup MixerGroup;
    #endregion
    #region Protected Data

    /// <summary>
    /// The current growth to allow scaling at world-level.
    /// </summary>
    private float mCurrentGrowth;

    /// <summary>
    /// The owner.
    /// </summary>
    private GameObject mOwner;

    /// <summary>
    /// Adjusts damage by this factor.
    /// </summary>
    [Tooltip("Adjust damage by this factor.")]
    [Range(0.0f, 2.0f)]
    public float DamageModifier = 0.5f;

    /// <summary>
    /// How many mass units until the sprite gets really big.
    /// </summary>
    public float SpriteGrowFactor = 20.0f;

    /// <summary>
    /// How quickly to scale the sprite.
    /// </summary>
    public float SpriteGrowSpeed = 5.0f;
    #endregion
    #region Public Member Methods
    public void Recycle()
    {
        // no-op
    }
    #endregion
    #region Protected Member Methods

    /// <summary>
    /// Called whenever Lifetime is up. Calls EndOfLife.
    /// </summary>
    private System.Collections.IEnumerator EndOfLifeAfterLifetime()
    {
        yield return new WaitForSeconds(Lifetime);
        if (EndOfLife != null)
        {
            // Handlers are responsible for removing or recycling the object; when handlers exist,
            // it is not destroyed here.
            EndOfLife(this, new GameEventArgs(gameObject));
        }
        else
        {
            // Failsafe. This could be a programmer error if no one adds a handler.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void OnEnable()
    {
        // Each time the body is enabled it starts small and begins its lifetime again, so pooled
        // reuse restarts both.
        mCurrentGrowth = 0.1f;
        transform.localScale = Vector3.one * mCurrentGrowth;
        StartCoroutine(EndOfLifeAfterLifetime());
    }

    /// <summary>
    /// Wrap up.
    /// </summary>
    private void OnDisable()
    {
        // Damage all enemies within this radius.
        Collider2D[] all = SceneUtilities.GetAllInCircle(transform, SuckRadius, Include);
        foreach(Collider2D coll in all)
        {
            IDamageResolver damageResolver = coll.GetComponent<IDamageResolver>();
            Rigidbody2D rb = coll.GetComponent<Rigidbody2D>();
            // The owner's layer is spared, so the shooter and its allies are neither damaged by
            // the well nor by its final burst. This assumes an owner was set; a null owner throws
            // here.
            if(damageResolver != null && coll.gameObject.layer != GetOwner().layer)
            {
                damageResolver.TakeDamageFrom(this);
            }

            if(!rb)
            {
                continue;
            }

            // On the way out, the last pull is subtracted from each body's velocity, so objects
            // are not flung after the well disappears.
            rb.velocity -= GetVelocity(rb);
            if(rb.velocity.sqrMagnitude > 10.0f)
            {
                // Scaling by the root of 10 / sqrMagnitude caps the speed at the root of 10; a
                // speed of 5 (squared 25) becomes 3.16.
                rb.velocity *= Mathf.Sqrt(10.0f / rb.velocity.sqrMagnitude);
            }
        }
    }

    /// <summary>
    /// Make things move towards the center.
    /// </summary>
    private void FixedUpdate()
    {
        SuckThings();
    }

    /// <summary>
    /// Scales the body the closer the current growth is towards the Sprite Growth speed, after Lifetime has
    /// passed.
    /// </summary>
    private void Update()
    {
        transform.localScale = Vector3.one * mCurrentGrowth;
        // The growth rate scales with Lifetime, so a longer-lived body also grows faster, moving
        // toward SpriteGrowFactor.
        mCurrentGrowth = Mathf.MoveTowards(mCurrentGrowth, SpriteGrowFactor, SpriteGrowSpeed * Lifetime * Time.deltaTime);
    }

    /// <summary>
    /// Makes things within SuckRadius towards the center.
    /// </summary>
    private void SuckThings()
    {
        Collider2D[] all = SceneUtilities.GetAllInCircle(transform, SuckRadius, Include);
        foreach(Collider2D coll in all)
        {
            GameObject go = coll.gameObject;
            ApplyGravity(go);

            IDamageResolver damageResolver = coll.GetComponent<IDamageResolver>();
            // Damage is applied every physics step, so total damage scales with the time spent
            // inside the radius.
            if (damageResolver != null && coll.gameObject.layer != GetOwner().layer)
            {
                damageResolver.TakeDamageFrom(this);
            }
        }
    }

    /// <summary>
    /// Slows down the time based on how close to the black hole the player is.
    /// </summary>
    private void SlowTime()
    {
        Vector3 playerPos = Manager<GameManager>.Instance.Players[0].transform.position;
        float distToPlayer = Vector2.Distance(playerPos, transform.position);

        // Player out of range. No time scaling.
        if(distToPlayer >= SuckRadius)
        {
            Time.timeScale = 1.0f;
            return;
        }

        // d^2 t = (0, 0) && 1^2 t = (1, 1) && (1 * 2) t = SuckRadius, 1.
        float scale = MathUtils.ComputeQuadratic((-1.0f / (SuckRadius * SuckRadius)), 2.0f/SuckRadius, 0.0f, distToPlayer);
        // The minimum time scale of 0.25 keeps play from freezing near the centre.
        scale = Mathf.Max(0.25f, scale);
        Time.timeScale = scale;
    }

    /// <summary>
    /// Applies an acceleration based on this mass and distance.
    /// </summary>
    private void ApplyGravity(GameObject go)
    {
        Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            return;
        }

        rb.velocity += GetVelocity(rb);
        if(rb.velocity.sqrMagnitude > 10.0f)
        {
            rb.velocity *= Mathf.Sqrt(10.0f / rb.velocity.sqrMagnitude);
        }
    }

    /// <summary>
    /// Gets the velocity due to gravity.
    /// </summary>
    private Vector2 GetVelocity(Rigidbody2D rb)
    {
        Vector2 dist = transform.position - rb.transform.position;
        // A minimum distance of 0.1 keeps the inverse-square pull from becoming very large when an
        // object is almost at the centre.
        float mag = Mathf.Max(dist.magnitude, 0.1f);
        // The pull is divided by the body's mass, so heavier rigidbodies move less: Mass / (d² ·
        // m) along the direction to the centre.
        return (Mass / (mag * mag * rb.mass)) * dist.normalized;
    }

    /// <summary>
    /// Shakes the cam based on distance and mass. Looks kinda buggy, so disabled for now.
    /// </summary>
    private void ShakeCam()
    {
        Vector3 playerPos = Manager<GameManager>.Instance.Players[0].transform.position;
        float distToPlayer = Vector2.Distance(playerPos, transform.position);
        if(distToPlayer < SuckRadius)
        {
            const float RANGE = 1.0f;
            CameraFollower cam = FindObjectOfType<CameraFollower>();
            cam.ShakeIntensity += RANGE * (1.0f - distToPlayer/SuckRadius) * Mass / 200.0f;
        }
    }
    #endregion
    #region IDamageGiver Methods

    /// <summary>
    /// Gets the base damage. No adjustment due to position.
    /// </summary>
    /// <returns></returns>
    public float GetBaseDamage()
    {
        return Mass;
    }

    /// <summary>
    /// Gets the damage based on position. A function of mass and distance. Note that this
    /// is a grace-approach. Bad physics, of course.
    /// </summary>
    /// <returns></returns>
    /// <param name="damageTakerPosition"></param>
    public float GetDamageBasedOnPosition(Vector3 damageTakerPosition)
    {
        // A static funciton for gravity when gravity is on.
        float dist = Vector2.Distance(transform.position, damageTakerPosition);
        // Inside a distance of 1 the full DamageModifier * Mass is given; beyond that it falls off
        // with the square of the distance. With Mass 100 and distance 2, that is 0.5 * 100 / 4 =
        // 12.5.
        return DamageModifier * Mass / Mathf.Max(1.0f, dist*dist);
    }
    #endregion
    #region IHasOwner Methods
    public GameObject GetOwner()
    {
        return mOwner; 
    }

    public void SetOwner(GameObject go)
    {
        mOwner = go;
    }
    #endregion
}
