/*
 * Links a weapon to this object, finding one at Awake if unset, and maps shooting directions to
 * gun tips.
 */
using UnityEngine;

public class WeaponOwner : MonoBehaviour {
	public GameObject[] GunTips;
	private IWeapon mWeapon;
	public IWeapon Weapon {
		get {
			return mWeapon;
		}
		set {
			mWeapon = value;
            if (mWeapon == null)
            {
                return;
            }
			mWeapon.SetOwner (this);
		}
	}

	void Awake()
	{
		if (Weapon == null) {
			Weapon = GetComponentInChildren<IWeapon> ();
		}
		if (Weapon == null) {
			Weapon = GetComponent<IWeapon> ();
		}
	}

	public Transform GetGunTip(ShootingDirection dir)
	{
        // The direction's integer value indexes GunTips, so the array order must follow the enum.
        return GunTips[(int)dir].GetComponent<Transform>();
	}
}
