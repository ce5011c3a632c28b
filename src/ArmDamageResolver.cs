using System;
using UnityEngine;

/// <summary>
/// Arm damage resolver. The arm has less health.
/// </summary>
public class ArmDamageResolver : MonoBehaviour, IDamageResolver
{
    #region Public Events
    public event EventHandler<TookDamageEventArgs> TookDamage;
    public event EventHandler<DiedEventArgs> Died;
    public event EventHandler<DiedEventArgs> PreDied;
    public event EventHandler<PositionEventArgs> Respawned;
    public event EventHandler<LivesCountChangedEventArg> LivesCountChanged;
    #endregion
    #region Public Data

    /// <summary>
    /// The health.
    /// </summary>
    [Tooltip("The health.")]
    public float MaxHealth = 10.0f;
    #endregion
    #region Protected Data

    /// <summary>
    /// Cached transform.
    /// </summary>
    private Transform mTransform;

    /// <summary>
    /// The current health.
    /// </summary>
    private float mCurrentHealth;

    /// <summary>
    /// The last IDamageGiver we were hit by.
    /// </summary>
    private IDamageGiver mLastDamageGiver;

    /// <summary>
    /// The blinker.
    /// </summary>
    private BlinkBehaviour mBlinker;
    #endregion
    #region Public Member Methods
    /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake()
    {
        mTransform = GetComponent<Transform>();
        // Health is reset only in Awake. A disabled arm that is re-enabled keeps its health at or
        // below zero and ignores further hits.
        mCurrentHealth = MaxHealth;
        mBlinker = GetComponent<BlinkBehaviour>();
    }

    /// <summary>
    /// Gets the maximum health.
    /// </summary>
    /// <returns>The maximum health.</returns>
    public float GetMaxHealth()
    {
        return MaxHealth;
    }

    /// <summary>
    /// Gets the current health.
    /// </summary>
    /// <returns>The current health.</returns>
    public float GetCurrentHealth()
    {
        return mCurrentHealth;
    }

    /// <summary>
    /// Adds the health to this instance.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void AddHealth(float amount)
    {
        // Healing is capped at MaxHealth, but there is no lower bound, so a negative amount can
        // push health below zero without calling Die.
        mCurrentHealth = Mathf.Min(MaxHealth, mCurrentHealth + amount);
    }

    /// <summary>
    /// Handle logic for when we get hit.
    /// </summary>
    /// <param name="damageGiver">Damage giver.</param>
    public bool TakeDamageFrom(IDamageGiver damageGiver)
    {
        // Already dead.
        if(mCurrentHealth <= 0.0f)
        {
            // Hits after death are rejected and return false, so givers do not count them.
            return false;
        }

        float oldHealth = mCurrentHealth;
        // Health can go negative here. Listeners get the raw value through TookDamage.
        mCurrentHealth -= damageGiver.GetDamageBasedOnPosition(mTransform.position);
        // Recorded before the event and death handling so that the Died arguments name the giver
        // of the killing hit.
        mLastDamageGiver = damageGiver;

        // Blink if possible
        if(mBlinker)
        {
            mBlinker.Blink(0.1f, Color.red);
        }

        // Dispatch takedamage event.
        if(TookDamage != null)
        {
            TookDamage(this, new TookDamageEventArgs(gameObject, damageGiver, oldHealth, mCurrentHealth));
        }

        // If we're dead now call Die
        if(mCurrentHealth <= 0.0f)
        {
            // Die runs after TookDamage, so listeners see the fatal hit before PreDied and Died.
            Die();
        }
        return true;
    }

    /// <summary>
    /// Take damage true to the specified coroutine.
    /// </summary>
    /// <param name="coroutine">Coroutine.</param>
    public void TakeDamageOverTime(DamageRoutines.DamageRoutine coroutine)
    {
        StartCoroutine(coroutine(this));
    }

    /// <summary>
    /// Handle dead stuff. Just disables the player, but you can have it respawn so this method is
    /// different than Respawn.
    /// </summary>
    public void Die()
    {
        if(PreDied != null)
        {
            PreDied(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
        }

        // PreDied fires while the object is still active and Died fires after it is deactivated;
        // listeners that need the live object must use PreDied.
        gameObject.SetActive(false);

        if(Died != null)
        {
            Died(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
        }
    }

    /// <summary>
    /// Respawn this instance.
    /// </summary>
    public void Respawn()
    {
    }

    /// <summary>
    /// Adds a respawn position.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public bool addRespawnPosition(Vector3 position)
    {
        return false;
    }

    /// <summary>
    /// Sets the respawn.
    /// </summary>
    /// <param name="respawn">Respawn.</param>
    public void SetRespawn(RespawnBehaviour respawn)
    {
    }

    /// <summary>
    /// Gets the respawn.
    /// </summary>
    /// <returns>The respawn.</returns>
    public RespawnBehaviour GetRespawn()
    {
        return null;
    }
    #endregion
}
