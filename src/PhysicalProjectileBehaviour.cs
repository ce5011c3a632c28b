using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class PhysicalProjectileBehaviour : ProjectileBehaviour
{
    [Tooltip("The lifetime of the projectile in seconds. If it's zero, the lifetime is infinite.")]
    public float Lifetime = 3.0f;
    public float InitialImpulseForce;
    public float ConstantForce;
    [Tooltip("The looping sound that plays while the bullet is airborne.")]
    public AudioClip WhileAirborne;
    [Tooltip("The one-shot sound that plays when the bullet collides with something.")]
    public AudioClip AtImpact;

    SpriteRenderer mSpriteRenderer;
    Rigidbody2D mRigidbody;
    Collider2D mCollider;
    AudioSource mAudioWhileAirborne;
    AudioSource mAudioAtImpact;
    float mTime;

    protected override void Awake()
    {
        base.Awake();
        mSpriteRenderer = GetComponent<SpriteRenderer>();
        mRigidbody = GetComponent<Rigidbody2D>();
        mCollider = GetComponent<Collider2D>();
        mAudioWhileAirborne = gameObject.WireUpAudio(MixerGroup, WhileAirborne, true, true);
        mAudioAtImpact = gameObject.WireUpAudio(MixerGroup, AtImpact);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Resets state left over from an earlier pooled use: collider, sprite, sounds and
        // velocity.
        mTime = Time.time;
        mCollider.enabled = true;
        mSpriteRenderer.enabled = true;
        if(mAudioAtImpact != null)
        {
            mAudioAtImpact.enabled = false;
        }
        if(mAudioWhileAirborne != null)
        {
            mAudioWhileAirborne.enabled = true;
            mAudioWhileAirborne.Play();
        }
        // Velocity is zeroed first so the impulse gives the same launch speed on every reuse.
        mRigidbody.velocity = Vector2.zero;
        mRigidbody.AddForce(transform.right * InitialImpulseForce, ForceMode2D.Impulse);
    }

    void FixedUpdate()
    {
        // Be careful not to use anything friction / gravity related here
        mRigidbody.AddForce(transform.right * ConstantForce, ForceMode2D.Force);
    }

    protected virtual void Update()
    {
        // Check destroy when not visible
        if(mCollider.enabled && !Manager<GameManager>.Instance.WorldBounds.Intersects(mCollider.bounds))
        {
            WaitForImpactAudioThenDestroy();
        }
            // Check lifetime, unless the shot is already ended and waits for its sounds
        else if(mCollider.enabled && Lifetime != 0.0f && Time.time - mTime >= Lifetime)
        {
            StartCoroutine(CallEndOfLife(0.0f));
        }
    }

    /// <summary>
    /// Raises the OnTriggerEnter2D event. On every collider impact. We can check the tag if we need special behaviour with a
    /// certain collider.
    /// </summary>
    /// <param name="coll">The collider that was involved.</param>
    protected virtual void OnTriggerEnter2D(Collider2D coll)
    {
        var obj = coll.gameObject;
        if(!obj)
        {
            return;
        }
        // We should only damage others and not the person who fired this projectile
        if(GetOwner() && GetOwner().layer == obj.layer)
        {
            return;
        }
        var damage = obj.GetComponent<IDamageResolver>();
        if(damage != null)
        {
            // The shot is consumed only when the target accepts the damage, so a target that
            // returns false lets it pass.
            if(damage.TakeDamageFrom(this))
            {
                WaitForImpactAudioThenDestroy();
            }
        }
        else
        {
            // Non-damageable obstacles always stop the shot.
            WaitForImpactAudioThenDestroy();
        }
        var needExplicitExit = obj.GetComponent<INeedsExplicitCollisionExit>();
        if(needExplicitExit != null)
        {
            needExplicitExit.ExplicitCollisionExit(mCollider);
        }
    }

    /// <summary>
    /// Ensure launching-proof disabling collisions and making renderers inactive in order to wait for the audio, then destroying.
    /// </summary>
    protected void WaitForImpactAudioThenDestroy()
    {
        // Hides the shot and stops collisions at once, but keeps the object alive until its sounds
        // finish.
        mCollider.enabled = false;
        mSpriteRenderer.enabled = false;
        if(mAudioWhileAirborne != null)
        {
            mAudioWhileAirborne.enabled = false;
        }
        if(mAudioAtImpact != null)
        {
            mAudioAtImpact.enabled = true;
            mAudioAtImpact.Play();
            // Waits for whichever sound ends last before returning to the pool.
            var longest = (mAudioAtStart != null) ? Mathf.Max(AtImpact.length, AtStart.length - mAudioAtStart.time) : AtImpact.length;
            StartCoroutine(CallEndOfLife(longest));
        }
        else if(mAudioAtStart != null)
        {
            StartCoroutine(CallEndOfLife(AtStart.length - mAudioAtStart.time));
        }
        else
        {
            StartCoroutine(CallEndOfLife(0.0f));
        }
    }
}
