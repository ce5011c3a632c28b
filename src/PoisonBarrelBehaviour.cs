using UnityEngine;
using System;
using static DamageRoutines;

/// <summary>
/// A poisonous barrel's response to damage.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(SimpleWeaponBehaviour))]
[DisallowMultipleComponent]
public class PoisonBarrelBehaviour : MonoBehaviour, IDamageResolver
{
    [Tooltip("The health.")]
    public float MaxHealth = 10.0f;

    #region IDamageResolver implementation

    /// <summary>
    /// Occurs when the object takes damage.
    /// </summary>
    public event EventHandler< TookDamageEventArgs > TookDamage;
    /// <summary>
    /// Occurs when the object dies.
    /// </summary>
    public event EventHandler< DiedEventArgs > Died;
    /// <summary>
    /// Occurs before the object dies.
    /// </summary>
    public event EventHandler< DiedEventArgs > PreDied;
    /// <summary>
    /// Occurs when the object respawns.
    /// </summary>
    public event EventHandler< PositionEventArgs > Respawned;
    /// <summary>
    /// Occurs when the amount of lives change.
    /// </summary>
    public event System.EventHandler<LivesCountChangedEventArg> LivesCountChanged;

    private Transform mTransform;
    private Collider2D mCollider;
    private SimpleWeaponBehaviour mWeapon;
    private float mCurrentHealth;
    private IDamageGiver mLastDamageGiver;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake()
    {
        mTransform = GetComponent< Transform >();
        mCollider = GetComponent< Collider2D >();
        mWeapon = GetComponent<SimpleWeaponBehaviour>();
        // Starts at full health.
        mCurrentHealth = MaxHealth;
    }

    /// <summary>
    /// Gets the max health.
    /// </summary>
    /// <returns>The max health.</returns>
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
    /// Adds health.
    /// </summary>
    /// <param name="amount">Amount of health to add.</param>
    public void AddHealth(float amount)
    {
        // Capped at MaxHealth.
        mCurrentHealth = Mathf.Min(MaxHealth, mCurrentHealth + amount);
    }

    /// <summary>
    /// Takes the damage from the specified damage giver.
    /// </summary>
    /// <returns>True if it's taking damage.</returns>
    /// <param name="damageGiver">The damage giver.</param>
    public bool TakeDamageFrom(IDamageGiver damageGiver)
    {
        // A dead barrel returns false. PhysicalProjectileBehaviour only consumes a shot when this
        // returns true, so later shots pass through.
        if(mCurrentHealth <= 0.0f)
        {
            return false;
        }

        var previousHealth = mCurrentHealth;
        // Damage is computed against the collider's centre, not the transform.
        mCurrentHealth -= damageGiver.GetDamageBasedOnPosition(mCollider.bounds.center);
        // Kept so the Died event can report who dealt the last hit.
        mLastDamageGiver = damageGiver;

        // If we have listeners, call them
        if(TookDamage != null)
        {
            TookDamage(this, new TookDamageEventArgs(gameObject, damageGiver, previousHealth, mCurrentHealth));
        }
        // Die runs only once, because any later hit returns early above.
        if(mCurrentHealth <= 0.0f)
        {
            Die();
        }
        return true;
    }

    /// <summary>
    /// Die this instance.
    /// </summary>
    public void Die()
    {
        // Destroy takes effect at the end of the frame, so the rest of Die still runs with the
        // components present.
        Destroy(gameObject);

        // Call every Died listener
        if(Died != null)
        {
            Died(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
        }

        // The sludge prefab comes from the weapon's projectile, which must carry a
        // PoisonBallBehaviour.
        var projectile = mWeapon.ProjectilePrefab.GetComponent<PoisonBallBehaviour>();
        var bounds = mCollider.bounds;
        // The sludge is placed at the bottom centre of the collider bounds.
        var sludge = Manager<PoolsManager>.Instance.Instantiate(projectile.PoisonSludgePrefab, bounds.center -
            new Vector3(0.0f, bounds.extents.y, 0.0f), mTransform.rotation);
        // The owner is set before activation so the sludge has it from OnEnable on.
        sludge.GetComponent<IHasOwner<GameObject>>().SetOwner(gameObject);
        sludge.SetActive(true);
        // Fires once in each of the first five ShootingDirection values.
        for(int i = 0; i < (int)ShootingDirection.Count; ++i)
        {
            mWeapon.AttackImmediately((ShootingDirection)i);
        }
    }

    /// <summary>
    /// Respawn this instance.
    /// </summary>
    public void Respawn()
    {
    }

    /// <summary>
    /// Adds the respawn position.
    /// </summary>
    /// <returns><c>true</c>, if respawn position was added, <c>false</c> otherwise.</returns>
    /// <param name="position">Position.</param>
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

    /// <summary>
    /// Take the damage given by the coroutine over time.
    /// </summary>
    /// <param name="coroutine">Coroutine to add to be performing over time.</param>
    public void TakeDamageOverTime(DamageRoutine coroutine)
    {
        // The coroutine runs on this barrel and stops when the barrel is destroyed.
        StartCoroutine(coroutine(this));
    }

    #endregion
}
