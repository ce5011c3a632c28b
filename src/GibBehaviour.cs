/*
 * A gib fades out and is destroyed Lifetime seconds after being enabled. Each frame its particle
 * start lifetime shrinks to the time left.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer), typeof(ParticleSystem))]
public class GibBehaviour : MonoBehaviour
{
  [Tooltip("The lifetime of this GameObject after enabling it. After this many seconds have expired, it will be destroyed.")]
  public float Lifetime = 5f;

  private float mLocalStart;
  private Material mMaterial;
  private ParticleSystem mParticleSystem;

  private void Awake()
  {
    mMaterial = GetComponent<SpriteRenderer>().material;
    mParticleSystem = GetComponent<ParticleSystem>();
  }

  private void OnEnable()
  {
    mLocalStart = Time.time;
    Destroy(gameObject, Lifetime);
  }

  private void Update()
  {
    var timePassed = Time.time - mLocalStart;
    var timeleft = Mathf.Max(0, Lifetime - timePassed);
    // For example, with Lifetime 5 and 2 s elapsed, alpha is 0.6 and startLifetime is 3.
    var alpha = Mathf.LerpUnclamped(1, 0, timePassed / Lifetime);
    var newColor = new Color(1, 1, 1, alpha);

    mMaterial.color = newColor;
    mParticleSystem.startLifetime = timeleft;
  }
}
