/*
 * An explosion spawned or reactivated from the pool deals damage and knockback to colliders within
 * its radius. It also plays its sound, shakes the camera and leaves an optional decal, all in
 * OnEnable. Awake measures the radius from the sprite and reads the animation and audio durations.
 * Each enable then starts a cleanup coroutine that hides the sprite when the animation ends. When
 * the longer of the two durations has passed, it either raises EndOfLife, which a pool can handle,
 * or destroys the object. Because the owner read by damage checks is taken at enable time,
 * SetOwner must be called before the object is activated.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class ExplosionBehaviour : MonoBehaviour, IDamageGiver, IPoolable, IHasOwner<GameObject>
{
  [Tooltip("The base damage of the explosion.")]
  public float BaseDamage;

  [Tooltip("The impact decal that is left behind after the explosion has occured.")]
  public GameObject ImpactDecalPrefab;

  [Tooltip("The force which is applied to GameObjects within the explosion.")]
  [Range(0, 10000)]
  public float Force = 10f;

  public LayerMask Ignore;

  [Tooltip("Wether the player can damage himself from his own explosions.")]
  public bool PlayerCanDamageHimself;

  [Tooltip("In addition to the radius and the distance to the camera, you can set an optional shake factor adjustment.")]
  [Range(0, 4)]
  public float ShakeFactor = 2;

  /// <summary>
  /// Both durations stay at -1 until Awake computes them.
  /// </summary>
  private float mAnimationSeconds = -1;
  private float mAudioSeconds = -1;
  private GameObject mOwner;
  private AudioSource mAudioSource;
  private CameraFollower mPlayerCamera;
  private float mRadius = -1;
  private Transform mTransform;
  private SpriteRenderer mSpriteRenderer;
  private IEnumerator mCleanUpRoutine;

  public event EventHandler<GameEventArgs> EndOfLife;

  public void Awake()
  {
    mTransform = GetComponent<Transform>();
    mAudioSource = GetComponent<AudioSource>();
    mSpriteRenderer = GetComponent<SpriteRenderer>();
    mPlayerCamera = FindObjectOfType<CameraFollower>();
    // The damage radius is 1.5 times the sprite's half width. For example, a sprite 2 units wide
    // has extents.x 1, giving a radius of 1.5. It is measured once, here, in Awake.
    mRadius = 1.5f * mSpriteRenderer.bounds.extents.x;

    var animatorStateInfo = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
    // Playback time is clip length divided by speed (or pitch), read once in Awake from the state
    // at that moment.
    mAnimationSeconds = animatorStateInfo.length / animatorStateInfo.speed;
    mAudioSeconds = mAudioSource.clip.length / mAudioSource.pitch;
  }

  public void OnEnable()
  {
    // The query covers every layer except those in Ignore, within the default z range. Damage uses
    // GetOwner() at this moment.
    var collidersInRadius = Physics2D.OverlapCircleAll(mTransform.position, mRadius, ~Ignore,
      WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    foreach (var c in collidersInRadius)
    {
      ApplyDamage(c);
      ApplyKnockbackForce(c);
    }

    mSpriteRenderer.enabled = true;
    if (mAudioSource.enabled)
    {
      mAudioSource.Play();
    }

    // The shake grows with the radius and shrinks with the distance to the camera. For example,
    // ShakeFactor 2, radius 1.5 and distance 10 add 0.3.
    mPlayerCamera.ShakeIntensity += ShakeFactor * mRadius /
                                    Vector2.Distance(mTransform.position, mPlayerCamera.transform.position);

    if (ImpactDecalPrefab)
    {
      Manager<PoolsManager>.Instance.InstantiateAndForget(ImpactDecalPrefab, transform);
    }

    // Stopping the previous cleanup routine keeps an earlier run from ending this reused instance
    // too early.
    if (mCleanUpRoutine != null)
    {
      StopCoroutine(mCleanUpRoutine);
    }

    mCleanUpRoutine = WaitForAnimationAndAudio();
    StartCoroutine(mCleanUpRoutine);
  }

  private void ApplyDamage(Collider2D collider)
  {
    var damageResolver = collider.GetComponent<IDamageResolver>();
    if (damageResolver == null)
    {
      return;
    }

    var go = collider.gameObject;
    // With no owner, players are spared unless self-damage is allowed; with an owner, only the
    // owner itself is spared, unless it is a player and self-damage is allowed.
    if (GetOwner() == null)
    {
      if (!PlayerCanDamageHimself)
      {
        // If GOs owner is player
        foreach (var player in Manager<GameManager>.Instance.Players)
        {
          if (player == go)
          {
            return;
          }
        }
      }
    }
    else
    {
      if (GetOwner() == collider.gameObject && !(PlayerCanDamageHimself && Array.IndexOf(Manager<GameManager>.Instance.Players, go) != -1))
      {
        return;
      }
    }

    var distance = go.DistanceFromContainingBox((Vector2) mTransform.position);
    // Damage falls off linearly from full strength at distance 0 to nothing at the radius or
    // beyond. For example, BaseDamage 10, radius 1.5 and distance 0.75 give a factor of 0.5 and 5
    // damage.
    var dampeningFactor = 1 - Mathf.Clamp01(distance / mRadius);
    var explosionDamageGiver = new SimpleDamageGiver(dampeningFactor * GetBaseDamage(), GetOwner());

    damageResolver.TakeDamageFrom(explosionDamageGiver);
  }

  private void ApplyKnockbackForce(Collider2D collider)
  {
    var body = collider.GetComponent<Rigidbody2D>();
    if (!body)
    {
      return;
    }

    var bodyPos = (Vector2) collider.bounds.center;
    var explosionPos = (Vector2) mTransform.position;
    var direction = bodyPos - explosionPos;
    var distance = direction.magnitude;

    if (distance == 0)
    {
      return;
    }

    direction.Normalize();
    // The body is only pushed if a ray from the explosion toward its centre hits something. The
    // impulse is applied at the hit point, so off-centre hits can also spin the body.
    var hit = Physics2D.Raycast(explosionPos, direction, distance, ~Ignore,
      WorldUtilities.DefaultZValue, WorldUtilities.DefaultZValue);
    if (hit.collider == null)
    {
      return;
    }

    var magnitude = Force / direction.sqrMagnitude;
    body.AddForceAtPosition(magnitude * direction, hit.point, ForceMode2D.Impulse);
  }

  private IEnumerator WaitForAnimationAndAudio()
  {
    // For example, with a 0.5 s animation and 1.2 s of audio, the sprite hides after about 0.5 s
    // and the routine ends after about 1.2 s.
    var max = Mathf.Max(mAnimationSeconds, mAudioSeconds);
    var t = 0f;
    while (t <= max)
    {
      if (t >= mAnimationSeconds)
      {
        mSpriteRenderer.enabled = false;
      }

      yield return null;
      t += Time.deltaTime;
    }

    if (EndOfLife != null)
    {
      EndOfLife(this, new GameEventArgs(gameObject));
    }
    else
    {
      Destroy(gameObject);
    }
  }

  public float GetBaseDamage()
  {
    return BaseDamage;
  }

  public float GetDamageBasedOnPosition(Vector3 damageTakerPosition)
  {
    return BaseDamage * Vector2.Distance(transform.position, damageTakerPosition) / mRadius;
  }

  public GameObject GetOwner()
  {
    return mOwner;
  }

  public void SetOwner(GameObject newOwner)
  {
    mOwner = newOwner;
  }

  public void Recycle()
  {
  }
}
