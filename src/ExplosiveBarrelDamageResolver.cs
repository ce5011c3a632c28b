/*
 * The barrel's health goes down by whatever each damage giver computes for the barrel's position.
 * It blinks red when hit and raises TookDamage. At zero or below it raises PreDied, destroys
 * itself and raises Died. The respawn-related interface members do nothing.
 */
using System;
using UnityEngine;

public class ExplosiveBarrelDamageResolver : MonoBehaviour, IDamageResolver
{
  [Tooltip("The health.")]
  public float MaxHealth = 10;

  private float mCurrentHealth;
  private BlinkBehaviour mBlinker;
  private IDamageGiver mLastDamageGiver;

  private Transform mTransform;

  public event EventHandler<TookDamageEventArgs> TookDamage;
  public event EventHandler<DiedEventArgs> Died;
  public event EventHandler<DiedEventArgs> PreDied;
  public event EventHandler<PositionEventArgs> Respawned;
  public event EventHandler<LivesCountChangedEventArg> LivesCountChanged;

  public void Awake()
  {
    mTransform = GetComponent<Transform>();
    mCurrentHealth = MaxHealth;
    mBlinker = GetComponent<BlinkBehaviour>();
  }

  public float GetMaxHealth()
  {
    return MaxHealth;
  }

  public float GetCurrentHealth()
  {
    return mCurrentHealth;
  }

  public void AddHealth(float amount)
  {
    mCurrentHealth = Mathf.Min(MaxHealth, mCurrentHealth + amount);
  }

  public bool TakeDamageFrom(IDamageGiver damageGiver)
  {
    // Once dead, further hits are refused and false is returned.
    if (mCurrentHealth <= 0)
    {
      return false;
    }

    var previousHealth = mCurrentHealth;
    // Health may go below zero, and the last giver is kept for the death event arguments.
    mCurrentHealth -= damageGiver.GetDamageBasedOnPosition(mTransform.position);
    mLastDamageGiver = damageGiver;

    if (mBlinker)
    {
      mBlinker.Blink(0.1f, Color.red);
    }

    if (TookDamage != null)
    {
      TookDamage(this, new TookDamageEventArgs(gameObject, damageGiver, previousHealth, mCurrentHealth));
    }

    if (mCurrentHealth <= 0)
    {
      Die();
    }

    return true;
  }

  public void TakeDamageOverTime(DamageRoutines.DamageRoutine coroutine)
  {
    StartCoroutine(coroutine(this));
  }

  public void Die()
  {
    if (PreDied != null)
    {
      PreDied(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
    }

    // Destroy takes effect at the end of the frame, so Died handlers such as ExplodeOnDeath can
    // still read this object's transform and collider.
    Destroy(gameObject);

    if (Died != null)
    {
      Died(this, new DiedEventArgs(gameObject, mTransform.position, mLastDamageGiver));
    }
  }

  public void Respawn()
  {
  }

  public bool addRespawnPosition(Vector3 position)
  {
    return false;
  }

  public void SetRespawn(RespawnBehaviour respawn)
  {
  }

  public RespawnBehaviour GetRespawn()
  {
    return null;
  }
}
