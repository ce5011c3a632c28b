using UnityEngine;

/// <summary>
/// Handles the pickups of a new weapon.
/// </summary>
public class WeaponItem : ItemBehaviour {
    /// <summary>
    /// The prefab that allows us to shoot this bullet.
    /// </summary>
    public GameObject Prefab;

    /// <summary>
    /// The sprite that should be displayed in the HUD.
    /// </summary>
    public Sprite HudSprite;

    /// <summary>
    /// The fire rate of the new weapon.
    /// </summary>
    public float FireRate = 0.5f;

    protected override bool Pass(ItemConsumer consumer) {
        if (consumer.ConsumeItem(this)) {
            // WeaponManager is notified only when the pickup was accepted, so a consumer without a
            // weapon changes nothing.
            Manager<WeaponManager>.Instance.Notify(this);
            return true;
        }
        return false;
    }

}
