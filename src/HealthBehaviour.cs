/*
 * HealthWithGibs is extended with a life count, a delayed respawn at RespawnPoint and a period of
 * invincibility after respawning. Each death costs a life, clears the movement animator parameters
 * and, if enabled, starts a timer that calls Respawn. Respawn restores state, position and health,
 * and starts the invincibility timer. Spare copies of the gib objects are cloned in Awake and
 * after each respawn, so fresh gibs can be reattached.
 */
using System.Collections;
using UnityEngine;

public class HealthBehaviour : HealthWithGibs
{
  public AudioClip WhenLiveAdded;

  [Tooltip("Wether to respawn after death has occured.")]
  public bool RespawnAfterDeath;

  public RespawnBehaviour RespawnPoint;

  [Tooltip("The number of lives this character has.")]
  [SerializeField]
  private int mLives = 3;

  [Tooltip("The timeout after death after which respawn will occur.")]
  [Range(0, 8)]
  public float RespawnTimeout = 3;

  [Tooltip("The amount in seconds after respawning for when the character is invincible.")]
  [Range(0, 8)]
  public float InvincibileTimeout = 3f;

  private bool mInvincible;
  // ReSharper disable once InconsistentNaming
  private AudioSource mLiveAddedAudio;
  private GameObject[] mSavedGibs;

  public int Lives
  {
    get { return mLives; }
    // OnLivesChanged receives the old value. The sound plays only when lives increase, for example
    // from 3 to 4 but not from 3 to 2.
    set
    {
      var previous = mLives;
      mLives = value;
      OnLivesChanged(previous);
      if (mLiveAddedAudio && previous < value)
      {
        mLiveAddedAudio.Play();
      }
    }
  }

  protected override void Awake()
  {
    base.Awake();

    // Each gib gets a spare clone that Respawn reattaches in its place.
    mSavedGibs = new GameObject[Gibs.Length];

    for (var i = 0; i < Gibs.Length; i++)
    {
      mSavedGibs[i] = Instantiate(Gibs[i]);
    }

    mLiveAddedAudio = gameObject.WireUpAudio(MixerGroup, WhenLiveAdded);
  }

  protected override void Update()
  {
    base.Update();
  }

  public override void Die()
  {
    // A life is taken before base.Die runs.
    Lives = Lives - 1;
    mAnimator.SetInteger(AnimatorParameterNames.Vertical, 0);
    mAnimator.SetFloat(AnimatorParameterNames.VerticalAsFloat, 0);
    mAnimator.SetBool(AnimatorParameterNames.PleaseDuck, false);
    mAnimator.SetBool(AnimatorParameterNames.PleaseJump, false);

    base.Die();

    if (RespawnAfterDeath)
    {
      StartCoroutine(WaitForTimeoutThenRespawn());
    }
  }

  private IEnumerator WaitForTimeoutThenRespawn()
  {
    yield return new WaitForSeconds(RespawnTimeout*Time.timeScale);
    Respawn();
  }

  public override bool TakeDamageFrom(IDamageGiver damageGiver)
  {
    // While invincible, true is returned but health does not change.
    if (mInvincible)
    {
      return true;
    }
    return base.TakeDamageFrom(damageGiver);
  }

  public override void Respawn()
  {
    // Stopping coroutines cancels any pending respawn timer and earlier invincibility timer before
    // new ones start.
    StopAllCoroutines();

    GetComponent<IMovement>().Reset();

    mRigidBody.velocity = Vector2.zero;
    gameObject.SetActive(true);
    gameObject.layer = mOriginalLayer;
    mCurrentHealth = MaxHealth;
    mTransform.position = RespawnPoint.transform.position;

    mAnimator.SetBool(AnimatorParameterNames.IsDead, false);

    if (mController)
    {
      mController.enabled = true;
    }

    if (mSpriteRenderer)
    {
      mSpriteRenderer.enabled = true;
    }

    mBlinker.BlinkInvisible(InvincibileTimeout);
    StartCoroutine(InvincibilityTimer());

    // Spare gibs are parented back with worldPositionStays false, keeping their local placement.
    // New spares are then cloned for the next death.
    for (var i = 0; i < Gibs.Length; i++)
    {
      Gibs[i] = mSavedGibs[i];
      Gibs[i].transform.SetParent(transform, false);
    }

    mSavedGibs = new GameObject[Gibs.Length];

    for (var i = 0; i < Gibs.Length; i++)
    {
      mSavedGibs[i] = Instantiate(Gibs[i]);
    }

    OnRespawned();
  }

  protected override void OnCriticalDie()
  {
  }

  private IEnumerator InvincibilityTimer()
  {
    mInvincible = true;
    yield return new WaitForSeconds(InvincibileTimeout);
    mInvincible = false;
  }

  public override void SetRespawn(RespawnBehaviour respawn)
  {
    RespawnPoint = respawn;
    // The cyan blink signals that the respawn point was updated.
    mBlinker.Blink(1f, Color.cyan);
  }

  public override RespawnBehaviour GetRespawn()
  {
    return RespawnPoint;
  }
}
