/*
 * Damages and knocks back any object that collides with or enters this object's collider, unless
 * it is on this object's layer. Damage is always the flat BaseDamage whatever the position. The
 * owner is the root of the transform hierarchy, so SetOwner works by reparenting under the new
 * owner.
 */
using UnityEngine;

public class DamageOnCollide : MonoBehaviour, IDamageGiver, IHasOwner<GameObject> {
	public float BaseDamage = 5f;

	public float KnockBackForce = 500f;

	public float GetBaseDamage()
	{
		return BaseDamage;
	}
	
	public float GetDamageBasedOnPosition(Vector3 damageTakerPosition)
	{
		return GetBaseDamage();
	}

	public GameObject GetOwner()
	{
		return gameObject.transform.root.gameObject;
	}
	
	public void SetOwner(GameObject go)
	{
		transform.SetParent(go.transform, true);
	}

	private void OnCollisionEnter2D(Collision2D coll)
	{
		DoDamageTo(coll.gameObject);
	}

	private void OnTriggerEnter2D(Collider2D coll)
	{
		DoDamageTo(coll.gameObject);
	}

	private void DoDamageTo(GameObject go)
	{
		// This compares against this object's own layer, not the owner's layer.
		if (go.gameObject.layer == gameObject.layer)
		{
			return;
		}

		IDamageResolver resolver = go.GetComponent<IDamageResolver>();
		Rigidbody2D otherBody = go.GetComponent<Rigidbody2D>();

		if (resolver != null) 
		{
			resolver.TakeDamageFrom(this);
		}

		if (otherBody != null)
		{
			// The push is always 45 degrees upward and away on x. For example, a target to the
			// left gets (-1, 1), normalized to about (-0.707, 0.707), and then scaled by
			// KnockBackForce.
			Vector2 knockbackDirection = new Vector2((go.transform.position.x < transform.position.x ? -1f : 1f), 1f).normalized;
			Vector2 knockbackForce = KnockBackForce * knockbackDirection;
			otherBody.AddForce(knockbackForce, ForceMode2D.Impulse);
		}
	}
}
