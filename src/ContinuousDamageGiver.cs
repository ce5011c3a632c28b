/*
 * Each physics step that another collider stays inside this trigger, damages it through its
 * IDamageResolver unless it is on the owner's layer.
 */
using UnityEngine;

public class ContinuousDamageGiver : SimpleDamageGiverBehaviour
{
	virtual protected void OnTriggerStay2D(Collider2D other)
	{
		if (GetOwner().layer == other.gameObject.layer) 
		{
			return;
		}

		IDamageResolver resolver = other.GetComponent<IDamageResolver>();
		if (resolver != null)
		{
			resolver.TakeDamageFrom(this);
		}
	}
}
