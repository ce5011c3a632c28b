/*
 * When the object's IDamageResolver reports death, an explosion is spawned from the pool at the
 * collider's centre, or at the transform if there is no collider. The explosion's owner is set to
 * this object before it is activated.
 */
using UnityEngine;

public class ExplodeOnDeath : MonoBehaviour
{
  public GameObject ExplosionPrefab;
  private Collider2D mCollider;

  private void Awake()
  {
    mCollider = this.GetComponent<Collider2D>();
  }

  private void Start()
  {
    var currentHealthResolver = GetComponent<IDamageResolver>();
    if (currentHealthResolver != null)
    {
      currentHealthResolver.Died += Explode;
    }
  }

  private void Explode(object sender, DiedEventArgs e)
  {
    var globalPosition = mCollider ? mCollider.bounds.center : transform.position;
    var instance = Manager<PoolsManager>.Instance.Instantiate(ExplosionPrefab, globalPosition, transform.rotation);
    instance.GetComponent<IHasOwner<GameObject>>().SetOwner(gameObject);

    instance.SetActive(true);
  }
}
