/*
 * A value-type damage source that needs no component, used for the sewer boss's death kill. It
 * deals BaseDamage wherever the target is, and its owner is set explicitly.
 */
using UnityEngine;

struct SimpleDamageGiver : IDamageGiver, IHasOwner<GameObject>
{
	public float BaseDamage;

	private GameObject mOwner;

	public SimpleDamageGiver(float baseDamage, GameObject owner)
	{
		BaseDamage = baseDamage;
		mOwner = owner;
	}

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
		return mOwner;
	}

	public void SetOwner(GameObject newOwner)
	{
		mOwner = newOwner;
	}
}
