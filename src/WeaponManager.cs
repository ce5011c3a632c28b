using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps track of the player's current weapon in the head-up display.
/// </summary>
public class WeaponManager : Manager<WeaponManager>
{
    Image mWeaponImage;

    Sprite mOriginalSprite;

    /// <summary>
    /// Called when created.
    /// </summary>
    void Awake()
    {
        // If the instance already exists, stop right there.
        if (InstanceAlreadyExists())
            return;

        // Needs an Image on the same object; the sprite it starts with is the default weapon.
        mWeaponImage = GetComponent<Image>();

        mOriginalSprite = mWeaponImage.sprite;
    }

    void Start()
    {
        Manager<GameManager>.Instance.Players[0].
            GetComponent<IDamageResolver>().Respawned += (sender, e) =>
            {
                // Respawn puts the HUD back to the default weapon sprite.
                mWeaponImage.sprite = mOriginalSprite;
            };
    }

    public void Notify(WeaponItem item)
    {
        mWeaponImage.sprite = item.HudSprite;
    }
}
