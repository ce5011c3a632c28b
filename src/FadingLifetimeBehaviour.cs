/*
 * The material's alpha fades from 1 to 0 over the base class's Lifetime. On each enable the colour
 * is reset to opaque white, so pooled reuse starts visible again.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class FadingLifetimeBehaviour : PoolableLifetimeBehaviour
{
  private Material mMaterial;

  protected override void OnEnable()
  {
    base.OnEnable();
    mMaterial = GetComponent<Renderer>().material;
    mMaterial.color = Color.white;
  }

  protected override void Update()
  {
    base.Update();
    var blend = Mathf.LerpUnclamped(1, 0, (Time.time - mLocalStart) / Lifetime);
    mMaterial.color = new Color(1, 1, 1, blend);
  }
}
