/*
 * Keeps health for a damageable object and signals death through its animator. Taking damage
 * lowers health, records the giver, raises TookDamage, plays the hit sound and flashes red. Once
 * health is zero or below, it sets the PleaseDie trigger. Falling below the world bounds sets the
 * same trigger. Die raises PreDied, stops the controller, clears movement and attack parameters,
 * moves the object to the "Dead Things" layer and raises Died. The animator's IsDead flag blocks
 * both further damage and the bounds check. The respawn members are empty defaults.
 */
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Handles taking damage and dying on the predefined animator with only the hit marker and death marker animations.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(BlinkBehaviour))]
public class SimpleHealthBehaviour : MonoBehaviour, IDamageResolver
{
    /// <summary>
    /// The maximum health of the character.
    /// </summary>
    [Tooltip("The maximum health of the character.")]
    public float MaxHealth;

    /// <summary>
    /// The audio clip to play when getting hit.
    /// </summary>
    [Tooltip("The audio clip to play when getting hit.")]
    public AudioClip WhenHit;

    /// <summary>
    /// The audio clip to play on death.
    /// </summary>
    [Tooltip("The audio clip to play on death.")]
    public AudioClip WhenDied;

    /// <summary>
    /// The mixer group to route the audio to.
    /// </summary>
    [Tooltip("The mixer group to route the audio to.")]
    public AudioMixerGroup MixerGroup;

    protected Animator mAnimator;
    protected Collider2D mCollider;
    protected Transform mTransform;
    protected BlinkBehaviour mBlinker;
    /// <summary>
    /// Captured before Die can switch the object to the "Dead Things" layer.
    /// </summary>
    protected int mOriginalLayer;

    protected float mCurrentHealth;
    protected Controller mController;
    protected AudioSource mAudioHit;

    protected AudioSource mAudioDie;

    /// <summary>
    /// Passed into the TookDamage, PreDied and Died event args, where ScoreGiver reads it to credit
    /// the kill.
    /// </summary>
    protected IDamageGiver mLastDamageGiver;

    public event System.EventHandler<TookDamageEventArgs> TookDamage;
    public event System.EventHandler<DiedEventArgs> PreDied;
    public event System.EventHandler<DiedEventArgs> Died;
    public event System.EventHandler<PositionEventArgs> Respawned;
    public event System.EventHandler<LivesCountChangedEventArg> LivesCountChanged;

    protected virtual void Awake()
    {
        mAnimator = GetComponent<Animator>();
        mCollider = GetComponent<Collider2D>();
        mTransform = GetComponent<Transform>();
        mController = GetComponent<Controller>();
        mBlinker = GetComponent<BlinkBehaviour>();
        mOriginalLayer = gameObject.layer;
        // Health starts full using the MaxHealth value set in the inspector.
        mCurrentHealth = MaxHealth;

        mAudioHit = gameObject.WireUpAudio(MixerGroup, WhenHit, true, false, false, 1f, 1f);
        mAudioDie = gameObject.WireUpAudio(MixerGroup, WhenDied, true, false, false, 1f, 1f);
    }

    protected virtual void Update()
    {
        if (!mAnimator.GetBool(AnimatorParameterNames.IsDead))
        {
            // Out of World Bounds?
            if (!Manager<GameManager>.Instance.WorldBounds.Intersects(mCollider.bounds))
            {
                // Leaving the bounds sideways or upward is not fatal; only dropping below the
                // bottom edge is.
                if (mTransform.position.y < Manager<GameManager>.Instance.WorldBounds.min.y)
                {
                    // Zeroing health keeps GetCurrentHealth consistent with the death trigger set
                    // on the next line.
                    mCurrentHealth = 0;
                    mAnimator.SetTrigger(AnimatorParameterNames.PleaseDie);
                }
            }
        }
    }

    public float GetMaxHealth()
    {
        return MaxHealth;
    }

    public float GetCurrentHealth()
    {
        return mCurrentHealth;
    }

    public virtual bool TakeDamageFrom(IDamageGiver damageGiver)
    {
        // A dead object ignores further damage, but the call still returns true.
        if (mAnimator.GetBool(AnimatorParameterNames.IsDead))
            return true;

        // The giver decides the amount from this object's position.
        float damage = damageGiver.GetDamageBasedOnPosition(mTransform.position);

        float oldHealth = mCurrentHealth;
        mCurrentHealth -= damage;
        // The giver is stored before OnTookDamage runs, so the event args carry it.
        mLastDamageGiver = damageGiver;
		OnTookDamage (oldHealth);

        if (mAudioHit != null)
            mAudioHit.Play();

        // Health is not clamped: with 10 health, a 15-point hit leaves -5 and sets the death
        // trigger.
        if (mCurrentHealth <= 0)
        {
            mAnimator.SetTrigger(AnimatorParameterNames.PleaseDie);
        }
    
        // A red flicker on getting hit.
        mBlinker.Blink(0.1f, Color.red);
        return true;
    }
    protected void OnTookDamage (float oldHealth)
	{
		if (TookDamage != null)
			TookDamage (this, new TookDamageEventArgs (gameObject, mLastDamageGiver, oldHealth, mCurrentHealth));
	}
	/// <summary>
	/// Adds the health.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void AddHealth(float amount)
	{
		// Healing caps at MaxHealth: with a maximum of 100 and 90 current, adding 20 gives 100.
		mCurrentHealth = Mathf.Min (MaxHealth, mCurrentHealth + amount);
	}

    protected void OnLivesChanged(int oldValue)
    {
        if (LivesCountChanged != null)
            LivesCountChanged(this, new LivesCountChangedEventArg(gameObject, oldValue));
    }


    protected void OnPreDied()
    {
        if (PreDied != null)
            PreDied(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
    }

    protected void OnDied()
    {
        if (Died != null)
            Died(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
    }

    protected void OnRespawned()
    {
        if (Respawned != null)
            Respawned(this, new PositionEventArgs(gameObject, mTransform.position));
    }

    public virtual void Die()
    {
        // PreDied fires while the controller, animator values and layer are still live, so
        // listeners such as a turret detaching itself see the pre-death state. Died fires only
        // after these are reset.
        OnPreDied();

        if (mAudioDie != null)
            mAudioDie.Play();

        if (mController != null)
            mController.enabled = false;

        mAnimator.SetInteger(AnimatorParameterNames.Horizontal, 0);
        mAnimator.SetFloat(AnimatorParameterNames.HorizontalAsFloat, 0);
        mAnimator.SetBool(AnimatorParameterNames.PleaseAttack, false);
        gameObject.layer = LayerMask.NameToLayer("Dead Things");
        OnDied();
    }

    public bool addRespawnPosition(Vector3 position)
    {
        // Always reports false; the base class keeps no respawn positions.
        return false;
    }

    public virtual void Respawn()
    {
    }

    public virtual void SetRespawn(RespawnBehaviour respawn)
    {
		
    }

    public virtual RespawnBehaviour GetRespawn()
    {
		return null;
    }

    /// <summary>
    /// Apply a damage-over-time effect to the object.
    /// </summary>
    /// <param name="coroutine">The routine describing the damage taken.</param>
    public void TakeDamageOverTime(DamageRoutines.DamageRoutine coroutine)
    {
        // The routine gets this object and runs as this behaviour's coroutine, so it stops if the
        // GameObject is deactivated or destroyed.
        StartCoroutine(coroutine(this));
    }
}
