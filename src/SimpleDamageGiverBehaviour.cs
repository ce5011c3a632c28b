/*
 * A component damage source with an explicitly set owner, whose damage falls off with distance
 * from the taker.
 */
using UnityEngine;

public class SimpleDamageGiverBehaviour : MonoBehaviour, IDamageGiver, IHasOwner<GameObject>
{
	private GameObject mOwner;

	public float BaseDamage = 10f;
	
	public GameObject GetOwner()
	{
		return mOwner;
	}

	public void SetOwner(GameObject newOwner)
	{
		mOwner = newOwner;
	}

	public float GetBaseDamage()
	{
		return BaseDamage;
	}

	public float GetDamageBasedOnPosition(Vector3 damageTakerPosition)
	{
		float distance = Vector2.Distance(transform.position, damageTakerPosition);
		// Deals full damage within one unit and falls off inversely beyond that. For example,
		// BaseDamage 10 at distance 4 deals 2.5.
		return BaseDamage / Mathf.Max(1, distance);
	}
}
