/*
 * On a 2D collision, damages the struck object through its IDamageResolver unless it is on the
 * owner's layer.
 */
using UnityEngine;

public class CollidingDamageGiver : SimpleDamageGiverBehaviour
{
	virtual protected void OnCollisionEnter2D(Collision2D collision)
	{
		if (GetOwner().layer == collision.gameObject.layer)
		{
			return;
		}

		IDamageResolver resolver = collision.gameObject.GetComponent<IDamageResolver>();
		if (resolver != null)
		{
			resolver.TakeDamageFrom(this);
		}
	}
}
